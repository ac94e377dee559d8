/*
 * Starts the desktop app as a single instance: a named mutex turns away a second copy, then
 * logging, the dependency container and the global exception handler are set up before the login
 * window runs the message loop. Services are registered in ConfigureServices and resolved from the
 * root provider. That provider is disposed in the finally block after the loop ends, so every
 * resolved service lives until shutdown.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using TTSElevenlabs.Services;
using TTSElevenlabs.UI;

namespace TTSElevenlabs
{
    static class Program
    {
        private const string MutexName = "TTSElevenlabs_SingleInstanceMutex";

        [STAThread]
        static void Main()
        {
            bool createdNew;
            // The using block keeps the mutex owned for the whole run. createdNew is false when
            // another process already holds the name, and the mutex is released only when Main
            // returns.
            using (var mutex = new Mutex(true, MutexName, out createdNew))
            {
                if (!createdNew)
                {
                    MessageBox.Show("The application is already running. Only one instance is allowed.", "Warning!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                Logger.Initialize();
                Logger.Info($"Application started at {DateTime.Now:hh:mm tt zzz on dddd, MMMM dd, yyyy}");

                var services = new ServiceCollection();
                ConfigureServices(services);
                var serviceProvider = services.BuildServiceProvider();

                // GetService returns null for an unregistered type; GlobalExceptionHandler is
                // registered as a singleton below, so Configure runs on a real instance before any
                // form exists.
                var exceptionHandler = serviceProvider.GetService<GlobalExceptionHandler>();
                exceptionHandler.Configure();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                try
                {
                    using var loginForm = serviceProvider.GetService<LoginForm>();
                    // Application.Run returns only when the login form closes, which LoginForm
                    // arranges to happen when the main window closes.
                    Application.Run(loginForm);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Critical error during startup: {ex.Message}\nStackTrace: {ex.StackTrace}");
                    MessageBox.Show($"Failed to start application: {ex.Message}", "Startup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    Logger.Info($"Application shutdown at {DateTime.Now:HH:mm:ss zzz on dddd, MMMM dd, yyyy}");
                    serviceProvider.Dispose();
                }
            }
        }

        /// <summary>
        /// Scoped services resolved straight from the root provider each behave as one shared
        /// instance, so resolving the same type twice yields the same object.
        /// </summary>
        private static void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<GlobalExceptionHandler>();
            services.AddScoped<ConfigManager>();
            services.AddScoped<AuthenticationService>();
            services.AddScoped<TextToSpeechService>();
            services.AddScoped<ApiKeyManager>();
            services.AddScoped<ProxyManager>();
            services.AddScoped<ElevenLabsClient>();
            services.AddScoped<INetworkInterfaceProvider, NetworkInterfaceProvider>();
            services.AddScoped<MacAddressHelper>();
            services.AddScoped<MainForm>();
            services.AddScoped<LoginForm>();
        }
    }
}
