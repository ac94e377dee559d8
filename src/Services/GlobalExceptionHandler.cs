/*
 * Catches the exceptions that escape a handler or a thread: UI-thread exceptions, unhandled
 * exceptions of the application domain and unobserved task exceptions. Each is logged and shown
 * in a message box instead of ending the program silently. Configure must run before any form
 * exists.
 */
namespace TTSElevenlabs.Services
{
    public class GlobalExceptionHandler
    {
        public void Configure()
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) => Handle(e.Exception, "UI thread");
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Handle(e.ExceptionObject as Exception, "Application domain");
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                e.SetObserved();
                Handle(e.Exception, "Background task");
            };
            Logger.Info("Global exception handler configured.");
        }

        private void Handle(Exception ex, string source)
        {
            Logger.Error($"Unhandled exception ({source}): {ex?.Message}\nStackTrace: {ex?.StackTrace}");
            MessageBox.Show($"An unexpected error occurred: {ex?.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
