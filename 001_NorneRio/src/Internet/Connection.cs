using System;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace NorneRio.Internet {
	/// <summary>
	/// Keeps the computer online while in use. This platform has no dialler: when no network
	/// is up the constructor throws, and Dispose has nothing to hang up.
	/// </summary>
	public class Connection : IDisposable {
		public Connection(IWin32Window owner) {
			if (!NetworkInterface.GetIsNetworkAvailable()) {
				throw new InternetException("The computer is not connected to a network.");
			}
		}

		public void Dispose() {
		}
	}
}
