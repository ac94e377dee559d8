/*
 * Picks one network adapter and returns its hardware address as uppercase hex with no separators.
 * For example, bytes 00-1A-2B-3C-4D-5E become "001A2B3C4D5E". Adapters come from an injected
 * INetworkInterfaceProvider, so tests can supply their own list. An up Ethernet or Wi-Fi adapter
 * is preferred; otherwise the first up non-loopback adapter is taken, in provider order. Every
 * failure leaves as MacAddressException wrapping its cause.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using TTSElevenlabs.Exceptions;

namespace TTSElevenlabs.Services
{
    public class MacAddressHelper
    {
        private readonly INetworkInterfaceProvider _networkInterfaceProvider;

        protected MacAddressHelper()
        {
        }

        public MacAddressHelper(INetworkInterfaceProvider networkInterfaceProvider)
        {
            // Rejects null at construction so GetMacAddress never has to check the provider.
            _networkInterfaceProvider = networkInterfaceProvider ?? throw new ArgumentNullException(nameof(networkInterfaceProvider));
        }

        public virtual string GetMacAddress()
        {
            try
            {
                // Lấy tất cả network interfaces
                NetworkInterface[] interfaces = _networkInterfaceProvider.GetAllNetworkInterfaces();
                if (interfaces == null || !interfaces.Any())
                {
                    throw new MacAddressException("No network interfaces found on this machine.");
                }

                // Lọc adapter: Up, không phải Loopback, không phải Tunnel, ưu tiên Ethernet/Wi-Fi
                NetworkInterface activeInterface = interfaces
                    .Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
                                 ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                 ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                                 (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                                  ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                    .FirstOrDefault();

                // Fallback: Nếu không có Ethernet/Wi-Fi, lấy bất kỳ adapter Up non-Loopback
                if (activeInterface == null)
                {
                    // This pass drops the Tunnel exclusion, so an up tunnel adapter can be chosen
                    // here.
                    activeInterface = interfaces
                        .Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
                                     ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .FirstOrDefault();
                }

                if (activeInterface == null)
                {
                    throw new MacAddressException("No active network interface found.");
                }

                // Lấy MAC address từ interface
                PhysicalAddress physicalAddress = activeInterface.GetPhysicalAddress();
                // An adapter reporting an empty address counts as failure rather than yielding an
                // empty string.
                if (physicalAddress == null || physicalAddress.GetAddressBytes().Length == 0)
                {
                    throw new MacAddressException("Failed to retrieve a valid MAC address from the network interface.");
                }

                // Chuyển bytes thành chuỗi hex, loại bỏ dấu '-'
                string macAddress = BitConverter.ToString(physicalAddress.GetAddressBytes()).Replace("-", "");
                return macAddress;
            }
            catch (Exception ex)
            {
                // Also wraps the MacAddressExceptions thrown above, so their specific message
                // arrives as InnerException.
                throw new MacAddressException("Failed to retrieve MAC address.", ex);
            }
        }
    }
}
