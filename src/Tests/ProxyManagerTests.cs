/*
 * Exercises ProxyManager in three ways: parsing proxy text into username, password, hostname and
 * port; building a WebProxy from that text; and sending connection tests to
 * ElevenLabsClient.TestProxyAsync according to the proxy mode. The config manager and client are
 * Moq mocks passed to the constructor, and each test gets new ones because xUnit creates a fresh
 * class instance per test. The parse tests and the create tests use the same inputs, which shows
 * that the WebProxy's address and NetworkCredential follow the parsed components. The async tests
 * stub the client to return true, then check that the manager passes the API key on and calls the
 * client exactly once.
 */
using Moq;
using System;
using System.Net;
using System.Threading.Tasks;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Services;
using Xunit;

namespace TTSElevenlabs.Tests;

public class ProxyManagerTests
{
    /// <summary>
    /// No test sets this mock up; it only satisfies the ProxyManager constructor.
    /// </summary>
    private readonly Mock<ConfigManager> _configManagerMock;
    /// <summary>
    /// Tests that reach the client stub TestProxyAsync on this mock and later verify the call count
    /// against the same instance.
    /// </summary>
    private readonly Mock<ElevenLabsClient> _clientMock;
    private readonly ProxyManager _proxyManager;

    public ProxyManagerTests()
    {
        _configManagerMock = new Mock<ConfigManager>();
        _clientMock = new Mock<ElevenLabsClient>();
        _proxyManager = new ProxyManager(_configManagerMock.Object, _clientMock.Object);
    }

    /// <summary>
    /// The inputs cover host:port, host:port:user:pass, user:pass@host:port and variants with extra
    /// colons, and the hostname may be an IP address or a name.
    /// </summary>
    [Fact]
    public void ParseProxyString_IPPort_ReturnsCorrectComponents()
    {
        // Arrange
        string proxyString = "192.168.1.1:8080";

        // Act
        var result = _proxyManager.ParseProxyString(proxyString);

        // Assert
        Assert.Null(result.Username);
        Assert.Null(result.Password);
        Assert.Equal("192.168.1.1", result.Hostname);
        // Without credentials, Username and Password stay null rather than empty, which matches
        // the CreateProxy tests expecting no Credentials.
        Assert.Equal(8080, result.Port);
    }

    [Fact]
    public void ParseProxyString_HostnamePort_ReturnsCorrectComponents()
    {
        // Arrange
        string proxyString = "example.com:8080";

        // Act
        var result = _proxyManager.ParseProxyString(proxyString);

        // Assert
        Assert.Null(result.Username);
        Assert.Null(result.Password);
        Assert.Equal("example.com", result.Hostname);
        Assert.Equal(8080, result.Port);
    }

    [Fact]
    public void ParseProxyString_HostnamePortUsernamePassword_ReturnsCorrectComponents()
    {
        // Arrange
        string proxyString = "example.com:8080:user:pass";

        // Act
        var result = _proxyManager.ParseProxyString(proxyString);

        // Assert
        Assert.Equal("user", result.Username);
        Assert.Equal("pass", result.Password);
        Assert.Equal("example.com", result.Hostname);
        // In the colon form the order is host, port, user, pass: the first two fields are the
        // endpoint and the rest are credentials.
        Assert.Equal(8080, result.Port);
    }

    [Fact]
    public void ParseProxyString_UsernamePasswordHostnamePort_ReturnsCorrectComponents()
    {
        // Arrange
        string proxyString = "user:pass@example.com:8080";

        // Act
        var result = _proxyManager.ParseProxyString(proxyString);

        // Assert
        Assert.Equal("user", result.Username);
        Assert.Equal("pass", result.Password);
        Assert.Equal("example.com", result.Hostname);
        // The @ separates the credentials from the endpoint, so user and pass come before the host
        // here, yet the result equals the colon form.
        Assert.Equal(8080, result.Port);
    }

    [Fact]
    public void ParseProxyString_WithComplexCredentials_ReturnsCorrectComponents()
    {
        // Arrange
        string proxyString = "example.com:8080:user:pass:extra";

        // Act
        var result = _proxyManager.ParseProxyString(proxyString);

        // Assert
        Assert.Equal("user:pass", result.Username);
        // After host and port, the last part is the Password and the parts before it, joined by
        // colons, are the Username, so 'extra' is the remainder after the last colon.
        Assert.Equal("extra", result.Password);
        Assert.Equal("example.com", result.Hostname);
        Assert.Equal(8080, result.Port);
    }

