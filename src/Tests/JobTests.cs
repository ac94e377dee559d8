/*
 * One test for each job of the program, done as a user does it: the forms and services come from
 * the container that Program.ConfigureServices builds, buttons are clicked, and the stand-ins from
 * stubs/ answer (the server, the audio libraries, the file browser). The licence stand-in refuses
 * every login, so the main-window tests open MainForm behind it as LoginForm.OpenMainForm does.
 * Each test runs its window on a UI thread of its own, where a timer answers message boxes and
 * the file dialog.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;
using TTSElevenlabs.UI;

namespace TTSElevenlabs.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test method, so _boxes and _fileToChoose start empty for
    /// every test. The UI thread and the OutputDir files, by contrast, are shared by all tests.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// This is the folder where restored Unconverted_*.txt files are placed and where
        /// output_*.mp3 files are expected. The file-browser test also expects this exact path to
        /// be passed to xdg-open.
        /// </summary>
        private static readonly string OutputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TTSElevenlabs", "Output");
        /// <summary>
        /// "caption: text" of every message box the timer answered.
        /// </summary>
        private readonly List<string> _boxes = new List<string>();
        /// <summary>
        /// This field is set on the test thread before OnUiThread and read by AnswerDialogs on the
        /// UI thread when the "Select a text file" dialog appears. It stays null in tests that
        /// never open the dialog.
        /// </summary>
        private string _fileToChoose;

        /// <summary>
        /// One UI thread serves every test, as one serves the whole program.
        /// </summary>
        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        /// <summary>
        /// The static initializer runs this once, so every test queues onto the same thread. STA is
        /// needed for the clipboard and the file dialog. The thread is a background thread so it
        /// cannot keep the process alive. Nothing here calls CompleteAdding, so the consuming loop
        /// waits for work for as long as the process runs.
        /// </summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                // With this context set, awaits inside form handlers resume on this thread. Their
                // continuations run when WaitFor pumps messages with DoEvents.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var item in work.GetConsumingEnumerable()) item();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>
        /// The job is queued on the UI thread, and the test thread blocks until the job finishes.
        /// Each call builds a fresh container, so singletons are not shared between tests. An
        /// exception from the job, including an xUnit assertion failure, is rethrown on the test
        /// thread so the test fails there.
        /// </summary>
        private void OnUiThread(Action<IServiceProvider> job)
        {
            Exception error = null;
            // Whatever the job's forms put into Logger.OnLog is replaced by this saved value in
            // the finally block. This keeps a disposed window from receiving log lines from later
            // tests.
            var sink = Logger.OnLog;
            using (var done = new ManualResetEventSlim())
            {
                UiWork.Add(() =>
                {
                    // A Windows Forms timer ticks through the message loop. It therefore also
                    // fires inside the modal loops of MessageBox.Show and the file dialog, which
                    // would otherwise block the job forever.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) => AnswerDialogs();
                    timer.Start();
                    try
                    {
                        var services = new ServiceCollection();
                        // ConfigureServices is private and static, so it can only be reached
                        // through reflection. A renamed or public method would make GetMethod
                        // return null, and Invoke would then throw.
                        typeof(Logger).Assembly.GetType("TTSElevenlabs.Program").GetMethod("ConfigureServices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { services });
                        job(services.BuildServiceProvider());
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        // Every open form is disposed so the next test starts with no windows.
                        // done.Set sits in finally so the test thread is released even when the
                        // job throws.
                        timer.Dispose();
                        Logger.OnLog = sink;
                        foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                        done.Set();
                    }
                });
                done.Wait();
            }
            // ExceptionDispatchInfo keeps the original stack trace of the failure raised on the UI
            // thread.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// A message-box window is recognized by its private msgbox_text field. Its caption and
        /// text are recorded and the window is closed, so Show returns. For example, caption
        /// "Success" with text "Serial Number copied to clipboard." is stored as "Success: Serial
        /// Number copied to clipboard.", which is the form the assertions look for.
        /// </summary>
        private void AnswerDialogs()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                // Only visible forms are handled, so a box that is not yet shown is left for a
                // later tick instead of being recorded early.
                if (text != null && form.Visible)
                {
                    _boxes.Add($"{form.Text}: {text.GetValue(form)}");
                    form.Close();
                }
                else if (form.Text == "Select a text file" && form.Visible)
                {
                    var controls = Descendants(form).ToList();
                    // The exact-type check skips derived combo boxes, and the DropDown style picks
                    // the editable one, so the path is typed into the file-name box.
                    controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = _fileToChoose;
                    controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                }
            }
        }

        /// <summary>
        /// This walks the control tree depth first and returns every nested control. The starting
        /// control itself is not included.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>
        /// This reads a private instance field by name. A missing field makes GetField return null
        /// and the call throws, and a wrong T throws an InvalidCastException.
        /// </summary>
        private static T Get<T>(object form, string field) =>
            (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        private static void Click(object form, string button) => Get<Button>(form, button).PerformClick();

        /// <summary>
        /// The condition is polled every 20 ms. DoEvents pumps messages between polls, so async
        /// handlers continue and the dialog timer ticks. The deadline is checked before each pump,
        /// and the failure message lists every recorded box to show what the window reported.
        /// </summary>
        private void WaitFor(Func<bool> done, int seconds = 60)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "The window did not reach the expected state in time. Messages: " + string.Join(" | ", _boxes));
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The form is shown modelessly so the job keeps control and can inspect it at once.
        /// </summary>
        private static LoginForm ShowLogin(IServiceProvider services)
        {
            var form = services.GetService<LoginForm>();
            form.Show();
            return form;
        }

        /// <summary>
        /// The login is skipped by handing MainForm the same values a login would return: the
        /// serial, the expiry date, two proxy strings, and permission for server proxies. The form
        /// counts as loaded once the voice grid has a DataSource.
        /// </summary>
        private MainForm OpenMain(IServiceProvider services)
        {
            var form = services.GetService<MainForm>();
            form.InitializeLoginDetails("02FC00000001", "2099-12-31", "127.0.0.1:3128", "127.0.0.1:3129", true);
            form.Show();
            WaitFor(() => Get<DataGridView>(form, "dgvVoiceList").DataSource != null);
            return form;
        }

        [Fact]
        public void Start_OpensLoginWithReadOnlySerial()
        {
            OnUiThread(services =>
            {
                var form = ShowLogin(services);
                var serial = Get<TextBox>(form, "txtSN");
                // The serial box must show exactly what MacAddressHelper returns.
                Assert.Equal(services.GetService<MacAddressHelper>().GetMacAddress(), serial.Text);
                Assert.True(serial.ReadOnly);
                // Resolving the handler twice from one provider must yield one instance.
                Assert.Same(services.GetService<GlobalExceptionHandler>(), services.GetService<GlobalExceptionHandler>());
            });
        }

        [Fact]
        public void CopySerial_PutsSerialOnClipboard()
        {
            OnUiThread(services =>
            {
                var form = ShowLogin(services);
                // The clipboard call only works because the shared UI thread is STA.
                Click(form, "btnCopySN");
                Assert.Contains("Success: Serial Number copied to clipboard.", _boxes);
            });
        }

        [Fact]
        public void Login_IsRefusedByLicenceServer()
        {
            OnUiThread(services =>
            {
                var form = ShowLogin(services);
                // The padded name lets the final check confirm that not even the trimmed name was
                // saved after a refusal.
                Get<TextBox>(form, "txtUsername").Text = " refused_user ";
                Click(form, "btnLogin");
                var status = Get<Label>(form, "lblStatus");
                // The check waits until the button is enabled again and the status shows the
                // failure prefix, because the login runs asynchronously.
                WaitFor(() => Get<Button>(form, "btnLogin").Enabled && status.Text.StartsWith("Đăng nhập thất bại"));
                Assert.True(status.Visible);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is MainForm);
                Assert.NotEqual("refused_user", services.GetService<ConfigManager>().GetLoginCredentials().Username);
            });
        }

        [Fact]
        public void AutoLogin_WithSavedCredentials_IsRefused()
        {
            OnUiThread(services =>
            {
                var config = services.GetService<ConfigManager>();
                // Saved credentials make the login window attempt a login as soon as it is shown,
                // with no click needed.
                config.SaveConfig(username: "saved_user", password: "saved_pass", serialNumber: "02FC00000001");
                try
                {
                    var form = ShowLogin(services);
                    var status = Get<Label>(form, "lblStatus");
                    WaitFor(() => status.Text.StartsWith("Login failed: Licence refused"));
                    Assert.True(status.Visible);
                    Assert.True(Get<Button>(form, "btnLogin").Enabled);
                }
                finally
                {
                    // The config file is deleted so the saved credentials cannot trigger
                    // auto-login in later tests.
                    File.Delete(config.ConfigFile);
                }
            });
        }

        [Fact]
        public void UnhandledError_IsLoggedAndShown()
        {
            OnUiThread(services =>
            {
                // Once Configure has run, Application.OnThreadException reaches Handle. Handle
                // logs the message and shows an "Error" box, which the timer records.
                services.GetService<GlobalExceptionHandler>().Configure();
                ShowLogin(services);
                Application.OnThreadException(new InvalidOperationException("handler failed on purpose"));
                Assert.Contains("Error: An unexpected error occurred: handler failed on purpose", _boxes);
                Assert.Contains("handler failed on purpose", Logger.ReadLogFile());
            });
        }

        [Fact]
        public void OpenMain_RestoresTextAndLoadsKeysAndVoices()
        {
            Directory.CreateDirectory(OutputDir);
            // The form is expected to load text from an Unconverted_*.txt file in OutputDir into
            // the input box.
            string pending = Path.Combine(OutputDir, "Unconverted_job6_2099_01_01_000000.txt");
            File.WriteAllText(pending, "Text left over from an earlier run.");
            OnUiThread(services =>
            {
                // A default voice is saved before the form opens so the voice combo box preselects
                // it.
                services.GetService<ConfigManager>().SaveConfig(voiceId: "stubVoiceBella02");
                var form = OpenMain(services);
                Assert.Contains("02FC00000001", form.Text);
                Assert.Contains("2099-12-31", form.Text);
                Assert.Equal("Text left over from an earlier run.", Get<TextBox>(form, "txtInputText").Text);
                Assert.Equal("Total: 3", Get<Label>(form, "lblTotal").Text);
                Assert.Equal("stubVoiceBella02", ((Voice)Get<ComboBox>(form, "cmbVoices").SelectedItem).VoiceId);
                // IsNewRow excludes the grid's empty new-row placeholder, so exactly four voice
                // rows are counted.
                Assert.Equal(4, Get<DataGridView>(form, "dgvVoiceList").Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
                Logger.Info("Event log line from the open test.");
                // A log line written after the window opened must also appear in the form's log
                // box.
                Assert.Contains("Event log line from the open test.", Get<TextBox>(form, "logTextBox").Text);
            });
            File.Delete(pending);
        }

        [Fact]
        public void EditSelectAndClearText_UpdateTheBoxAndCount()
        {
            // A folder with a Guid name keeps this file apart from any other run and is deleted
            // afterwards.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            _fileToChoose = Path.Combine(folder, "chapter.txt");
            File.WriteAllText(_fileToChoose, "Chapter one.");
            OnUiThread(services =>
            {
                var form = OpenMain(services);
                var box = Get<TextBox>(form, "txtInputText");
                box.Text = "Typed text";
                // "Typed text" has 10 characters (5 + 1 + 4), so the counter label starts with
                // "Characters: 10/".
                Assert.StartsWith("Characters: 10/", Get<Label>(form, "lblCharCount").Text);
                Click(form, "btnSelectFile");
                WaitFor(() => box.Text == "Chapter one.");
                // Choosing a file also records its path in the form's inputFilePath field.
                Assert.Equal(_fileToChoose, Get<string>(form, "inputFilePath"));
                Click(form, "btnClearText");
                Assert.Equal("", box.Text);
                Assert.StartsWith("Characters: 0/", Get<Label>(form, "lblCharCount").Text);
            });
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StartConversion_WritesMp3AndRemovesRestoredText()
        {
            Directory.CreateDirectory(OutputDir);
            string pending = Path.Combine(OutputDir, "Unconverted_job10_2099_01_01_000000.txt");
            File.WriteAllText(pending, "A short text for the conversion test.");
            // Starting one second early lets an mp3 whose timestamp falls in the same second still
            // count as new.
            var started = DateTime.Now.AddSeconds(-1);
            OnUiThread(services =>
            {
                var form = OpenMain(services);
                var quota = Get<Label>(form, "lblQuota");
                // The number after "Remaining: " on the quota label before the conversion is the
                // baseline for the later comparison.
                int before = int.Parse(quota.Text.Substring("Remaining: ".Length));
                Click(form, "btnStart");
                // btnSetDefault must be disabled while the conversion runs.
                Assert.False(Get<Button>(form, "btnSetDefault").Enabled);
                WaitFor(() => _boxes.Any(b => b.StartsWith("Conversion Complete")));
                WaitFor(() => Get<Button>(form, "btnStart").Enabled);
                Assert.Equal("", Get<TextBox>(form, "txtInputText").Text);
                // TestSetup.StandInHistory runs on the thread pool so that blocking on .Result
                // here cannot deadlock with continuations that need this UI thread. The expected
                // quota is the sum of RemainingChars across the entries it returns.
                int after = Task.Run(TestSetup.StandInHistory).Result.Sum(e => e.RemainingChars);
                Assert.True(after < before);
                WaitFor(() => quota.Text == $"Remaining: {after}", 10);
                // Starting again with the input box now empty must give the "Text Required" box
                // instead of a conversion.
                Click(form, "btnStart");
                Assert.Contains("Text Required: Please enter text or select a file.", _boxes);
            });
            // After the conversion, the restored text file is gone and a non-empty output_*.mp3
            // newer than the start time exists.
            Assert.False(File.Exists(pending));
            Assert.Contains(new DirectoryInfo(OutputDir).GetFiles("output_*.mp3"), f => f.LastWriteTime >= started && f.Length > 0);
        }

        [Fact]
        public void VoicePreview_PlaysPausesResumesAndEnds()
        {
            OnUiThread(services =>
            {
                var form = OpenMain(services);
                var play = Get<Button>(form, "btnPlay");
                play.PerformClick();
                // The first click loads the preview, so the button is only checked once it is
                // enabled again and reads "Pause".
                WaitFor(() => play.Enabled && play.Text == "Pause");
                play.PerformClick();
                Assert.Equal("Play", play.Text);
                play.PerformClick();
                Assert.Equal("Pause", play.Text);
                // When playback ends, the button returns to "Play" and the form's waveOut field is
                // cleared.
                WaitFor(() => play.Text == "Play" && Get<object>(form, "waveOut") == null);
            });
        }

        [Fact]
        public void SetDefaultAndSaveSettings_AreKeptInConfig()
        {
            OnUiThread(services =>
            {
                var config = services.GetService<ConfigManager>();
                var form = OpenMain(services);
                var voices = Get<ComboBox>(form, "cmbVoices");
                voices.SelectedIndex = 2;
                // The model is chosen by its display name. The saved settings are expected to hold
                // the id "eleven_flash_v2_5".
                Get<ComboBox>(form, "cmbModel").SelectedItem = "Eleven Flash v2.5";
                Click(form, "btnSetDefault");
                Assert.Equal(((Voice)voices.SelectedItem).VoiceId, config.GetDefaultVoiceId());
                voices.SelectedIndex = 0;
                // The decimal 0.6 is expected to come back from the config as the float 0.6f.
                Get<NumericUpDown>(form, "numStability").Value = 0.6m;
                Click(form, "btnSaveVoiceSettings");
                var settings = config.GetVoiceSettings();
                Assert.Equal(0.6f, settings.Stability);
                Assert.Equal("eleven_flash_v2_5", settings.ModelId);
                // Saving voice settings must not change the default voice, which still belongs to
                // the voice at index 2.
                Assert.NotEqual(((Voice)voices.SelectedItem).VoiceId, config.GetDefaultVoiceId());
            });
        }

        [Fact]
        public void VoiceList_SelectSearchClickAndAdd()
        {
            // The voice list file's content is copied after the form has loaded and written back
            // at the end, so the voice added here does not remain.
            string voiceListFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "System_Voice", "voice_list.json");
            string cached = null;
            OnUiThread(services =>
            {
                var form = OpenMain(services);
                cached = File.ReadAllText(voiceListFile);
                Click(form, "btnSelectVoice");
                Assert.Same(Get<TabPage>(form, "tabVoiceList"), Get<TabControl>(form, "tabControl").SelectedTab);
                // The search ignores case, so "BELLA" leaves one voice in filteredVoiceList.
                Get<TextBox>(form, "txtVoiceSearch").Text = "BELLA";
                var grid = Get<DataGridView>(form, "dgvVoiceList");
                Assert.Single(Get<System.ComponentModel.BindingList<Voice>>(form, "filteredVoiceList"));
                // The private cell-click handler is invoked directly with row 0, column 0, because
                // clicking a grid cell has no PerformClick.
                form.GetType().GetMethod("DgvVoiceList_CellClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(0, 0) });
                Assert.Equal("Bella", ((Voice)Get<ComboBox>(form, "cmbVoices").SelectedItem).Name);
                Get<TextBox>(form, "txtVoiceSearch").Text = "";
                Get<TabControl>(form, "tabControl").SelectedTab = Get<TabPage>(form, "tabTts");
                Get<TextBox>(form, "txtVoiceId").Text = "addedVoice01";
                Get<TextBox>(form, "txtVoiceName").Text = "Added";
                Click(form, "btnAddVoice");
                WaitFor(() => _boxes.Contains("Success: Voice Added added successfully."));
                // Clearing the search restores the four loaded voices, and the added voice makes
                // five.
                Assert.Equal(5, Get<System.ComponentModel.BindingList<Voice>>(form, "filteredVoiceList").Count);
                // The space after the colon shows that the file is written as indented JSON.
                Assert.Contains("\"voice_id\": \"addedVoice01\"", File.ReadAllText(voiceListFile));
                Get<TextBox>(form, "txtVoiceId").Text = "addedVoice01";
                Click(form, "btnAddVoice");
                // Adding the same id a second time must be refused with a duplicate box.
                Assert.Contains("Duplicate VoiceID: VoiceID already exists.", _boxes);
            });
            File.WriteAllText(voiceListFile, cached);
        }

        [Fact]
        public void ProxyModeAndConnect_EnableControlsAndReport()
        {
            OnUiThread(services =>
            {
                var form = OpenMain(services);
                var status = Get<Label>(form, "lblProxyStatus");
                Click(form, "btnTestProxy");
                // The proxy test must report "Connected" in the mode the form starts with.
                WaitFor(() => status.Text == "Proxy: Connected");
                // User-proxy mode enables the IP box and disables the server-proxy buttons.
                Get<RadioButton>(form, "rbUseProxy").Checked = true;
                Assert.True(Get<TextBox>(form, "txtProxyIp").Enabled);
                Assert.False(Get<Button>(form, "btnServerProxyPort1").Enabled);
                // A proxy string without a port must end in the "Proxy: Error" status and an error
                // box.
                Get<TextBox>(form, "txtProxyIp").Text = "no-port-here";
                Click(form, "btnTestProxy");
                WaitFor(() => status.Text == "Proxy: Error");
                Assert.Contains(_boxes, b => b.StartsWith("Proxy Error: Proxy connect failed: Please enter a valid proxy string"));
                Get<RadioButton>(form, "rbServerProxy").Checked = true;
                Assert.False(Get<TextBox>(form, "txtProxyIp").Enabled);
                Click(form, "btnServerProxyPort2");
                Assert.Equal("Port2", Get<string>(form, "selectedServerProxy"));
                // The chosen server proxy is stored as "Port2" and its button is highlighted in
                // SteelBlue.
                Assert.Equal(System.Drawing.Color.SteelBlue, Get<Button>(form, "btnServerProxyPort2").BackColor);
                foreach (var name in new[] { "btnTestProxy", "rbServerProxy", "btnServerProxyPort1", "btnServerProxyPort2" })
                {
                    var control = Get<Control>(form, name);
                    // Each control's rectangle is converted to screen coordinates and then to the
                    // form's client coordinates. It must lie wholly inside the window's client
                    // area.
                    Assert.True(form.ClientRectangle.Contains(form.RectangleToClient(control.RectangleToScreen(control.ClientRectangle))), name + " lies outside the window");
                }
            });
        }

        [Fact]
        public void OutputFolder_OpensInFileBrowser()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string opened = Path.Combine(folder, "opened.txt");
            // The script is named xdg-open and writes its first argument to opened.txt, so the
            // folder the program asks to open can be read back.
            File.WriteAllText(Path.Combine(folder, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {opened}\n");
            Process.Start("chmod", $"+x {folder}/xdg-open").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting the folder first on the colon-separated PATH makes this script the xdg-open
            // that is found. The original PATH is restored in finally.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                OnUiThread(services =>
                {
                    Click(OpenMain(services), "btnOutputFolder");
                    WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Trim() == OutputDir);
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CleanLog_EmptiesBoxAndFile()
        {
            OnUiThread(services =>
            {
                var form = OpenMain(services);
                Click(form, "btnCleanLog");
                var log = Get<TextBox>(form, "logTextBox");
                // "Loaded 4 voices" is logged while the window loads. After the clean it must be
                // gone from both the log box and the log file, leaving "Log cleared.".
                Assert.DoesNotContain("Loaded 4 voices", log.Text);
                Assert.Contains("Log cleared.", log.Text);
                Assert.DoesNotContain("Loaded 4 voices", Logger.ReadLogFile());
                Assert.StartsWith("FileLog Size: ", Get<Label>(form, "labelLogSize").Text);
            });
        }

        [Fact]
        public void Close_SavesProxySettingsAndPendingText()
        {
            Directory.CreateDirectory(OutputDir);
            string pending = Path.Combine(OutputDir, "Unconverted_job21_2099_01_01_000000.txt");
            File.WriteAllText(pending, "Before closing.");
            OnUiThread(services =>
            {
                var form = OpenMain(services);
                Get<RadioButton>(form, "rbUseProxy").Checked = true;
                Get<TextBox>(form, "txtProxyIp").Text = "127.0.0.1:3128";
                Get<TextBox>(form, "txtInputText").Text = "Still to be spoken.";
                // Closing must save the proxy mode and address and stop playback before the window
                // goes.
                form.Close();
                Assert.Equal(("127.0.0.1:3128", "UserProxy"), services.GetService<ConfigManager>().GetProxySettings());
                Assert.Null(Get<object>(form, "waveOut"));
            });
            // After the window closes, the text still in the input box must have been written back
            // into the restored Unconverted_*.txt file.
            Assert.Equal("Still to be spoken.", File.ReadAllText(pending));
            File.Delete(pending);
        }
    }
}
