/*
 * Initializes the logger once for the test assembly, as Program.Main does for the program. Test
 * classes run one after another, since several replace the services' shared static HttpClient.
 */
using System.Runtime.CompilerServices;
using TTSElevenlabs.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTSElevenlabs.Tests
{
    internal static class TestSetup
    {
        [ModuleInitializer]
        internal static void Initialize() => Logger.Initialize();
    }
}
