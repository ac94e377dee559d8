/*
 * Runs the main window's button handlers for voice preview, default voice, voice settings, the
 * output folder and the log, plus the close-time save and cleanup. Preview playback is a small
 * state machine over the shared waveOut player and isPlaying flag: no player means fetch and play,
 * otherwise each click pauses or resumes. Both save buttons call SaveConfig with the same proxy
 * mapping and the model id from GetSelectedModelId, and differ only in the voice id and action
 * label. Closing saves proxy settings and pending text first and only then stops and disposes both
 * players.
 */
using Microsoft.Extensions.DependencyInjection;
using TTSElevenlabs.Services;
using TTSElevenlabs.Models;
using System.Diagnostics;
using NAudio.Wave;

namespace TTSElevenlabs.UI
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Clicking toggles between three states: with no player it loads and plays the selected
        /// voice's preview, while with an existing player it pauses or resumes that player whatever
        /// voice is selected now.
        /// </summary>
        private async void BtnPlay_Click(object sender, EventArgs e)
        {
            if (cmbVoices.SelectedItem == null)
            {
                MessageBox.Show("Please select a voice.", "Voice Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Voice selectedVoice = (Voice)cmbVoices.SelectedItem;
            if (string.IsNullOrWhiteSpace(selectedVoice.PreviewUrl))
            {
                Logger.Error($"Preview URL is empty for voice: {selectedVoice.Name} ({selectedVoice.VoiceId})");
                MessageBox.Show("Preview URL is empty for this voice.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // Disabled for the whole handler, including the awaited download, so repeated
                // clicks can't start overlapping requests; the finally block always re-enables it.
                btnPlay.Enabled = false;
                Logger.Info($"Starting voice preview for voice: {selectedVoice.Name}");
                // A null waveOut is the "nothing loaded" state, so the player's lifetime decides
                // which branch runs.
                if (waveOut == null)
                {
                    await PlayAudioFromUrl(selectedVoice.PreviewUrl, selectedVoice);
                }
                else if (isPlaying)
                {
                    waveOut.Pause();
                    isPlaying = false;
                    btnPlay.Text = "Play";
                    Logger.Info($"Paused voice preview for voice: {selectedVoice.Name}");
                }
                else
                {
                    waveOut.Play();
                    isPlaying = true;
                    btnPlay.Text = "Pause";
                    Logger.Info($"Resumed voice preview for voice: {selectedVoice.Name}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to play voice preview: {ex.Message}");
                MessageBox.Show($"Failed to play voice preview: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Any failure drops the player and resets the flag and label, so the next click
                // starts again from a fresh download.
                CleanupAudioResources();
                isPlaying = false;
                btnPlay.Text = "Play";
            }
            finally
            {
                btnPlay.Enabled = true;
            }
        }

        /// <summary>
        /// Saves the current form values with the selected combo voice as the voice id, so the
        /// default changes along with every slider, the proxy fields and the model.
        /// </summary>
        private void BtnSetDefault_Click(object sender, EventArgs e)
        {
            if (cmbVoices.SelectedItem == null)
            {
                MessageBox.Show("Please select a voice to set as default.", "Voice Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                Voice selectedVoice = (Voice)cmbVoices.SelectedItem;
                // The proxy type becomes NoProxy or UserProxy from its radio buttons and
                // ServerProxy when neither is checked. The API key, character counts and
                // last-updated time are passed as null, and actionType labels the save.
                _configManager.SaveConfig(
                    apiKey: null,
                    proxyIp: txtProxyIp.Text,
                    proxyType: rbNoProxy.Checked ? "NoProxy" : rbUseProxy.Checked ? "UserProxy" : "ServerProxy",
                    voiceId: selectedVoice.VoiceId,
                    stability: (float)numStability.Value,
                    similarityBoost: (float)numSimilarity.Value,
                    style: (float)numStyle.Value,
                    speed: (float)numSpeed.Value,
                    useSpeakerBoost: chkSpeakerBoost.Checked,
                    characterUsed: null,
                    characterTotal: null,
                    lastUpdated: null,
                    actionType: "SetDefaultVoice",
                    modelId: GetSelectedModelId()
                );
                Logger.Info($"Set default voice to: {selectedVoice.Name} ({selectedVoice.VoiceId})");
                MessageBox.Show($"Default voice set to {selectedVoice.Name}.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to set default voice: {ex.Message}");
                MessageBox.Show($"Failed to set default voice: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Maps the model name shown in cmbModel to its id in _availableModels, and returns
        /// eleven_turbo_v2_5 when nothing is selected, the name has no match or the lookup throws.
        /// </summary>
        private string GetSelectedModelId()
        {
            try
            {
                string selectedModelName = cmbModel.SelectedItem?.ToString();
                if (string.IsNullOrEmpty(selectedModelName))
                {
                    Logger.Warn("No model selected in cmbModel. Falling back to default: eleven_turbo_v2_5");
                    return "eleven_turbo_v2_5";
                }

                // Matching is by exact display name. If the first match has a null id or name, the
                // method falls through to the default too.
                var model = _availableModels.FirstOrDefault(m => m.Name == selectedModelName);
                if (model.Id != null && model.Name != null)
                {
                    return model.Id;
                }

                Logger.Warn($"Selected model name '{selectedModelName}' not found in available models. Falling back to default: eleven_turbo_v2_5");
                return "eleven_turbo_v2_5";
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to get selected modelId from cmbModel: {ex.Message}");
                return "eleven_turbo_v2_5";
            }
        }

        /// <summary>
        /// Unlike BtnSetDefault_Click, this keeps the stored default voice id instead of using the
        /// combo selection, so saving sliders never changes the default voice.
        /// </summary>
        private void BtnSaveVoiceSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // The NumericUpDown values are decimals cast to float, so any range limits come
                // from the controls themselves.
                float stability = (float)numStability.Value;
                float similarityBoost = (float)numSimilarity.Value;
                float style = (float)numStyle.Value;
                float speed = (float)numSpeed.Value;
                bool useSpeakerBoost = chkSpeakerBoost.Checked;
                string modelId = GetSelectedModelId();

                Logger.Info("Saving voice settings with modelId: " + modelId);

                _configManager.SaveConfig(
                    apiKey: null,
                    proxyIp: txtProxyIp.Text,
                    proxyType: rbNoProxy.Checked ? "NoProxy" : rbUseProxy.Checked ? "UserProxy" : "ServerProxy",
                    voiceId: _configManager.GetDefaultVoiceId(),
                    stability: stability,
                    similarityBoost: similarityBoost,
                    style: style,
                    speed: speed,
                    useSpeakerBoost: useSpeakerBoost,
                    characterUsed: null,
                    characterTotal: null,
                    lastUpdated: null,
                    actionType: "SaveVoiceSettings",
                    modelId: modelId
                );
                Logger.Info($"Voice settings saved successfully. Model: {modelId}");
                MessageBox.Show("Voice settings saved successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to save voice settings: {ex.Message}");
                MessageBox.Show($"Failed to save voice settings: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the audio output folder Documents\TTSElevenlabs\Output, creating it first so the
        /// shell has a real path to open.
        /// </summary>
        private void BtnOutputFolder_Click(object sender, EventArgs e)
        {
            try
            {
                string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string appFolder = "TTSElevenlabs";
                string folderPath = Path.Combine(documentsPath, appFolder, "Output");

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // UseShellExecute must be true on Windows. Under .NET it defaults to false, and a
                // folder path can't be started as a program, so the shell opens it in the file
                // browser. Mono elsewhere does not pass a folder on, so xdg-open gets it there.
                bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                Process.Start(new ProcessStartInfo
                {
                    FileName = windows ? folderPath : "xdg-open",
                    Arguments = windows ? "" : $"\"{folderPath}\"",
                    UseShellExecute = windows
                });
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to open folder: {ex.Message}");
                MessageBox.Show($"Failed to open folder: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Clears both the on-screen log and the log file, then writes a fresh entry so the log
        /// doesn't start empty, and finally refreshes the size label.
        /// </summary>
        private void BtnCleanLog_Click(object sender, EventArgs e)
        {
            logTextBox.Clear();
            Logger.ClearLogFile();
            Logger.Info("Log cleared.");
            UpdateLogSizeLabel();
        }

        /// <summary>
        /// Two separate try blocks keep a failed settings or text save from skipping the player
        /// cleanup, and neither error stops the form from closing.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                _proxyManager.SaveProxySettings(
                    txtProxyIp.Text,
                    rbNoProxy.Checked ? "NoProxy" : rbUseProxy.Checked ? "UserProxy" : "ServerProxy"
                );

                // Text is written only when there is both pending text and a target path. An empty
                // string counts as nothing to save.
                if (!string.IsNullOrEmpty(inputText) && !string.IsNullOrEmpty(unconvertedFilePath))
                {
                    File.WriteAllText(unconvertedFilePath, inputText);
                    Logger.Info($"Saved remaining unconverted text to: {unconvertedFilePath}");
                }
            }
            catch (Exception ex)
            {
                // This catch also covers a failed proxy save, even though the message only
                // mentions the unconverted text.
                Logger.Error($"Error saving unconverted text: {ex.Message}");
            }

            try
            {
                if (waveOut != null)
                {
                    // Each player is stopped before disposal and then set to null, so later null
                    // checks treat it as gone.
                    waveOut.Stop();
                    waveOut.Dispose();
                    waveOut = null;
                }

                if (voiceListWaveOut != null)
                {
                    voiceListWaveOut.Stop();
                    voiceListWaveOut.Dispose();
                    voiceListWaveOut = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error disposing audio resources: {ex.Message}");
            }

            // Called last, after all saving and cleanup, so FormClosing subscribers see the
            // players already released.
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Tests write access by creating and deleting test_write.txt in the directory, which
        /// overwrites any existing file of that name. Any exception, including a failed delete that
        /// leaves the file behind, returns false.
        /// </summary>
        private bool IsPathWritable(string directory)
        {
            try
            {
                string testFile = Path.Combine(directory, "test_write.txt");
                File.WriteAllText(testFile, "test");
                File.Delete(testFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Disposes the designer's component container only on an explicit dispose, leaving the
        /// rest to the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
