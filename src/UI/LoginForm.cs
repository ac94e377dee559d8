/*
 * Drives sign-in. On construction it fills the read-only serial box from the MAC helper; on load
 * it tries saved credentials, and otherwise it waits for the Login button. Both paths call
 * AuthenticationService.LoginAsync and, on success, copy the returned expiry, proxy ports and
 * proxy flag into the public properties before OpenMainForm passes them to MainForm. While
 * MainForm runs, the login form is hidden rather than closed, and it closes itself when MainForm
 * closes, which ends Application.Run. Status messages go through UpdateStatusLabelAsync, which
 * marshals label changes onto the UI thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using TTSElevenlabs.Services;
using TTSElevenlabs.Exceptions;

namespace TTSElevenlabs.UI
{
    public partial class LoginForm : Form, IDisposable
    {
        /// <summary>
        /// Kept so MainForm is resolved only after a login succeeds.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly AuthenticationService _authService;
        private readonly ConfigManager _configManager;
        private readonly MacAddressHelper _macAddressHelper;

        /// <summary>
        /// Hidden from designer serialization so these runtime login results are never written into
        /// InitializeComponent.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ExpiryDate { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ProxyPort1 { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ProxyPort2 { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowServerProxy { get; private set; }
        /// <summary>
        /// Holds the serial that was actually authenticated and is set only after LoginAsync
        /// returns.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SerialNumber { get; private set; }

        public LoginForm(
            IServiceProvider serviceProvider,
            AuthenticationService authService,
            ConfigManager configManager,
            MacAddressHelper macAddressHelper)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _configManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
            _macAddressHelper = macAddressHelper ?? throw new ArgumentNullException(nameof(macAddressHelper));

            InitializeComponent();
            // The password box starts equal to the username box and is reset to it after every
            // username edit through TxtUsername_TextChanged.
            txtPassword.Text = txtUsername.Text;
            txtUsername.TextChanged += TxtUsername_TextChanged;
            // If reading the MAC fails, txtSN stays empty and editable, the user sees a message
            // box, and construction continues.
            LoadMacAddress();
        }

        /// <summary>
        /// This is async void because it is an event handler, so exceptions after the first await
        /// must be caught here; nothing else can observe them. It runs when the form is first
        /// shown, so the status label it reveals is drawn under Mono too.
        /// </summary>
        private async void LoginForm_Load(object sender, EventArgs e)
        {
            try
            {
                var (username, password, serialNumber) = _configManager.GetLoginCredentials();
                // Auto-login runs only when all three saved values are non-empty; otherwise the
                // status label is cleared and hidden and the form waits for manual input.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(serialNumber))
                {
                    await UpdateStatusLabelAsync("Đang đăng nhập tự động...", null, true);
                    await PerformAutoLoginAsync(username, password, serialNumber);
                }
                else
                {
                    await UpdateStatusLabelAsync("", null, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in LoginForm_Load: {ex.Message}\nStackTrace: {ex.StackTrace}");
                await UpdateStatusLabelAsync($"Lỗi khi tải form: {ex.Message}", Color.Red, true);
            }
        }

        private async Task PerformAutoLoginAsync(string username, string password, string serialNumber)
        {
            try
            {
                // The true flag marks this as an automatic attempt; btnLogin_Click passes false.
                var (expiryDate, proxyPort1, proxyPort2, allowServerProxy) = await _authService.LoginAsync(username, password, serialNumber, true);
                SerialNumber = serialNumber;
                ExpiryDate = expiryDate;
                ProxyPort1 = proxyPort1;
                ProxyPort2 = proxyPort2;
                AllowServerProxy = allowServerProxy;
                OpenMainForm();
            }
            catch (AuthenticationException ex)
            {
                await UpdateStatusLabelAsync($"Login failed: {ex.Message}", Color.Red, true);
                Logger.Error($"Login failed: {ex.Message}\nStackTrace: {ex.StackTrace}");
                // Re-enables the button so the user can retry by hand after a rejected saved
                // login.
                btnLogin.Enabled = true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected error during auto-login: {ex.Message}\nStackTrace: {ex.StackTrace}");
                await UpdateStatusLabelAsync($"Lỗi đăng nhập tự động: {ex.Message}", Color.Red, true);
            }
        }

        /// <summary>
        /// Any failure to resolve, initialise or show MainForm is caught here, and the login form
        /// is shown again with an error so the user can retry.
        /// </summary>
        private void OpenMainForm()
        {
            try
            {
                var mainForm = _serviceProvider.GetService<MainForm>()
                    ?? throw new InvalidOperationException("MainForm could not be resolved from the service provider.");
                mainForm.InitializeLoginDetails(SerialNumber, ExpiryDate, ProxyPort1, ProxyPort2, AllowServerProxy);
                // Closing the hidden login form when MainForm closes is what ends Application.Run
                // in Program.Main; without this handler the process would keep running with no
                // visible window.
                mainForm.FormClosed += (s, args) => Close();
                Hide();
                mainForm.Show();
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to open MainForm: {ex.Message}\nStackTrace: {ex.StackTrace}");
                // BeginInvoke posts the restore of the form to the message queue instead of
                // running it inline.
                BeginInvoke(new Action(() =>
                {
                    Show();
                    lblStatus.Text = "Lỗi khi mở giao diện chính. Vui lòng thử lại.";
                    lblStatus.ForeColor = Color.Red;
                    lblStatus.Visible = true;
                }));
                MessageBox.Show($"Không thể mở giao diện chính: {ex.Message}", "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void TxtUsername_TextChanged(object sender, EventArgs e)
        {
            txtPassword.Text = txtUsername.Text;
        }

        /// <summary>
        /// The MAC-derived value is shown read-only, so the serial sent to LoginAsync is the one
        /// MacAddressHelper reports rather than typed text.
        /// </summary>
        private void LoadMacAddress()
        {
            try
            {
                var macAddress = _macAddressHelper.GetMacAddress();
                txtSN.Text = macAddress;
                txtSN.ReadOnly = true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to load Serial Number: {ex.Message}\nStackTrace: {ex.StackTrace}");
                MessageBox.Show($"Failed to load Serial Number: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCopySN_Click(object sender, EventArgs e)
        {
            try
            {
                // Clipboard.SetText throws on an empty string, so when LoadMacAddress failed and
                // the box is empty, this falls into the catch and reports an error.
                Clipboard.SetText(txtSN.Text);
                MessageBox.Show("Serial Number copied to clipboard.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Logger.Info("Serial Number copied to clipboard.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to copy Serial Number: {ex.Message}\nStackTrace: {ex.StackTrace}");
                MessageBox.Show($"Failed to copy Serial Number: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async void btnLogin_Click(object sender, EventArgs e)
        {
            // The button is disabled after the status is shown; the finally block re-enables it
            // whether login succeeded, was rejected or threw.
            await UpdateStatusLabelAsync("Đang đăng nhập...", null, true);
            btnLogin.Enabled = false;

            try
            {
                // Inputs are trimmed, so " alice " is sent as "alice". SerialNumber is trimmed the
                // same way below so the stored serial matches the one authenticated.
                var (expiryDate, proxyPort1, proxyPort2, allowServerProxy) = await _authService.LoginAsync(
                    username: txtUsername.Text.Trim(),
                    password: txtPassword.Text.Trim(),
                    serialNumber: txtSN.Text.Trim(),
                    isAutoLogin: false
                );
                SerialNumber = txtSN.Text.Trim();
                ExpiryDate = expiryDate;
                ProxyPort1 = proxyPort1;
                ProxyPort2 = proxyPort2;
                AllowServerProxy = allowServerProxy;
                OpenMainForm();
            }
            catch (AuthenticationException ex)
            {
                Logger.Warn($"Login failed: {ex.Message}");
                // Authentication failures show a fixed message and send the exception text only to
                // the log, while other errors show their message to the user.
                await UpdateStatusLabelAsync("Đăng nhập thất bại - Hoặc tool hết hạn \n=>Vui lòng kiểm tra thông tin.", Color.Red, true);
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected error during login: {ex.Message}\nStackTrace: {ex.StackTrace}");
                await UpdateStatusLabelAsync($"Lỗi đăng nhập: {ex.Message}", Color.Red, true);
            }
            finally
            {
                btnLogin.Enabled = true;
            }
        }

        /// <summary>
        /// Task.Run moves the work to a pool thread, where the form's InvokeRequired is true (a
        /// hidden label may have no handle yet), so the label is set through a synchronous Invoke
        /// back on the UI thread. A
        /// null color keeps the current ForeColor, and visible defaults to false, so a call with
        /// only text sets the text but hides the label.
        /// </summary>
        private async Task UpdateStatusLabelAsync(string text, Color? foreColor = null, bool visible = false)
        {
            await Task.Run(() =>
            {
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        lblStatus.Text = text;
                        if (foreColor != null) lblStatus.ForeColor = foreColor.Value;
                        lblStatus.Visible = visible;
                    }));
                }
                else
                {
                    lblStatus.Text = text;
                    if (foreColor != null) lblStatus.ForeColor = foreColor.Value;
                    lblStatus.Visible = visible;
                }
            });
        }

        /// <summary>
        /// Disposes the AuthenticationService when the login form closes; because this form closes
        /// only after MainForm closes or when the user closes it directly, the service stays alive
        /// for the main window's whole lifetime.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _authService.Dispose();
            base.OnFormClosing(e);
        }
    }
}
