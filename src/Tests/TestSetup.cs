/*
 * Initializes the logger once for the test assembly, as Program.Main does for the program.
 */
using System.Runtime.CompilerServices;
using TTSElevenlabs.Services;

namespace TTSElevenlabs.Tests
{
    internal static class TestSetup
    {
        [ModuleInitializer]
        internal static void Initialize() => Logger.Initialize();
    }
}
