/*
 * Adds to the main window the label helpers, voice loading, the voice list, preview playback and
 * the designer's handlers for text input, conversion and proxies. Quota figures come from the key
 * history, each key refreshed from the speech API at most once per cacheDuration and after every
 * conversion. A conversion disables buttonsToToggle, shows the elapsed seconds on the start button
 * and afterwards puts the unspoken rest back into the text box.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using NAudio.Wave;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;

namespace TTSElevenlabs.UI
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The characters all keys still hold, as the quota label shows them.
        /// </summary>
        private int remainingQuota;

        private void UpdateCharCountLabel()
        {
            // Shows the text length against the summed quota, so 120 typed characters with 1300
            // left read "Characters: 120/1300". Nothing here stops the text from going over the
            // quota.
            lblCharCount.Text = $"Characters: {txtInputText.Text.Length}/{remainingQuota}";
        }

        private void UpdateLogSizeLabel()
        {
            // Dividing by 1024.0 rather than 1024 keeps the fraction, so a size of 1536 shows as
            // "1.50 KB".
            labelLogSize.Text = $"FileLog Size: {Logger.GetLogFileSize() / 1024.0:0.00} KB";
        }

        private async Task UpdateQuotaLabels()
        {
            try
            {
                // Each history entry is one key. Keys are handled one after another, so a refresh
                // that reaches the API waits for each call in turn.
                var history = _configManager.LoadApiHistory();
                int total = 0;
                foreach (var entry in history)
                {
                    (int RemainingQuota, long TotalQuota, DateTime Timestamp) cached;
                    bool fresh;
                    // Reads and writes of quotaCache both go through cacheLock, the lock that
                    // BtnStart_Click also takes when it clears the cache.
                    lock (cacheLock)
                    {
                        // A key counts as fresh only if it has a cached value that is younger than
                        // cacheDuration. A missing key and a stale key are both fetched again.
                        fresh = quotaCache.TryGetValue(entry.ApiKey, out cached) && DateTime.Now - cached.Timestamp < cacheDuration;
                    }
                    if (!fresh)
                    {
                        try
                        {
                            // The tuple's second slot holds the reset time this call returns.
                            var (remaining, resetTime) = await _client.GetRemainingCharactersAsync(entry.ApiKey);
                            cached = (remaining, resetTime, DateTime.Now);
                            lock (cacheLock)
                            {
                                quotaCache[entry.ApiKey] = cached;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn($"Using the stored quota of a key: {ex.Message}");
                            // The stored history values are used for this pass only and are not
                            // put in the cache, so the next call tries the API again for this key.
                            cached = (entry.RemainingChars, entry.ResetDate, DateTime.Now);
                        }
                    }
                    // Negative counts add nothing. For example, keys with 1000, -5 and 300 left
                    // give a total of 1300.
                    total += Math.Max(0, cached.RemainingQuota);
                }
                remainingQuota = total;
                // "Total" is the number of keys, not a character count.
                lblTotal.Text = $"Total: {history.Count}";
                lblQuota.Text = $"Remaining: {total}";
                // Refreshes the character label so it uses the new remainingQuota.
                UpdateCharCountLabel();
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to update quota labels: {ex.Message}");
            }
        }

        private async Task LoadVoices()
        {
            // Any error from the API call or the combo is not caught here and reaches the caller.
            voices = await _client.GetVoicesAsync();
            cmbVoices.Items.Clear();
            cmbVoices.Items.AddRange(voices.ToArray());
            string defaultVoiceId = _configManager.GetDefaultVoiceId();
            var defaultVoice = voices.FirstOrDefault(v => v.VoiceId == defaultVoiceId);
            // The stored default voice is preferred. If it is not in the list, the first voice is
            // used. An empty list leaves nothing selected.
            if (defaultVoice != null)
            {
                cmbVoices.SelectedItem = defaultVoice;
            }
            else if (cmbVoices.Items.Count > 0)
            {
                cmbVoices.SelectedIndex = 0;
            }
            Logger.Info($"Loaded {voices.Count} voices.");
        }

        /// <summary>
        /// Rebuilds the grid from the voices, keeping those whose text fields hold the search text,
        /// ignoring case.
        /// </summary>
        private void LoadVoiceList()
        {
            try
            {
                // A null voice list becomes an empty grid instead of an error.
                voiceList = voices?.ToList() ?? new List<Voice>();
                string search = txtVoiceSearch.Text.Trim();
                // The filter matches if any non-null field contains the search text. An empty
                // search matches every voice that has at least one non-null field, so a voice with
                // all five fields null never shows.
                filteredVoiceList = new BindingList<Voice>(voiceList
                    .Where(v => new[] { v.Name, v.VoiceId, v.Language, v.Gender, v.Description }
                        .Any(f => f != null && f.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
                    .ToList());
                dgvVoiceList.DataSource = filteredVoiceList;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to load voice list: {ex.Message}");
                MessageBox.Show($"Failed to load voice list: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static async Task<MemoryStream> DownloadPreview(string url)
        {
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                // The whole body is read into a byte array before the client is disposed, so the
                // returned stream does not depend on the client. The stream starts at position 0.
                return new MemoryStream(await http.GetByteArrayAsync(url));
            }
        }

        /// <summary>
        /// Plays the preview through waveOut. When playback stops, by its end or by an error, the
        /// player, reader and stream are released and the button says Play again.
        /// </summary>
        private async Task PlayAudioFromUrl(string url, Voice voice)
        {
            // Any earlier preview is released before a new one loads. If the download throws,
            // waveOut stays null and the exception reaches BtnPlay_Click.
            CleanupAudioResources();
            memoryStream = await DownloadPreview(url);
            mp3Reader = new Mp3FileReader(memoryStream);
            var player = new WaveOutEvent();
            // waveOut is set before Init, so if Init or Play throws, the caller's cleanup still
            // disposes this player.
            waveOut = player;
            // WaveOutEvent raises this event on the context it was created on, here the UI thread,
            // which is why the handler may change btnPlay.
            player.PlaybackStopped += (s, e) =>
            {
                if (e.Exception != null)
                {
                    Logger.Error($"Voice preview stopped with an error: {e.Exception.Message}");
                }
                // A player that was already replaced or released has nothing left to clean up.
                if (waveOut != player) return;
                CleanupAudioResources();
                isPlaying = false;
                btnPlay.Text = "Play";
                Logger.Info($"Voice preview ended for voice: {voice.Name}");
            };
            player.Init(mp3Reader);
            player.Play();
            isPlaying = true;
            btnPlay.Text = "Pause";
        }

        private void CleanupAudioResources()
        {
            // The field is cleared before Stop. When the stopped handler runs, it then finds
            // waveOut no longer equal to its player and returns, so it does not clean up a second
            // time.
            var player = waveOut;
            waveOut = null;
            player?.Stop();
            player?.Dispose();
            // The player is released first, then the reader it pulls from, then the stream under
            // the reader. Calling this again with nothing loaded does nothing.
            mp3Reader?.Dispose();
            mp3Reader = null;
            memoryStream?.Dispose();
            memoryStream = null;
        }

        private void TxtInputText_TextChanged(object sender, EventArgs e)
        {
            // inputText mirrors the box, including changes made in code, and is what OnFormClosing
            // writes out as pending text.
            inputText = txtInputText.Text;
            UpdateCharCountLabel();
        }

        private void BtnSelectFile_Click(object sender, EventArgs e)
        {
            try
            {
                using (var dialog = new OpenFileDialog { Filter = "Text files (*.txt)|*.txt", Title = "Select a text file" })
                {
                    // Cancelling the dialog leaves both the text and inputFilePath as they were.
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    txtInputText.Text = File.ReadAllText(dialog.FileName);
                    // The path is stored only after the read succeeds, and it later names the
                    // output files.
                    inputFilePath = dialog.FileName;
                    Logger.Info($"Loaded text file: {inputFilePath}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to load text file: {ex.Message}");
                MessageBox.Show($"Failed to load text file: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnClearText_Click(object sender, EventArgs e)
        {
            // Clearing raises TextChanged, so inputText becomes empty and closing writes nothing.
            // inputFilePath is kept, so the next run still uses that file's base name.
            txtInputText.Clear();
        }

        private async void BtnStart_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtInputText.Text))
            {
                MessageBox.Show("Please enter text or select a file.", "Text Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!(cmbVoices.SelectedItem is Voice selectedVoice))
            {
                MessageBox.Show("Please select a voice.", "Voice Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string outputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TTSElevenlabs", "Output");
            // A loaded file "story.txt" gives the base name "story". Typed text with no file gives
            // "output".
            string baseName = string.IsNullOrEmpty(inputFilePath) ? "output" : Path.GetFileNameWithoutExtension(inputFilePath);
            // The timer is created once and reused, so the Tick handler is attached only once
            // across all runs.
            if (timer == null)
            {
                timer = new System.Windows.Forms.Timer { Interval = 1000 };
                // The prefix increment makes the first tick show 1s.
                timer.Tick += (s, args) => btnStart.Text = $"Converting... {++secondsElapsed}s";
            }
            try
            {
                // A null proxy means a direct connection. This is also the case when the server
                // proxy is chosen but allowServerProxy is false.
                IWebProxy proxy = null;
                if (rbUseProxy.Checked)
                {
                    proxy = _proxyManager.CreateProxy(txtProxyIp.Text.Trim());
                }
                else if (rbServerProxy.Checked && allowServerProxy)
                {
                    // Any choice other than "Port1" uses proxyPort2.
                    proxy = _proxyManager.CreateProxy(selectedServerProxy == "Port1" ? proxyPort1 : proxyPort2);
                }
                Directory.CreateDirectory(outputDir);

                // The proxy is built before anything is disabled. A failure there goes to catch,
                // and finally re-enables the buttons anyway.
                foreach (var button in buttonsToToggle) button.Enabled = false;
                btnStart.Enabled = false;
                secondsElapsed = 0;
                btnStart.Text = "Converting... 0s";
                timer.Start();

                var (outputFiles, remainingText) = await _ttsService.ConvertTextToSpeechAsync(
                    txtInputText.Text, selectedVoice, baseName, outputDir, GetSelectedModelId(),
                    (float)numStability.Value, (float)numSimilarity.Value, (float)numStyle.Value, (float)numSpeed.Value,
                    chkSpeakerBoost.Checked, proxy);

                if (!string.IsNullOrEmpty(remainingText))
                {
                    // Setting Text raises TextChanged, so inputText holds the remainder, and
                    // OnFormClosing saves it to unconvertedFilePath.
                    txtInputText.Text = remainingText;
                    // The newest matching file by write time is taken as the one this run wrote
                    // for the leftover text.
                    unconvertedFilePath = Directory.GetFiles(outputDir, $"Unconverted_{baseName}_*.txt")
                        .OrderByDescending(f => new FileInfo(f).LastWriteTime).First();
                }
                else
                {
                    // Everything was spoken, so the file restored at start must not bring the text
                    // back when the window closes.
                    if (!string.IsNullOrEmpty(unconvertedFilePath) && File.Exists(unconvertedFilePath))
                    {
                        File.Delete(unconvertedFilePath);
                    }
                    unconvertedFilePath = null;
                    txtInputText.Clear();
                }

                // Lists only the file names. For example, two files give "Created 2 file(s)"
                // followed by one name per line.
                string message = $"Created {outputFiles.Length} file(s) in {outputDir}:\n{string.Join("\n", outputFiles.Select(Path.GetFileName))}";
                if (!string.IsNullOrEmpty(remainingText))
                {
                    message += $"\n\n{remainingText.Length} characters were not converted and are back in the text box.";
                }
                Logger.Info($"Conversion finished in {secondsElapsed}s.");
                MessageBox.Show(message, "Conversion Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger.Error($"Conversion failed: {ex.Message}");
                // An inner exception's message is added on its own line.
                MessageBox.Show($"Conversion failed: {ex.Message}{(ex.InnerException != null ? "\n" + ex.InnerException.Message : "")}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Stopping the timer is harmless if it never started because the run failed early.
                timer.Stop();
                btnStart.Text = "Start Conversion";
                btnStart.Enabled = true;
                foreach (var button in buttonsToToggle) button.Enabled = true;
                // The port buttons stay as the login and the proxy mode allow.
                ProxyModeChanged(this, EventArgs.Empty);
                // The run spent characters, so every key's count is asked for anew.
                lock (cacheLock)
                {
                    quotaCache.Clear();
                }
                // UpdateQuotaLabels catches its own errors, so an error there does not reach this
                // async void handler.
                await UpdateQuotaLabels();
            }
        }

        private void ProxyModeChanged(object sender, EventArgs e)
        {
            // The address box is usable only in user proxy mode. The port buttons also need the
            // login's allowServerProxy.
            txtProxyIp.Enabled = rbUseProxy.Checked;
            btnServerProxyPort1.Enabled = rbServerProxy.Checked && allowServerProxy;
            btnServerProxyPort2.Enabled = rbServerProxy.Checked && allowServerProxy;
        }

        private void BtnServerProxyPort1_Click(object sender, EventArgs e)
        {
            SelectServerProxy("Port1");
        }

        private void BtnServerProxyPort2_Click(object sender, EventArgs e)
        {
            SelectServerProxy("Port2");
        }

        private void SelectServerProxy(string port)
        {
            // selectedServerProxy holds "Port1" or "Port2" and is read by BtnStart_Click and the
            // proxy test.
            selectedServerProxy = port;
            // The chosen port's button turns SteelBlue and the other LightSteelBlue.
            btnServerProxyPort1.BackColor = port == "Port1" ? Color.SteelBlue : Color.LightSteelBlue;
            btnServerProxyPort2.BackColor = port == "Port2" ? Color.SteelBlue : Color.LightSteelBlue;
            Logger.Info($"Selected Server Proxy Port: {selectedServerProxy}");
        }

        private async void BtnTestProxy_Click(object sender, EventArgs e)
        {
            btnTestProxy.Enabled = false;
            lblProxyStatus.Visible = true;
            lblProxyStatus.Text = "Proxy: testing...";
            try
            {
                // Tests with the key that has the most stored characters left. With no history,
                // the key is null.
                string apiKey = _configManager.LoadApiHistory().OrderByDescending(h => h.RemainingChars).FirstOrDefault()?.ApiKey;
                // Here a mode with neither radio checked maps to NoProxy.
                string mode = rbUseProxy.Checked ? "UserProxy" : rbServerProxy.Checked ? "ServerProxy" : "NoProxy";
                bool connected = await _proxyManager.TestProxyAsync(apiKey, mode, txtProxyIp.Text.Trim(), proxyPort1, proxyPort2, selectedServerProxy, allowServerProxy);
                lblProxyStatus.ForeColor = connected ? Color.DarkGreen : Color.DarkRed;
                lblProxyStatus.Text = connected ? "Proxy: Connected" : "Proxy: Failed";
            }
            catch (Exception ex)
            {
                lblProxyStatus.ForeColor = Color.DarkRed;
                lblProxyStatus.Text = "Proxy: Error";
                MessageBox.Show(ex.Message, "Proxy Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                btnTestProxy.Enabled = true;
            }
        }

        private void TxtVoiceSearch_TextChanged(object sender, EventArgs e)
        {
            // The grid is rebuilt on every change to the search text.
            LoadVoiceList();
        }

        /// <summary>
        /// The clicked voice becomes the voice for conversion; a click on the preview column also
        /// plays its preview through voiceListWaveOut.
        /// </summary>
        private async void DgvVoiceList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks give row -1 and are ignored.
            if (e.RowIndex < 0 || e.RowIndex >= filteredVoiceList.Count) return;
            var voice = filteredVoiceList[e.RowIndex];
            try
            {
                // The voice is added to the combo if it is missing, so SelectedItem can take it.
                if (!cmbVoices.Items.Contains(voice)) cmbVoices.Items.Add(voice);
                cmbVoices.SelectedItem = voice;
                Logger.Info($"Selected voice from list: {voice.Name} ({voice.VoiceId})");
                // Clicks outside the preview column, or on a voice with no preview URL, stop after
                // the selection.
                if (e.ColumnIndex < 0 || dgvVoiceList.Columns[e.ColumnIndex].DataPropertyName != nameof(Voice.PreviewUrl) || string.IsNullOrWhiteSpace(voice.PreviewUrl)) return;

                // This player is separate from waveOut, so list previews never change btnPlay or
                // isPlaying.
                voiceListWaveOut?.Dispose();
                var stream = await DownloadPreview(voice.PreviewUrl);
                var reader = new Mp3FileReader(stream);
                var player = new WaveOutEvent();
                voiceListWaveOut = player;
                player.PlaybackStopped += (s, args) =>
                {
                    player.Dispose();
                    reader.Dispose();
                    // The old player's handler can run after a newer player is stored. This check
                    // keeps that handler from clearing the newer player.
                    if (voiceListWaveOut == player) voiceListWaveOut = null;
                };
                player.Init(reader);
                player.Play();
                Logger.Info($"Playing preview from the voice list: {voice.Name}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to play voice preview: {ex.Message}");
                MessageBox.Show($"Failed to play voice preview: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
