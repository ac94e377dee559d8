/*
 * Writes level-tagged, timestamped lines to app.log beside the executable and to the console,
 * through a delegate that Initialize installs in OnLog. Debug, Info, Warn and Error throw
 * InvalidOperationException until Initialize has run. After that they build "[LEVEL] message" and
 * hand it to OnLog. One lock serialises appending, size checks, clearing and reading, and the file
 * is emptied once it grows past 1 MB.
 */
using System;
using System.IO;
using System.Resources;

namespace TTSElevenlabs.Services
{
    public static class Logger
    {
        /// <summary>
        /// Overwritten by Initialize; a delegate assigned afterwards replaces all output, and the
        /// file is then no longer written.
        /// </summary>
        public static Action<string> OnLog { get; set; } = null;
        private static readonly string LogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.log");
        private static readonly object lockObj = new object();
        /// <summary>
        /// The check below is strictly greater-than, so a file of exactly 1,048,576 bytes is kept
        /// and one of 1,048,577 is emptied before the next append.
        /// </summary>
        private const long MaxLogFileSize = 1024 * 1024; // 1MB in bytes
        private static bool isInitialized = false;

        public static void Initialize()
        {
            try
            {
                OnLog = new Action<string>((message) =>
                {
                    string formatted = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {message}";
                    lock (lockObj)
                    {
                        if (File.Exists(LogFilePath) && new FileInfo(LogFilePath).Length > MaxLogFileSize)
                        {
                            File.WriteAllText(LogFilePath, "");
                            string clearMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [INFO] Log file cleared due to size exceeding 1MB.";
                            File.AppendAllText(LogFilePath, clearMessage + Environment.NewLine);
                            Console.WriteLine(clearMessage);
                            // Re-enters this same delegate inside the lock, which Monitor allows
                            // on the same thread. The file is now small, so the nested call just
                            // appends a timestamped copy and the clear notice appears twice.
                            OnLog?.Invoke(clearMessage);
                        }
                        File.AppendAllText(LogFilePath, formatted + Environment.NewLine);
                    }
                    Console.WriteLine(formatted);
                });

                // Set only after OnLog is in place so the Info call below passes
                // EnsureInitialized.
                isInitialized = true;
                Info("Logger initialized successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[ERROR] Failed to initialize logger: {ex.Message}");
                throw new IOException($"Failed to initialize logger: {ex.Message}", ex);
            }
        }

        public static void Debug(string message)
        {
            EnsureInitialized();
            Log("DEBUG", message);
        }

        public static void Info(string message)
        {
            EnsureInitialized();
            Log("INFO", message);
        }

        public static void Warn(string message)
        {
            EnsureInitialized();
            Log("WARN", message);
        }

        public static void Error(string message)
        {
            EnsureInitialized();
            Log("ERROR", message);
        }

        /// <summary>
        /// Returns 0 both when the file is missing and when it cannot be read.
        /// </summary>
        public static long GetLogFileSize()
        {
            lock (lockObj)
            {
                try
                {
                    if (File.Exists(LogFilePath))
                    {
                        return new FileInfo(LogFilePath).Length;
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[ERROR] Failed to get log file size: {ex.Message}");
                    return 0;
                }
            }
        }

        public static void ClearLogFile()
        {
            lock (lockObj)
            {
                try
                {
                    if (File.Exists(LogFilePath))
                    {
                        File.WriteAllText(LogFilePath, "");
                        // Info takes the same lock again on this thread and writes the notice into
                        // the emptied file. Before Initialize it throws instead, and the catch
                        // below prints that to the console.
                        Info("Log file cleared.");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[ERROR] Failed to clear log file: {ex.Message}");
                }
            }
        }

        public static string ReadLogFile()
        {
            lock (lockObj)
            {
                try
                {
                    if (File.Exists(LogFilePath))
                    {
                        return File.ReadAllText(LogFilePath);
                    }
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[ERROR] Failed to read log file: {ex.Message}");
                    return string.Empty;
                }
            }
        }

        private static void EnsureInitialized()
        {
            if (!isInitialized)
            {
                throw new InvalidOperationException("Logger has not been initialized. Call Logger.Initialize() first.");
            }
        }

        /// <summary>
        /// Adds only the level tag; the timestamp comes from the OnLog delegate.
        /// </summary>
        private static void Log(string level, string message)
        {
            string formatted = $"[{level}] {message}";
            OnLog?.Invoke(formatted);
        }
    }
}
