using System.Collections;
using System.Net.NetworkInformation;

namespace NorneRio.Netbios {
	/// <summary>
	/// A NetBIOS adapter: its LANA number and its 6-byte adapter address. The adapters are the
	/// machine's network interfaces that have such an address, numbered in the system's order.
	/// </summary>
	public class Adapter {
		private readonly int lanaNumber;
		private readonly byte[] address;

		private Adapter(int lanaNumber, byte[] address) {
			this.lanaNumber = lanaNumber;
			this.address = address;
		}

		public int LanaNumber {
			get { return lanaNumber; }
		}

		public byte[] Address {
			get { return address; }
		}

		public static Adapter[] GetAdapters() {
			ArrayList list = new ArrayList();
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()) {
				byte[] mac = ni.GetPhysicalAddress().GetAddressBytes();
				if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Length == 6) {
					list.Add(new Adapter(list.Count, mac));
				}
			}
			return (Adapter[])list.ToArray(typeof(Adapter));
		}
	}
}
