/*
 * Initializes the logger once for the test assembly, as Program.Main does for the program. Test
 * classes run one after another, since several replace the services' shared static HttpClient.
 * StandInHistory reads the keys and their counts from the key-history stand-in.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTSElevenlabs.Tests
{
    internal static class TestSetup
    {
        [ModuleInitializer]
        internal static void Initialize() => Logger.Initialize();

        internal static async Task<List<ApiHistoryEntry>> StandInHistory()
        {
            using var http = new HttpClient();
            string json = await http.GetStringAsync(Environment.GetEnvironmentVariable("TTS_HISTORY_URL") + "0A1B2C3D4E5F/api_history.json");
            return JsonSerializer.Deserialize<List<ApiHistoryEntry>>(json);
        }
    }
}
