/*
 * Returns the MAC address of the first interface that is up and not loopback, as uppercase hex
 * without separators, or null if none qualifies.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Slider.Common.Services
{
	public class SystemService
	{
		public static string GetMac()
		{
			var result = NetworkInterface.GetAllNetworkInterfaces()
				.Where(nic => nic.OperationalStatus == OperationalStatus.Up &&
							  nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Select(nic => nic.GetPhysicalAddress().ToString())
				.FirstOrDefault();

			return result;
		}
	}
}
