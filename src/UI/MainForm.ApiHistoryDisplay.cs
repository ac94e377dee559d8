/*
 * Adds to the partial main form a nested data class that describes one row of API key history; it
 * holds values only and has no logic.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;
using System.Diagnostics.CodeAnalysis;

namespace TTSElevenlabs.UI
{
    public partial class MainForm : Form
    {
        public class ApiHistoryDisplay
        {
            public int No { get; set; }
            public string ApiKey { get; set; }
            public int RemainingChars { get; set; }
            public string ResetDate { get; set; }
            public DateTime LastUsed { get; set; }

            /// <summary>
            /// Holds the reset date as a number beside the text form in ResetDate, so one row
            /// carries both.
            /// </summary>
            public long ResetDateUnix { get; set; }
        }
    }
}
