/*
 * Implements INetworkInterfaceProvider with the machine's real adapters by passing straight
 * through to NetworkInterface.GetAllNetworkInterfaces.
 */
using System.Net.NetworkInformation;

namespace TTSElevenlabs.Services
{
    public class NetworkInterfaceProvider : INetworkInterfaceProvider
    {
        public NetworkInterface[] GetAllNetworkInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces();
        }
    }
}
