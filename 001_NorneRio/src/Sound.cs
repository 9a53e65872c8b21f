using System;
using System.IO;
using System.Media;
using System.Reflection;

namespace NorneRio {
	/// <summary>
	/// One loaded wave sound, played on the audio output.
	/// </summary>
	public class Sound {
		private readonly SoundPlayer player;
		private bool async;

		private Sound(Stream stream) {
			player = new SoundPlayer(stream);
			player.Load();
		}

		/// <summary>
		/// The number of audio output devices (waveOutGetNumDevs).
		/// </summary>
		public static int OutputDeviceCount {
			get { return (int)Module.waveOutGetNumDevs(); }
		}

		/// <summary>
		/// Loads the resource name scoped by the namespace of type, e.g. DocMaker.shutter.wav.
		/// </summary>
		public static Sound FromManifestResource(Assembly assembly, Type type, string name) {
			return new Sound(assembly.GetManifestResourceStream(type, name));
		}

		/// <summary>
		/// true: Play returns at once and the sound plays on.
		/// </summary>
		public bool Async {
			set { async = value; }
		}

		public void Play() {
			if (async) {
				player.Play();
			} else {
				player.PlaySync();
			}
		}

		/// <summary>
		/// The system's sound folder: Media under the Windows folder; where there is no Windows
		/// folder, the freedesktop sound folder.
		/// </summary>
		public static string MediaFolder {
			get {
				string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
				return windows.Length > 0 ? Path.Combine(windows, "Media") : "/usr/share/sounds";
			}
		}
	}
}
