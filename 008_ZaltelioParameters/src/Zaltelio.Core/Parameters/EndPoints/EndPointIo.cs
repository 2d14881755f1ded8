/*
 * Turns an MdtEndPoint's host and port into a queue of IPEndPoints that callers drain one at a
 * time with GetNext. A host that parses as an IP literal yields that single endpoint. Otherwise a
 * DNS lookup supplies the addresses, with IPv6 sorted ahead of IPv4 and duplicates dropped by
 * AddResult. Any exception in either step is swallowed, leaving the queue empty so GetNext returns
 * null at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Zaltelio.Parameters.Network
{
    public class EndPointResolver
    {
        #region Fields

        Queue<IPEndPoint> iResolvedEndPoints = new Queue<IPEndPoint>();

        #endregion Fields

        #region Constructors

        public EndPointResolver(MdtEndPoint aEndPoint)
        {
            try
            {
                // IPAddress.Parse throws on a non-literal or null host, and the empty catch turns
                // that into falling through to the DNS lookup.
                IPAddress address = IPAddress.Parse(aEndPoint.Host);

                if (address != null)
                {
                    AddResult(address, aEndPoint.Port);
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                IPHostEntry entry = Dns.GetHostEntry(aEndPoint.Host);

                // Place IPv6 addresses ahead of IPv4 ones - use V6 if available.
                List<IPAddress> addresses = new List<IPAddress>(entry.AddressList);
                addresses.Sort(CompareAddressFamily);

                foreach (IPAddress address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork || address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        AddResult(address, aEndPoint.Port);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Constructors

        #region Methods

        public IPEndPoint GetNext()
        {
            // Each call removes the endpoint it returns, so every resolved address is handed out
            // once; null means none are left.
            if (iResolvedEndPoints.Count > 0)
            {
                return iResolvedEndPoints.Dequeue();
            }
            return null;
        }

        #endregion Methods

        //// Place IPv6 addresses ahead of IPv4 ones - use V6 if available.
        static int CompareAddressFamily(IPAddress aX, IPAddress aY)
        {
            // The arguments are reversed so the sort runs descending by enum value: InterNetworkV6
            // (23) comes before InterNetwork (2). List.Sort is not stable, so order within one
            // family may change.
            return aY.AddressFamily.CompareTo(aX.AddressFamily);
        }

        private void AddResult(IPAddress aAddress, Int32 aPort)
        {
            IPEndPoint endPoint = new IPEndPoint(aAddress, aPort);

            if (!iResolvedEndPoints.Contains(endPoint))
            {
                iResolvedEndPoints.Enqueue(endPoint);
            }
        }
    }
}
