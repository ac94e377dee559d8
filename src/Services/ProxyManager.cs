/*
 * Turns user-entered proxy text into a WebProxy, checks that a chosen proxy can reach the voice
 * service, and stores proxy settings. ParseProxyString is the single parser. CreateProxy calls it
 * and adds credentials, and TestProxyAsync picks the proxy string by mode, builds the proxy
 * through CreateProxy and hands it to the injected client. Every public method logs failures and
 * rethrows them as ProxyException. Because each layer wraps the one below, a bad string reaching
 * TestProxyAsync yields a message chained three deep, such as "Proxy connect failed: Failed to
 * create proxy: Invalid proxy format: ...".
 */
using System.Net;
using TTSElevenlabs.Exceptions;

namespace TTSElevenlabs.Services
{
    public class ProxyManager
    {
        /// <summary>
        /// Only SaveProxySettings uses this, to read back the stored API key and voice ID before
        /// rewriting the configuration.
        /// </summary>
        private readonly ConfigManager _configManager;
        /// <summary>
        /// Performs the actual connection test; TestProxyAsync delegates to it once the proxy is
        /// built.
        /// </summary>
        private readonly ElevenLabsClient _client;

        public ProxyManager(ConfigManager configManager, ElevenLabsClient client)
        {
            _configManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Parses a proxy string into its components.
        /// Supported formats:
        /// - ip:port
        /// - hostname:port
        /// - hostname:port:username:password
        /// - username:password@hostname:port
        /// </summary>
        /// <param name="proxyString">The proxy string to parse.</param>
        /// <returns>A tuple containing (username, password, hostname, port).</returns>
        /// <exception cref="ProxyException">Thrown if the proxy string is invalid.</exception>
        public (string Username, string Password, string Hostname, int Port) ParseProxyString(string proxyString)
        {
            // The '@' check comes first, so any string containing '@' is read as
            // credentials@endpoint. Strings without '@' are classified only by how many
            // ':'-separated parts they have.
            try
            {
                if (string.IsNullOrWhiteSpace(proxyString))
                {
                    Logger.Warn("Proxy string cannot be empty.");
                    throw new ProxyException("Proxy string cannot be empty.");
                }

                // Format: username:password@hostname:port
                if (proxyString.Contains("@"))
                {
                    // A second '@', for example inside the password, yields three parts and is
                    // rejected, so '@' cannot appear in the credentials.
                    var parts = proxyString.Split('@');
                    if (parts.Length != 2)
                    {
                        Logger.Warn("Invalid username:password@hostname:port format.");
                        throw new ProxyException("Invalid username:password@hostname:port format.");
                    }

                    // Splitting on every ':' and regrouping lets the username contain colons while
                    // the password cannot: "ab:cd:pw@host:8080" gives username "ab:cd" and
                    // password "pw".
                    var credentials = parts[0].Split(':');
                    if (credentials.Length < 2)
                    {
                        Logger.Warn("Invalid username:password format.");
                        throw new ProxyException("Invalid username:password format.");
                    }
                    // Join all parts except the last one to form the full username
                    var username = string.Join(":", credentials.Take(credentials.Length - 1));
                    var password = credentials.Last(); // Last part is the password
                    var endpoint = parts[1].Split(':');
                    // The endpoint must be exactly one host and one port, so a missing port or a
                    // host that itself contains ':' fails here.
                    if (endpoint.Length != 2 || !int.TryParse(endpoint[1], out int port))
                    {
                        Logger.Warn("Invalid hostname:port format.");
                        throw new ProxyException("Invalid hostname:port format.");
                    }

                    var hostname = endpoint[0];
                    return (username, password, hostname, port);
                }

                // Format: ip:port or hostname:port or hostname:port:username:password
                var segments = proxyString.Split(':');
                // Two parts is the only credential-free form. Username and password come back
                // null, which CreateProxy treats as no credentials.
                if (segments.Length == 2)
                {
                    if (!int.TryParse(segments[1], out int port))
                    {
                        Logger.Warn("Invalid port number.");
                        throw new ProxyException("Invalid port number.");
                    }

                    var hostname = segments[0];
                    return (null, null, hostname, port);
                }

                // Format: hostname:port:username:password
                if (segments.Length >= 4) // Allow for cases with more than 4 parts if the username contains colons
                {
                    // Three parts, as in "host:port:user", fall through to the unrecognized-format
                    // error. Example: "proxy.local:3128:ab:cd:pw" gives host "proxy.local", port
                    // 3128, username "ab:cd" (parts 2 through length-2) and password "pw".
                    if (!int.TryParse(segments[1], out int port))
                    {
                        Logger.Warn("Invalid port number.");
                        throw new ProxyException("Invalid port number.");
                    }

                    var hostname = segments[0];
                    // All parts between the port and the last one, joined back by ':', form the username
                    var username = string.Join(":", segments.Skip(2).Take(segments.Length - 3));
                    var password = segments[segments.Length - 1]; // Last part is the password

                    return (username, password, hostname, port);
                }

                // Reached for a single part with no colon, or for exactly three parts.
                Logger.Warn("Unrecognized proxy format.");
                throw new ProxyException("Unrecognized proxy format. Supported formats: ip:port, hostname:port, hostname:port:username:password, username:password@hostname:port");
            }
            catch (Exception ex)
            {
                // This catch also catches the ProxyExceptions thrown above. Callers therefore
                // always get a ProxyException prefixed "Invalid proxy format:", with the specific
                // reason kept as the inner exception.
                Logger.Error("Failed to parse proxy string: " + ex.Message);
                throw new ProxyException("Invalid proxy format: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates a WebProxy object from a proxy string.
        /// </summary>
        /// <param name="proxyString">The proxy string to parse.</param>
        /// <returns>An IWebProxy object configured with the proxy details.</returns>
        /// <exception cref="ProxyException">Thrown if the proxy string cannot be parsed or the proxy is invalid.</exception>
        public IWebProxy CreateProxy(string proxyString)
        {
            try
            {
                // Parse failures arrive here already as ProxyException and are wrapped once more
                // with a "Failed to create proxy:" prefix.
                var (username, password, hostname, port) = ParseProxyString(proxyString);
                var webProxy = new WebProxy(hostname, port);

                // Credentials are attached only when both values are non-empty. "user:@host:8080"
                // parses with an empty password, so that proxy is built without authentication.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    webProxy.Credentials = new NetworkCredential(username, password);
                }

                return webProxy;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to create proxy from string: " + ex.Message);
                throw new ProxyException("Failed to create proxy: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Tests the proxy connection to the ElevenLabs API.
        /// </summary>
        /// <param name="apiKey">The API key to use for testing.</param>
        /// <param name="proxyMode">The proxy mode (UserProxy or ServerProxy).</param>
        /// <param name="proxyString">The proxy string if using UserProxy mode.</param>
        /// <param name="serverProxyPort1">Server proxy port 1 if using ServerProxy mode.</param>
        /// <param name="serverProxyPort2">Server proxy port 2 if using ServerProxy mode.</param>
        /// <param name="selectedServerProxy">The selected server proxy (Port1 or Port2).</param>
        /// <param name="allowServerProxy">Whether server proxies are allowed.</param>
        /// <returns>True if the proxy connection is successful; otherwise, false.</returns>
        /// <exception cref="ProxyException">Thrown if the proxy test fails.</exception>
        public async Task<bool> TestProxyAsync(string apiKey, string proxyMode, string proxyString = null,
            string serverProxyPort1 = null, string serverProxyPort2 = null, string selectedServerProxy = null,
            bool allowServerProxy = false)
        {
            try
            {
                // The API key is checked before the mode, so an empty key fails even when no proxy
                // would be used.
                if (string.IsNullOrWhiteSpace(apiKey))
                {
                    Logger.Warn("Cannot test proxy: API key is empty.");
                    throw new ProxyException("API key cannot be empty.");
                }

                IWebProxy proxy = null;
                // Mode strings are compared exactly and case-sensitively. Any other mode, or
                // "ServerProxy" while allowServerProxy is false, leaves proxy null, and the test
                // still runs with null passed to the client.
                if (proxyMode == "UserProxy")
                {
                    // This quick check only requires a colon; full validation happens in
                    // ParseProxyString through CreateProxy.
                    if (string.IsNullOrEmpty(proxyString) || !proxyString.Contains(":"))
                    {
                        Logger.Warn("Invalid proxy string for UserProxy mode.");
                        throw new ProxyException("Please enter a valid proxy string including port (e.g., ip:port, hostname:port,hostname:port:username:password, username:password@hostname:port).");
                    }

                    proxy = CreateProxy(proxyString);
                }
                else if (proxyMode == "ServerProxy" && allowServerProxy)
                {
                    // Both server proxy strings must be present, even though only one of them is
                    // used.
                    if (string.IsNullOrEmpty(serverProxyPort1) || string.IsNullOrEmpty(serverProxyPort2))
                    {
                        Logger.Warn("Server proxy settings are not available.");
                        throw new ProxyException("Server proxy settings are not available.");
                    }

                    // Any value other than exactly "Port1", including null, selects the second
                    // port.
                    var selectedProxy = selectedServerProxy == "Port1" ? serverProxyPort1 : serverProxyPort2;
                    if (string.IsNullOrEmpty(selectedProxy))
                    {
                        Logger.Warn($"Selected proxy ({selectedServerProxy}) is empty.");
                        throw new ProxyException($"Selected proxy ({selectedServerProxy}) is empty.");
                    }

                    proxy = CreateProxy(selectedProxy);
                }

                // The client's boolean result is passed through as is; only exceptions are turned
                // into ProxyException.
                return await _client.TestProxyAsync(apiKey, proxy);
            }
            catch (Exception ex)
            {
                // The validation errors thrown above are caught here too, so every failure
                // surfaces as "Proxy connect failed: ..." wrapping the original.
                Logger.Error("Proxy connect failed: " + ex.Message);
                throw new ProxyException("Proxy connect failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves the proxy settings to the configuration.
        /// </summary>
        /// <param name="proxyIp">The proxy IP string to save.</param>
        /// <param name="proxyMode">The proxy mode to save (e.g., UserProxy or ServerProxy).</param>
        /// <exception cref="ProxyException">Thrown if saving the proxy settings fails.</exception>
        public void SaveProxySettings(string proxyIp, string proxyMode)
        {
            try
            {
                // The stored API key and default voice ID are read back and passed through
                // unchanged, so only the proxy string and mode take new values.
                _configManager.SaveConfig(
                    _configManager.GetApiKey(),
                    proxyIp,
                    proxyMode,
                    _configManager.GetDefaultVoiceId(),
                    caller: "SaveProxySettings");
            }
            catch (Exception ex)
            {
                // The original message goes only to the log. The thrown exception has a fixed
                // message and carries the original as its inner exception.
                Logger.Error("Failed to save proxy settings: " + ex.Message);
                throw new ProxyException("Failed to save proxy settings.", ex);
            }
        }
    }
}
