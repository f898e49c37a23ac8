using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using InstallationMonitor.Data;

namespace InstallationMonitor.Network
{
    internal enum NetworkState { Normal, AutoIP, NoNetwork };

    /// <summary>
    /// The device's own network: its addresses, their state, and the address a camera is reached by.
    /// </summary>
    internal class Adapter
    {
        private const string AutoIPPrefix = "169.254.";

        private ServiceMgr myManager;

        public Adapter(ServiceMgr theManager)
        {
            myManager = theManager;
        }

        /// <summary>
        /// The IPv4 addresses of the interfaces that are up, loopback addresses left out.
        /// </summary>
        public List<string> GetNetworkAddresses()
        {
            List<string> anAddresses = new List<string>();
            foreach (NetworkInterface anInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (anInterface.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation anAddress in anInterface.GetIPProperties().UnicastAddresses)
                {
                    if (anAddress.Address.AddressFamily == AddressFamily.InterNetwork &&
                        !System.Net.IPAddress.IsLoopback(anAddress.Address))
                    {
                        anAddresses.Add(anAddress.Address.ToString());
                    }
                }
            }
            return anAddresses;
        }

        /// <summary>
        /// Normal when any address lies outside 169.254.0.0/16, AutoIP when all lie inside it,
        /// NoNetwork when there is none.
        /// </summary>
        public NetworkState NetworkState
        {
            get { return GetNetworkState(GetNetworkAddresses()); }
        }

        internal static NetworkState GetNetworkState(List<string> theAddresses)
        {
            if (theAddresses.Count == 0)
            {
                return NetworkState.NoNetwork;
            }
            foreach (string anAddress in theAddresses)
            {
                if (!anAddress.StartsWith(AutoIPPrefix))
                {
                    return NetworkState.Normal;
                }
            }
            return NetworkState.AutoIP;
        }

        /// <summary>
        /// The camera's address that fits the network, the other one when it has none, and null
        /// without a network.
        /// </summary>
        public string GetCommunicationAddress(Device theDevice)
        {
            return GetCommunicationAddress(NetworkState, theDevice);
        }

        internal static string GetCommunicationAddress(NetworkState theState, Device theDevice)
        {
            switch (theState)
            {
                case NetworkState.Normal:
                    return (theDevice.IPAddress != null) ? theDevice.IPAddress : theDevice.AutoIPAddress;
                case NetworkState.AutoIP:
                    return (theDevice.AutoIPAddress != null) ? theDevice.AutoIPAddress : theDevice.IPAddress;
            }
            return null;
        }
    }
}