    [Fact]
    public void ParseProxyString_WithComplexCredentialsAtFormat_ReturnsCorrectComponents()
    {
        // Arrange
        string proxyString = "user:pass:extra@example.com:8080";

        // Act
        var result = _proxyManager.ParseProxyString(proxyString);

        // Assert
        Assert.Equal("user:pass", result.Username);
        // For the @ form with three colon-separated credential fields, the expected username is
        // the first two joined by a colon and the password is the last, 'extra'; the matching
        // CreateProxy test expects the same pair.
        Assert.Equal("extra", result.Password);
        Assert.Equal("example.com", result.Hostname);
        Assert.Equal(8080, result.Port);
    }

    [Fact]
    public void ParseProxyString_InvalidFormat_ThrowsProxyException()
    {
        // Arrange
        string proxyString = "invalid";

        // Act & Assert
        var exception = Assert.Throws<ProxyException>(() => _proxyManager.ParseProxyString(proxyString));
        // A single token with no colon matches none of the shapes and must throw ProxyException;
        // Contains is used, so only this phrase of the message is fixed.
        Assert.Contains("Unrecognized proxy format", exception.Message);
    }

    [Fact]
    public void ParseProxyString_InvalidPort_ThrowsProxyException()
    {
        // Arrange
        string proxyString = "example.com:invalid";

        // Act & Assert
        var exception = Assert.Throws<ProxyException>(() => _proxyManager.ParseProxyString(proxyString));
        // The host:port shape is recognised but 'invalid' doesn't parse as a number, so the error
        // names the port rather than the format.
        Assert.Contains("Invalid port number", exception.Message);
    }

    [Fact]
    public void CreateProxy_IPPort_ReturnsWebProxy()
    {
        // Arrange
        string proxyString = "192.168.1.1:8080";

        // Act
        var result = _proxyManager.CreateProxy(proxyString);

        // Assert
        Assert.NotNull(result);
        Assert.IsType<WebProxy>(result);
        var webProxy = (WebProxy)result;
        // The address is an http URI built from host and port, so this Uri equality checks the
        // scheme, host and port together.
        Assert.Equal(new Uri("http://192.168.1.1:8080"), webProxy.Address);
        // Text without credentials leaves Credentials null instead of holding an empty
        // NetworkCredential.
        Assert.Null(webProxy.Credentials);
    }

    [Fact]
    public void CreateProxy_HostnamePort_ReturnsWebProxy()
    {
        // Arrange
        string proxyString = "example.com:8080";

        // Act
        var result = _proxyManager.CreateProxy(proxyString);

        // Assert
        Assert.NotNull(result);
        Assert.IsType<WebProxy>(result);
        var webProxy = (WebProxy)result;
        Assert.Equal(new Uri("http://example.com:8080"), webProxy.Address);
        Assert.Null(webProxy.Credentials);
    }

    [Fact]
    public void CreateProxy_HostnamePortUsernamePassword_ReturnsWebProxyWithCredentials()
    {
        // Arrange
        string proxyString = "example.com:8080:user:pass";

        // Act
        var result = _proxyManager.CreateProxy(proxyString);

        // Assert
        Assert.NotNull(result);
        Assert.IsType<WebProxy>(result);
        var webProxy = (WebProxy)result;
        Assert.Equal(new Uri("http://example.com:8080"), webProxy.Address);
        Assert.NotNull(webProxy.Credentials);
        // The cast expects Credentials to be a NetworkCredential; any other ICredentials type
        // would fail the test with an InvalidCastException.
        var credentials = (NetworkCredential)webProxy.Credentials;
        Assert.Equal("user", credentials.UserName);
        Assert.Equal("pass", credentials.Password);
    }

    [Fact]
    public void CreateProxy_UsernamePasswordHostnamePort_ReturnsWebProxyWithCredentials()
    {
        // Arrange
        string proxyString = "user:pass@example.com:8080";

        // Act
        var result = _proxyManager.CreateProxy(proxyString);

        // Assert
        Assert.NotNull(result);
        Assert.IsType<WebProxy>(result);
        var webProxy = (WebProxy)result;
        Assert.Equal(new Uri("http://example.com:8080"), webProxy.Address);
        Assert.NotNull(webProxy.Credentials);
        var credentials = (NetworkCredential)webProxy.Credentials;
        Assert.Equal("user", credentials.UserName);
        Assert.Equal("pass", credentials.Password);
    }

    [Fact]
    public void CreateProxy_WithComplexCredentials_ReturnsWebProxyWithCredentials()
    {
        // Arrange
        string proxyString = "example.com:8080:user:pass:extra";

        // Act
        var result = _proxyManager.CreateProxy(proxyString);

        // Assert
        Assert.NotNull(result);
        Assert.IsType<WebProxy>(result);
        var webProxy = (WebProxy)result;
        Assert.Equal(new Uri("http://example.com:8080"), webProxy.Address);
        Assert.NotNull(webProxy.Credentials);
        var credentials = (NetworkCredential)webProxy.Credentials;
        Assert.Equal("user:pass", credentials.UserName);
        Assert.Equal("extra", credentials.Password);
    }

