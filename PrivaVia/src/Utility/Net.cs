/*
 * Picks one local IPv4 address as a string. It scans only interfaces that are up and have at least
 * one gateway, and it skips loopback addresses. A DNS-eligible address assigned by DHCP is
 * returned at once. Otherwise the first DNS-eligible address is preferred over the first
 * non-eligible one, and an empty string is returned when nothing qualifies.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace PrivaVia.Utility
{
	public class Net
	{
		

		public static string GetMostSuitableLocalIP()
		{
			UnicastIPAddressInformation mostSuitableIp = null;

			NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

			foreach (var network in networkInterfaces)
			{
				if (network.OperationalStatus != OperationalStatus.Up)
					continue;

				var properties = network.GetIPProperties();

				if (properties.GatewayAddresses.Count == 0)
					continue;

				foreach (var address in properties.UnicastAddresses)
				{
					if (address.Address.AddressFamily != AddressFamily.InterNetwork)
						continue;

					if (IPAddress.IsLoopback(address.Address))
						continue;

					if (!address.IsDnsEligible)
					{
						if (mostSuitableIp == null)
							mostSuitableIp = address;
						continue;
					}

					// The best IP is the IP got from DHCP server
					if (address.PrefixOrigin != PrefixOrigin.Dhcp)
					{
						// Replaces a held non-eligible candidate, but never an earlier eligible
						// one.
						if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible)
							mostSuitableIp = address;
						continue;
					}

					return address.Address.ToString();
				}
			}

			return mostSuitableIp != null
				? mostSuitableIp.Address.ToString()
				: "";
		}

		
	}
}
