/*
 * Checks how MacAddressHelper picks a hardware address from the interfaces returned by an injected
 * INetworkInterfaceProvider, which each test replaces with a Moq mock that returns hand-built
 * NetworkInterface mocks. One test expects an up Ethernet interface's address back as twelve
 * characters with no separators. Three others expect a MacAddressException whose inner message
 * shows which check failed: no interfaces at all, none of them up, or a usable interface with an
 * empty address. xUnit builds a new class instance for each test, so the provider mock and the
 * helper are fresh every time and setups never carry over between cases.
 */
using Moq;
using System.Linq;
using System.Net.NetworkInformation;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Services;
using Xunit;

namespace TTSElevenlabs.Tests;

public class MacAddressHelperTests
{
    /// <summary>
    /// The helper is built over this mock's Object, so setups a test adds later still apply to the
    /// helper that already holds it.
    /// </summary>
    private readonly Mock<INetworkInterfaceProvider> _networkInterfaceProviderMock;
    private readonly MacAddressHelper _macAddressHelper;

    public MacAddressHelperTests()
    {
        _networkInterfaceProviderMock = new Mock<INetworkInterfaceProvider>();
        _macAddressHelper = new MacAddressHelper(_networkInterfaceProviderMock.Object);
    }

    [Fact]
    public void GetMacAddress_ValidInterface_ReturnsMacAddress()
    {
        // Arrange
        var networkInterfaceMock = new Mock<NetworkInterface>();

        // Setup properties and methods on the mock
        networkInterfaceMock.Setup(m => m.OperationalStatus).Returns(OperationalStatus.Up);
        // Status Up together with type Ethernet makes this a usable interface, so its address is
        // the value the helper should return.
        networkInterfaceMock.Setup(m => m.NetworkInterfaceType).Returns(NetworkInterfaceType.Ethernet);
        networkInterfaceMock.Setup(m => m.GetPhysicalAddress()).Returns(
            new PhysicalAddress(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 }));
        networkInterfaceMock.Setup(m => m.Name).Returns("EthernetInterface");

        _networkInterfaceProviderMock.Setup(m => m.GetAllNetworkInterfaces())
            .Returns(new NetworkInterface[] { networkInterfaceMock.Object });

        // Act
        string result = _macAddressHelper.GetMacAddress();

        // Assert
        Assert.NotNull(result);
        Assert.NotEmpty(result);
        // Six bytes give twelve characters, because each byte becomes two hex digits with no
        // separator; the length and character checks below restate this.
        Assert.Equal("001122334455", result);
        Assert.True(result.Length == 12, "MAC address should be 12 characters long (without separators).");
        Assert.True(result.All(char.IsLetterOrDigit), "MAC address should only contain letters and digits.");
    }

    [Fact]
    public void GetMacAddress_NoInterfaces_ThrowsMacAddressException()
    {
        // Arrange
        _networkInterfaceProviderMock.Setup(m => m.GetAllNetworkInterfaces())
            .Returns(new NetworkInterface[] { });

        // Act & Assert
        var exception = Assert.Throws<MacAddressException>(() => _macAddressHelper.GetMacAddress());
        // The messages are compared exactly, so changing the wording in MacAddressHelper breaks
        // these tests.
        Assert.Equal("No network interfaces found on this machine.", exception.InnerException?.Message);
    }

    [Fact]
    public void GetMacAddress_NoActiveInterfaces_ThrowsMacAddressException()
    {
        // Arrange
        var networkInterfaceMock = new Mock<NetworkInterface>();
        networkInterfaceMock.Setup(m => m.OperationalStatus).Returns(OperationalStatus.Down);
        // The type alone isn't enough: with status Down the interface must be rejected as
        // inactive, and the message differs from the empty-list case.
        networkInterfaceMock.Setup(m => m.NetworkInterfaceType).Returns(NetworkInterfaceType.Ethernet); // Ensure type is Ethernet but status is Down

        _networkInterfaceProviderMock.Setup(m => m.GetAllNetworkInterfaces())
            .Returns(new NetworkInterface[] { networkInterfaceMock.Object });

        // Act & Assert
        var exception = Assert.Throws<MacAddressException>(() => _macAddressHelper.GetMacAddress());
        Assert.Equal("No active network interface found.", exception.InnerException?.Message);
    }

    [Fact]
    public void GetMacAddress_NoValidMacAddress_ThrowsMacAddressException()
    {
        // Arrange
        var networkInterfaceMock = new Mock<NetworkInterface>();
        networkInterfaceMock.Setup(m => m.OperationalStatus).Returns(OperationalStatus.Up);
        networkInterfaceMock.Setup(m => m.NetworkInterfaceType).Returns(NetworkInterfaceType.Ethernet);
        // This interface passes the status and type checks but reports a zero-length address, so
        // the third message is expected rather than an empty string.
        networkInterfaceMock.Setup(m => m.GetPhysicalAddress()).Returns(new PhysicalAddress(new byte[] { })); // Empty address

        _networkInterfaceProviderMock.Setup(m => m.GetAllNetworkInterfaces())
            .Returns(new NetworkInterface[] { networkInterfaceMock.Object });

        // Act & Assert
        var exception = Assert.Throws<MacAddressException>(() => _macAddressHelper.GetMacAddress());
        Assert.Equal("Failed to retrieve a valid MAC address from the network interface.", exception.InnerException?.Message);
    }
}
