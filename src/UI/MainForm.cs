/*
 * Main window of the text-to-speech tool. The constructor checks the injected services, builds the
 * designer controls, fills the model list and the add-voice group, then restores saved voice
 * settings and the newest unconverted text. InitializeLoginDetails runs after construction: it
 * sets the title and the proxy controls from login data and the saved proxy config. On Load, fonts
 * are applied, API history and quota labels are refreshed, the log sink is wired, and the voices
 * and voice list are loaded. Adding a custom voice updates the in-memory voices list and rewrites
 * voice_list.json. Fonts come from a lazily loaded private Roboto collection, with fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using NAudio.Wave;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;
using static System.Collections.Specialized.BitVector32;
using System.Drawing.Text;

namespace TTSElevenlabs.UI
{
    public partial class MainForm : Form
    {
        private readonly MacAddressHelper _macAddressHelper;
        private readonly TextToSpeechService _ttsService;
        private readonly ApiKeyManager _apiKeyManager;
        private readonly ProxyManager _proxyManager;
        private readonly ConfigManager _configManager;
        private readonly ElevenLabsClient _client;
        private LoginResponse _loginResponse;
        private WaveOutEvent waveOut;
        private WaveOutEvent voiceListWaveOut;
        private Mp3FileReader mp3Reader;
        private MemoryStream memoryStream;
        private List<(string, int, long, string)> apiCache;
        private List<Voice> voices;
        private List<Voice> voiceList;
        private List<ApiHistoryDisplay> displayList;
        private BindingList<Voice> filteredVoiceList;
        /// <summary>
        /// Each entry is keyed by a string and stores the time it was written next to the two quota
        /// numbers; cacheDuration below is one minute.
        /// </summary>
        private readonly Dictionary<string, (int RemainingQuota, long TotalQuota, DateTime Timestamp)> quotaCache;
        /// <summary>
        /// Starts as "Port1". InitializeLoginDetails reads it to choose which server-proxy port
        /// button is drawn as active.
        /// </summary>
        private string selectedServerProxy = "Port1";
        private readonly TimeSpan cacheDuration = TimeSpan.FromMinutes(1);
        private readonly object cacheLock = new object();
        /// <summary>
        /// Static, so one value is shared by every MainForm instance rather than kept per window.
        /// </summary>
        private static bool voiceDeleted;
        /// <summary>
        /// Assigned only at the end of the constructor, after InitializeComponent has created the
        /// buttons it lists.
        /// </summary>
        private readonly Button[] buttonsToToggle;
        private string expiryDate;
        private string proxyPort1;
        private string proxyPort2;
        private bool allowServerProxy;
        private string serialNumber;
        private string inputText;
        private string inputFilePath;
        private string unconvertedFilePath;
        private bool isPlaying;
        /// <summary>
        /// Filled by LoadRobotoFonts and keyed by style, so a Bold lookup finds only a family
        /// loaded from the Bold file.
        /// </summary>
        private readonly Dictionary<FontStyle, FontFamily> _robotoFonts = new Dictionary<FontStyle, FontFamily>();
        /// <summary>
        /// Id is the model identifier kept in the voice settings and Name is the text shown in
        /// cmbModel. The combo box holds only names, so saved ids are mapped to names through this
        /// list.
        /// </summary>
        private readonly List<(string Id, string Name)> _availableModels = new List<(string, string)>
        {
            ("eleven_multilingual_v2", "Eleven Multilingual v2"),
            ("eleven_flash_v2_5", "Eleven Flash v2.5"),
            ("eleven_turbo_v2_5", "Eleven Turbo v2.5")
        };
        private System.Windows.Forms.Timer timer;
        private int secondsElapsed;
        /// <summary>
        /// Guards LoadRobotoFonts so the font files are read at most once per form.
        /// </summary>
        private bool _fontsLoaded;
        private IContainer components;
        private TabControl tabControl;
        private TabPage tabTts;
        private TableLayoutPanel mainLayout;
        private Panel panelLeft;
        private GroupBox groupInput;
        private TableLayoutPanel tableLayoutInput;
        private TextBox txtInputText;
        private Button btnSelectFile;
        private Button btnClearText;
        private Label lblCharCount;
        private GroupBox groupLog;
        private TableLayoutPanel tableLayoutLog;
        private TextBox logTextBox;
        private Panel panelLogButtons;
        private Button btnOutputFolder;
        private Button btnCleanLog;
        private Label labelLogSize;
        private Button btnStart;
        private Panel panelRight;
        private GroupBox groupApi;
        private TableLayoutPanel tableLayoutApi;
        private Label lblQuota;
        private Button btnCheckQuota;
        private TextBox txtApiKey;
        private Label labelApiKey;
        private GroupBox groupVoice;
        private TableLayoutPanel tableLayoutVoice;
        private ComboBox cmbVoices;
        private Label labelVoice;
        private Button btnPlay;
        private Button btnSetDefault;
        private Button btnSelectVoice;
        private GroupBox groupSettings;
        private TableLayoutPanel tableLayoutSettings;
        private Label labelSpeed;
        private Label labelModel;
        private NumericUpDown numSpeed;
        private Label labelStyle;
        private NumericUpDown numStyle;
        private Label labelSimilarity;
        private NumericUpDown numSimilarity;
        private Label labelStability;
        private NumericUpDown numStability;
        private CheckBox chkSpeakerBoost;
        private Button btnSaveVoiceSettings;
        private GroupBox groupProxy;
        private TableLayoutPanel tableLayoutProxy;
        private RadioButton rbUseProxy;
        private RadioButton rbNoProxy;
        private RadioButton rbServerProxy;
        private TextBox txtProxyIp;
        private Label lblProxyStatus;
        private Button btnTestProxy;
        private Button btnServerProxyPort1;
        private Button btnServerProxyPort2;
        private Label lblSupportedFormats;
        private TabPage tabApi;
        private Panel panelApiButtons;
        private Button btnImportApi;
        private Button btnExportApi;
        private Button btnRefreshApi;
        private DataGridView dgvApiHistory;
        private TabPage tabVoiceList;
        private TextBox txtVoiceSearch;
        private DataGridView dgvVoiceList;
        private Label lblTotal;
        private NumericUpDown numericUpDown1;
        private Label label1;
        private ComboBox cmbModel;
        private DataGridView dataGridViewApiKeys;
        private ComboBox cmbApiKey;
        private Label label2;
        private Label label4;
        private Label label3;
        private Label label5;
        private Label label6;
        private Label label7;
        private GroupBox groupBoxAddVoice;
        private TextBox txtVoiceId;
        private TextBox txtVoiceName;
        private Button btnAddVoice;

        public MainForm(TextToSpeechService ttsService, ApiKeyManager apiKeyManager, ProxyManager proxyManager, ConfigManager configManager, ElevenLabsClient client)
        {
            // Each dependency is rejected before any control is built, so a constructed form never
            // holds a null service.
            _ttsService = ttsService ?? throw new ArgumentNullException(nameof(ttsService));
            _apiKeyManager = apiKeyManager ?? throw new ArgumentNullException(nameof(apiKeyManager));
            _proxyManager = proxyManager ?? throw new ArgumentNullException(nameof(proxyManager));
            _configManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
            _client = client ?? throw new ArgumentNullException(nameof(client));
            try
            {
                // InitializeComponent must run first, because the two calls after it set up
                // designer controls. Both of those catch and report their own errors, so this
                // catch logs and rethrows mostly for InitializeComponent failures.
                InitializeComponent();
                InitializeModelComboBox();
                InitializeAddVoiceGroupBox();
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to initialize MainForm components: {ex.Message}");
                throw;
            }
            try
            {

                // Placeholder title with N/A in both slots. InitializeLoginDetails replaces it
                // once login details are known.
                Text = "TXT ➝ Multi SSML + MP3 Generator | N/A | HSD: N/A";
                apiCache = new List<(string, int, long, string)>();
                displayList = new List<ApiHistoryDisplay>();
                voiceList = new List<Voice>();
                filteredVoiceList = new BindingList<Voice>();
                quotaCache = new Dictionary<string, (int, long, DateTime)>();
                // Load voice settings
                var (stability, similarity, style, speed, speakerBoost, modelId) = _configManager.GetVoiceSettings();
                // NumericUpDown.Value throws ArgumentOutOfRangeException when given a value
                // outside the control's Minimum and Maximum. Such an error is logged and rethrown
                // by the catch below.
                numStability.Value = (decimal)stability;
                numSimilarity.Value = (decimal)similarity;
                numStyle.Value = (decimal)style;
                // Speed is clamped before it reaches the control. A saved 1.5 shows as 1.2 and a
                // saved 0.5 shows as 0.7. The stored setting is not changed here.
                decimal clampedSpeed = (decimal)Math.Clamp(speed, 0.7f, 1.2f);
                numSpeed.Value = clampedSpeed;
                chkSpeakerBoost.Checked = speakerBoost;
                // FirstOrDefault on a list of value tuples returns (null, null) when nothing
                // matches, which is why the result is compared against (null, null). A saved
                // "eleven_flash_v2_5" selects "Eleven Flash v2.5". An unknown id falls through to
                // the turbo default.
                var modelEntry = _availableModels.FirstOrDefault(m => m.Id == modelId);
                if (modelEntry != (null, null))
                {
                    cmbModel.SelectedItem = modelEntry.Name;
                }
                else
                {
                    // Same default as InitializeModelComboBox. Index 0 is used only if the turbo
                    // entry is absent from _availableModels.
                    var defaultModel = _availableModels.FirstOrDefault(m => m.Id == "eleven_turbo_v2_5");
                    if (defaultModel != (null, null))
                    {
                        cmbModel.SelectedItem = defaultModel.Name;
                    }
                    else if (cmbModel.Items.Count > 0)
                    {
                        cmbModel.SelectedIndex = 0;
                    }
                }

                // The folder is created if it is missing, so Directory.GetFiles below cannot fail
                // with DirectoryNotFoundException on first run.
                var outputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TTSElevenlabs", "Output");
                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                // Load unconverted file on MainForm open
                var unconvertedFiles = Directory.GetFiles(outputDir, "Unconverted_*.txt");
                // When several Unconverted_*.txt files exist, the one with the latest
                // LastWriteTime is chosen. Its text is put into both inputText and the text box,
                // and its path is kept in unconvertedFilePath.
                if (unconvertedFiles.Any())
                {
                    var latestUnconvertedFile = unconvertedFiles
                        .OrderByDescending(f => new FileInfo(f).LastWriteTime)
                        .First();
                    inputText = File.ReadAllText(latestUnconvertedFile);
                    txtInputText.Text = inputText;
                    unconvertedFilePath = latestUnconvertedFile;
                }
                // Runs after the restore, so the character count reflects any reloaded text.
                UpdateCharCountLabel();
                UpdateLogSizeLabel();
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed during MainForm constructor: {ex.Message}");
                throw;
            }
            // Reached only if both try blocks succeed, because each of them rethrows.
            buttonsToToggle = new[] { btnPlay, btnSaveVoiceSettings, btnCleanLog, btnClearText, btnExportApi, btnOutputFolder, btnSelectFile, btnServerProxyPort1, btnServerProxyPort2, btnSetDefault, btnTestProxy, btnSelectVoice };
        }

        /// <summary>
        /// Meant to be called after construction. It stores the login values, puts them in the
        /// title (null shows as N/A), enables or disables every server-proxy control from
        /// allowServerProxy, and then restores the saved proxy mode.
        /// </summary>
        public void InitializeLoginDetails(string serialNumber, string expiryDate, string proxyPort1, string proxyPort2, bool allowServerProxy)
        {
            this.expiryDate = expiryDate;
            this.proxyPort1 = proxyPort1;
            this.proxyPort2 = proxyPort2;
            this.allowServerProxy = allowServerProxy;
            this.serialNumber = serialNumber;

            Text = $"TXT ➝ Multi SSML + MP3 Generator | {serialNumber ?? "N/A"} | HSD: {expiryDate ?? "N/A"}";
            if (!allowServerProxy)
            {
                rbServerProxy.Enabled = false;
                btnServerProxyPort1.Enabled = false;
                btnServerProxyPort2.Enabled = false;
            }
            else
            {
                rbServerProxy.Enabled = true;
                btnServerProxyPort1.Enabled = true;
                btnServerProxyPort2.Enabled = true;
            }

            // "UserProxy" selects the user proxy. "ServerProxy" is honoured only when
            // allowServerProxy is true. Any other value, or a saved "ServerProxy" without
            // permission, checks rbNoProxy. A null user proxy shows as an empty text box.
            var (userProxy, selected) = _configManager.GetProxySettings();
            txtProxyIp.Text = userProxy ?? string.Empty;
            if (selected == "UserProxy")
            {
                rbUseProxy.Checked = true;
            }
            else if (selected == "ServerProxy" && allowServerProxy)
            {
                rbServerProxy.Checked = true;
                // selectedServerProxy is not read from config here; it keeps its current field
                // value, which is "Port1" unless changed earlier. SteelBlue marks the active port
                // button and LightSteelBlue the inactive one.
                if (selectedServerProxy == null || selectedServerProxy == "Port1")
                {
                    selectedServerProxy = "Port1";
                    btnServerProxyPort1.BackColor = Color.SteelBlue;
                    btnServerProxyPort2.BackColor = Color.LightSteelBlue;
                }
                else
                {
                    btnServerProxyPort1.BackColor = Color.LightSteelBlue;
                    btnServerProxyPort2.BackColor = Color.SteelBlue;
                    Logger.Info($"Selected Server Proxy Port: {selectedServerProxy}");
                }
            }
            else
            {
                rbNoProxy.Checked = true;
            }
        }


        /// <summary>
        /// The missing-control check throws into this method's own catch, which shows a message box
        /// instead of rethrowing, so the constructor carries on.
        /// </summary>
        private void InitializeAddVoiceGroupBox()
        {
            try
            {
                if (groupBoxAddVoice == null || txtVoiceId == null || txtVoiceName == null || btnAddVoice == null)
                {
                    throw new InvalidOperationException("Add Voice controls not initialized by Designer.");
                }

                groupBoxAddVoice.Font = GetSafeFont("Roboto", 10, FontStyle.Bold);
                txtVoiceId.Font = GetSafeFont("Roboto", 9);
                txtVoiceName.Font = GetSafeFont("Roboto", 9);
                btnAddVoice.Font = GetSafeFont("Roboto", 9);
                // Removing the handler before adding it leaves exactly one subscription even if
                // this runs more than once. Removing a handler that is not attached does nothing.
                btnAddVoice.Click -= BtnAddVoice_Click;
                btnAddVoice.Click += BtnAddVoice_Click;
                // This overrides the fonts set just above with the per-type sizes. btnAddVoice
                // ends at Roboto 10 Regular rather than 9, and the group box, which hits the
                // fallback branch, ends at 9 Bold rather than 10 Bold.
                ApplyRobotoFontToControls(groupBoxAddVoice);
                Logger.Info("Initialized Add Voice GroupBox properties successfully.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to initialize Add Voice GroupBox properties: {ex.Message}");
                MessageBox.Show($"Failed to initialize Add Voice GroupBox: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Async void event handler. Every error is caught and shown, so none escapes to the UI
        /// thread. VoiceId is trimmed and required, while the name may be empty. Duplicates are
        /// found by exact, case-sensitive comparison with the VoiceId values in voices. The voice
        /// is written to the file, added to the list, and the list view is rebuilt.
        /// </summary>
        private async void BtnAddVoice_Click(object sender, EventArgs e)
        {
            try
            {
                string voiceId = txtVoiceId.Text.Trim();
                string voiceName = txtVoiceName.Text.Trim();

                // Validate input
                if (string.IsNullOrWhiteSpace(voiceId))
                {
                    MessageBox.Show("VoiceID is required.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Check if VoiceID already exists
                if (voices.Any(v => v.VoiceId == voiceId))
                {
                    MessageBox.Show("VoiceID already exists.", "Duplicate VoiceID", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Create new Voice object with default values
                var newVoice = new Voice
                {
                    VoiceId = voiceId,
                    Name = voiceName,
                    Language = "",
                    Gender = "",
                    PreviewUrl = "",
                    Description = ""
                };

                // Update voice_list.json
                await UpdateVoiceListJson(newVoice);

                // Added to the voices list only once saved, so a failed save can be retried
                voices.Add(newVoice);

                // Refresh voice list view
                LoadVoiceList();

                // Clear input fields
                txtVoiceId.Clear();
                // The inputs are cleared only after the file write and refresh succeed. On failure
                // the typed values stay in place for another try.
                txtVoiceName.Clear();

                // voiceName may be empty here, since only VoiceId is validated.
                Logger.Info($"Added new voice: {voiceName} (ID: {voiceId}) to voice_list.json");
                MessageBox.Show($"Voice {voiceName} added successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to add voice: {ex.Message}");
                MessageBox.Show($"Failed to add voice: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads voice_list.json from Programs\System_Voice under LocalApplicationData. The folder
        /// is created if missing, but the file must already exist. Each existing voice is kept as
        /// its raw JSON text, the new voice is appended, and the file is rewritten with only
        /// version, last_updated and voices. Every error is logged and rethrown to the caller.
        /// </summary>
        private async Task UpdateVoiceListJson(Voice newVoice)
        {
            string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "System_Voice");
            try
            {
                if (!Directory.Exists(baseDir))
                {
                    Directory.CreateDirectory(baseDir);
                }
                string jsonFilePath = Path.Combine(baseDir, "voice_list.json");

                if (!File.Exists(jsonFilePath))
                {
                    throw new FileNotFoundException("voice_list.json not found.");
                }

                string jsonContent = await File.ReadAllTextAsync(jsonFilePath);
                // GetProperty throws KeyNotFoundException when "voices" or "version" is absent.
                // That error travels through this method's catch to the message box in
                // BtnAddVoice_Click.
                var jsonDoc = JsonSerializer.Deserialize<JsonElement>(jsonContent);

                // Create new voice object for JSON
                var newVoiceJson = new List<string>();
                foreach (var voice in jsonDoc.GetProperty("voices").EnumerateArray())
                {
                    newVoiceJson.Add(voice.GetRawText());
                }

                // Add new voice
                var newVoiceEntry = JsonSerializer.Serialize(newVoice, new JsonSerializerOptions { WriteIndented = true });
                // The new voice is serialized with default System.Text.Json options apart from
                // indentation, then kept as text beside the existing raw entries.
                newVoiceJson.Add(newVoiceEntry);

                // Update JSON structure
                var updatedJson = new
                {
                    version = jsonDoc.GetProperty("version").GetString(),
                    last_updated = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss+00:00"),
                    voices = newVoiceJson.Select(v => JsonSerializer.Deserialize<object>(v)).ToArray()
                };

                // Serialize and save
                string updatedJsonContent = JsonSerializer.Serialize(updatedJson, new JsonSerializerOptions { WriteIndented = true });
                // Overwrites the whole file with the rebuilt document.
                await File.WriteAllTextAsync(jsonFilePath, updatedJsonContent);
                Logger.Info($"Updated voice_list.json with new voice: {newVoice.Name} (ID: {newVoice.VoiceId})");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to update voice_list.json: {ex.Message}");
                throw;
            }
        }

        private void InitializeModelComboBox()
        {
            try
            {
                // Cleared first so a repeated call does not list the models twice. Names are added
                // in _availableModels order, and the selection then defaults to the turbo model.
                cmbModel.Items.Clear();
                // Add model names to ComboBox
                foreach (var model in _availableModels)
                {
                    cmbModel.Items.Add(model.Name);
                }
                // Set default model (eleven_turbo_v2_5) if available
                var defaultModel = _availableModels.FirstOrDefault(m => m.Id == "eleven_turbo_v2_5");
                if (defaultModel != (null, null))
                {
                    cmbModel.SelectedItem = defaultModel.Name;
                }
                else if (cmbModel.Items.Count > 0)
                {
                    cmbModel.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to initialize ComboBox cmbModel: {ex.Message}");
                MessageBox.Show($"Failed to initialize model selection: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Loads up to four Roboto files from the Fonts folder next to the executable (AppDomain
        /// BaseDirectory) into one PrivateFontCollection. Each file found is mapped to its
        /// FontStyle. Missing files are logged and skipped, leaving that style absent for
        /// GetSafeFont.
        /// </summary>
        private void LoadRobotoFonts()
        {
            if (_fontsLoaded) return;

            PrivateFontCollection pfc = new PrivateFontCollection();
            string fontsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts");
            var fontFiles = new Dictionary<FontStyle, string>
            {
                { FontStyle.Regular, Path.Combine(fontsPath, "Roboto-Regular.ttf") },
                { FontStyle.Bold, Path.Combine(fontsPath, "Roboto-Bold.ttf") },
                { FontStyle.Italic, Path.Combine(fontsPath, "Roboto-Italic.ttf") },
                { FontStyle.Bold | FontStyle.Italic, Path.Combine(fontsPath, "Roboto-BoldItalic.ttf") }
            };

            foreach (var font in fontFiles)
            {
                if (File.Exists(font.Value))
                {
                    pfc.AddFontFile(font.Value);
                    // The last family in the collection is taken as the one belonging to the file
                    // just added.
                    var family = pfc.Families.Last();
                    _robotoFonts[font.Key] = family;
                }
                else
                {
                    Logger.Warn($"Font file not found: {font.Value}");
                }
            }
            // Set even when no file was found, so missing files are not looked for again and each
            // warning is logged only once.
            _fontsLoaded = true;
        }

        /// <summary>
        /// Fallback order: the exact Roboto style, then Roboto Regular with a warning, then a font
        /// built by name, and Arial if construction throws. Example: Bold|Italic requested with
        /// only Roboto-Regular.ttf present returns a Regular font, and the requested style is
        /// dropped. Each call creates a new Font.
        /// </summary>
        private Font GetSafeFont(string fontName, float size, FontStyle style = FontStyle.Regular)
        {
            try
            {
                LoadRobotoFonts();
                if (fontName.Equals("Roboto", StringComparison.OrdinalIgnoreCase))
                {
                    if (_robotoFonts.TryGetValue(style, out FontFamily family))
                    {
                        return new Font(family, size, style);
                    }
                    if (_robotoFonts.TryGetValue(FontStyle.Regular, out FontFamily regularFamily))
                    {
                        Logger.Warn($"Requested Roboto style '{style}' not found. Falling back to Regular.");
                        return new Font(regularFamily, size, FontStyle.Regular);
                    }
                }
                // Fallback to system font or Arial if necessary
                return new Font(fontName, size, style);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Failed to load font '{fontName}' with style {style}: {ex.Message}. Falling back to Arial.");
                return new Font("Arial", size, style);
            }
        }


        /// <summary>
        /// Recursive, depth-first over the control tree. Grids get styled cells (10 Regular,
        /// headers 11 Bold) rather than a control Font. Buttons get 10 Regular; labels, text
        /// inputs, combo boxes, numeric, radio and check controls get 9 Regular. Any other control,
        /// such as the form, panels, group boxes or tab pages, gets 9 Bold.
        /// </summary>
        private void ApplyRobotoFontToControls(Control control)
        {
            try
            {
                if (control is DataGridView dgv)
                {
                    dgv.DefaultCellStyle.Font = GetSafeFont("Roboto", 10, FontStyle.Regular);
                    dgv.ColumnHeadersDefaultCellStyle.Font = GetSafeFont("Roboto", 11, FontStyle.Bold);
                }
                else if (control is Button)
                {
                    control.Font = GetSafeFont("Roboto", 10, FontStyle.Regular);
                }
                else if (control is Label)
                {
                    control.Font = GetSafeFont("Roboto", 9, FontStyle.Regular);
                }
                else if (control is TextBox || control is ComboBox || control is NumericUpDown)
                {
                    control.Font = GetSafeFont("Roboto", 9, FontStyle.Regular);
                }
                else if (control is RadioButton || control is CheckBox)
                {
                    control.Font = GetSafeFont("Roboto", 9, FontStyle.Regular);
                }
                else
                {
                    control.Font = GetSafeFont("Roboto", 9, FontStyle.Bold);
                }


                // Apply to child controls
                foreach (Control child in control.Controls)
                {
                    // Each recursive call has its own catch. If one control fails, only that
                    // control's subtree is skipped and its siblings are still styled.
                    ApplyRobotoFontToControls(child);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to apply Roboto font to control {control.Name}: {ex.Message}");
            }
        }

        private async void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                // The whole tree is restyled here, which again overrides fonts set by earlier
                // setup. The API history is then initialized before the quota labels are computed
                // from it.
                ApplyRobotoFontToControls(this);

                await _configManager.InitializeApiHistoryAsync();
                await UpdateQuotaLabels();

                lblTotal.Visible = true;
                lblQuota.Visible = true;

                Logger.Info($"lblTotal.Text: {lblTotal.Text}, lblQuota.Text: {lblQuota.Text}");
                // The sink is installed only after the steps above, so Logger calls made earlier
                // do not pass through it. Calls from other threads go through Invoke, which blocks
                // the caller until the UI thread has appended the line and updated the size label.
                Logger.OnLog = (msg) =>
                {
                    if (logTextBox.InvokeRequired)
                    {
                        logTextBox.Invoke(new Action(() =>
                        {
                            logTextBox.AppendText(msg + "\r\n");
                            UpdateLogSizeLabel();
                        }));
                    }
                    else
                    {
                        logTextBox.AppendText(msg + "\r\n");
                        UpdateLogSizeLabel();
                    }
                    try
                    {
                        // app.log sits in Environment.CurrentDirectory, which follows the process
                        // working directory and not the executable folder used for fonts. A failed
                        // append only writes to the console, so logging never throws out of this
                        // handler.
                        string logFilePath = Path.Combine(Environment.CurrentDirectory, "app.log");
                        File.AppendAllText(logFilePath, msg + Environment.NewLine);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Failed to write to app.log: {ex.Message}");
                    }
                };
                // Awaited before LoadVoiceList, so the list view is built after voices are loaded.
                // Quota labels are refreshed a second time only when the API history is non-empty.
                await LoadVoices();
                var apiHistories = _configManager.LoadApiHistory();
                if (apiHistories.Any())
                {
                    await UpdateQuotaLabels();
                }
                LoadVoiceList();
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed in MainForm_Load: {ex.Message}");
                MessageBox.Show($"Failed to initialize: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }



        /// <summary>
        /// Only switches to the Voice List tab; nothing is selected by this handler itself.
        /// </summary>
        private void BtnSelectVoice_Click(object sender, EventArgs e)
        {
            try
            {
                tabControl.SelectedTab = tabVoiceList;
                Logger.Info("Switched to Voice List tab for voice selection.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to switch to Voice List tab: {ex.Message}");
                MessageBox.Show($"Failed to switch to Voice List tab: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
