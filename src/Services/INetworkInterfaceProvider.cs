/*
 * Exposes the machine's network interfaces through an interface so implementations can be
 * substituted.
 */
using System.Net.NetworkInformation;

namespace TTSElevenlabs.Services
{
    public interface INetworkInterfaceProvider
    {
        NetworkInterface[] GetAllNetworkInterfaces();
    }

}
