// Stand-in for winmm's waveOutGetNumDevs: the ALSA playback devices of this machine.
using System.IO;

public static unsafe partial class Module
{
	/// <summary>Counts the playback devices that /proc/asound/pcm lists; 0 where there is no
	/// sound card (as under Xvfb in CI).</summary>
	public static uint waveOutGetNumDevs()
	{
		const string pcm = "/proc/asound/pcm";
		if (!File.Exists(pcm))
			return 0;
		uint n = 0;
		foreach (string line in File.ReadAllLines(pcm))
			if (line.Contains("playback"))
				n++;
		return n;
	}
}