    [Fact]
    public void CreateProxy_WithComplexCredentialsAtFormat_ReturnsWebProxyWithCredentials()
    {
        // Arrange
        string proxyString = "user:pass:extra@example.com:8080";

        // Act
        var result = _proxyManager.CreateProxy(proxyString);

        // Assert
        Assert.NotNull(result);
        Assert.IsType<WebProxy>(result);
        var webProxy = (WebProxy)result;
        Assert.Equal(new Uri("http://example.com:8080"), webProxy.Address);
        Assert.NotNull(webProxy.Credentials);
        var credentials = (NetworkCredential)webProxy.Credentials;
        Assert.Equal("user:pass", credentials.UserName);
        Assert.Equal("extra", credentials.Password);
    }

    [Fact]
    public void CreateProxy_InvalidFormat_ThrowsProxyException()
    {
        // Arrange
        string proxyString = "invalid";

        // Act & Assert
        var exception = Assert.Throws<ProxyException>(() => _proxyManager.CreateProxy(proxyString));
        // CreateProxy rejects text it can't parse with the same ProxyException message fragment as
        // ParseProxyString.
        Assert.Contains("Unrecognized proxy format", exception.Message);
    }

    [Fact]
    public async Task TestProxyAsync_NoProxy_Success()
    {
        // Arrange
        string apiKey = "sk_123";
        string proxyMode = "NoProxy";

        // The setup matches only (apiKey, null), so if NoProxy mode passed any proxy the call
        // would miss this stub, return the default false and fail the assertion.
        _clientMock.Setup(c => c.TestProxyAsync(apiKey, null)).ReturnsAsync(true);

        // Act
        bool result = await _proxyManager.TestProxyAsync(apiKey, proxyMode);

        // Assert
        Assert.True(result);
        _clientMock.Verify(c => c.TestProxyAsync(apiKey, null), Times.Once);
    }

    [Fact]
    public async Task TestProxyAsync_UserProxy_Success()
    {
        // Arrange
        string apiKey = "sk_123";
        string proxyMode = "UserProxy";
        string proxyString = "example.com:8080:user:pass";

        // It.IsAny matches whatever proxy the manager builds, so this test checks that some proxy
        // is passed, not its address or credentials.
        _clientMock.Setup(c => c.TestProxyAsync(apiKey, It.IsAny<IWebProxy>())).ReturnsAsync(true);

        // Act
        bool result = await _proxyManager.TestProxyAsync(apiKey, proxyMode, proxyString);

        // Assert
        Assert.True(result);
        _clientMock.Verify(c => c.TestProxyAsync(apiKey, It.IsAny<IWebProxy>()), Times.Once);
    }

    [Fact]
    public async Task TestProxyAsync_ServerProxy_Success()
    {
        // Arrange
        string apiKey = "sk_123";
        string proxyMode = "ServerProxy";
        string proxy1 = "example.com:8080:user:pass";
        string proxy2 = "example.com:8081:user2:pass2";
        // With Port1 selected and server proxies allowed, the once-only verify below means the
        // manager must not also try proxy2 after proxy1 succeeds.
        string selectedServerProxy = "Port1";
        bool allowServerProxy = true;

        _clientMock.Setup(c => c.TestProxyAsync(apiKey, It.IsAny<IWebProxy>())).ReturnsAsync(true);

        // Act
        bool result = await _proxyManager.TestProxyAsync(apiKey, proxyMode, null, proxy1, proxy2, selectedServerProxy, allowServerProxy);

        // Assert
        Assert.True(result);
        _clientMock.Verify(c => c.TestProxyAsync(apiKey, It.IsAny<IWebProxy>()), Times.Once);
    }

    [Fact]
    public async Task TestProxyAsync_EmptyApiKey_ThrowsProxyException()
    {
        // Arrange
        string apiKey = "";
        string proxyMode = "NoProxy";

        // Act & Assert
        var exception = await Assert.ThrowsAsync<ProxyException>(() => _proxyManager.TestProxyAsync(apiKey, proxyMode));
        Assert.Contains("API key cannot be empty", exception.Message);
    }

    [Fact]
    public async Task TestProxyAsync_InvalidUserProxy_ThrowsProxyException()
    {
        // Arrange
        string apiKey = "sk_123";
        string proxyMode = "UserProxy";
        string proxyString = "invalid";

        // Act & Assert
        var exception = await Assert.ThrowsAsync<ProxyException>(() => _proxyManager.TestProxyAsync(apiKey, proxyMode, proxyString));
        Assert.Contains("Proxy connect failed: Please enter a valid proxy string", exception.Message);
    }
}
