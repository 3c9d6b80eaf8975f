/*
 * Returns "<id>,ClientIP=<ip>". The id is the first four bytes of a SHA-1 hash of an active
 * network card's MAC address, as eight lowercase hex digits. The ip is the first IPv4 address DNS
 * gives for the host name. A part that cannot be found is left empty with a warning logged, so the
 * result can be just ",ClientIP=".
 */
namespace GARRADEX.SpineClient
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;

    using NLog;

    public static class DeviceIdGenerator
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static string GetDeviceId()
        {
            string ipaddress = string.Empty;
            string hostName = Dns.GetHostName();
            IPHostEntry ipHostInfo = Dns.GetHostEntry(hostName);

            if (ipHostInfo != null)
            {
                // Only IPv4 addresses count, so a host whose DNS entry lists only IPv6 addresses
                // leaves ipaddress empty.
                IPAddress ip = ipHostInfo.AddressList.Where(a => a.AddressFamily.Equals(AddressFamily.InterNetwork)).FirstOrDefault();

                if (ip != null)
                {
                    ipaddress = ip.ToString();
                }
            }

            if (string.IsNullOrEmpty(ipaddress))
            {
                Logger.Warn(string.Format("No ipaddress could be determined for machine {0} via dns", hostName));
            }

            // Takes the first interface, in the order GetAllNetworkInterfaces returns them, that
            // is up and has a non-empty physical address.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up
                      && !string.IsNullOrEmpty(nic.GetPhysicalAddress().ToString())).FirstOrDefault();

            string address = null;

            if (networkInterface != null)
            {
                address = networkInterface.GetPhysicalAddress().ToString();
            }

            string deviceId = string.Empty;

            if (string.IsNullOrEmpty(address))
            {
                Logger.Warn(string.Format("No mac address could be determined from network interfaces"));
            }
            else
            {
                var sum = new SHA1CryptoServiceProvider();
                var bits = sum.ComputeHash(Encoding.Default.GetBytes(address));
                sum.Dispose();

                // BitConverter.ToString(bits, 0, 4) needs at least four bytes, so a shorter array
                // is zero-padded to four.
                if (bits.Length < 4)
                {
                    var temp = new byte[4];

                    Array.Copy(bits, temp, bits.Length);
                    bits = temp;
                }

                // For example, hash bytes starting 1A 2B 3C 4D give "1A-2B-3C-4D", which becomes
                // "1a2b3c4d".
                deviceId = BitConverter.ToString(bits, 0, 4).Replace("-", string.Empty).ToLowerInvariant();
            }

            return deviceId + ",ClientIP=" + ipaddress;
        }
    }
}
