namespace Solveto {
	using System;
	using System.Resources;

	/// <summary>
	/// Resource Access (string table Solveto.resx)
	/// </summary>
	internal class Resources {
		static ResourceManager ResourceManager = new ResourceManager("Solveto.Solveto", typeof(Resources).Assembly);

		public static string GetString(string name) {
			return ResourceManager.GetString(name);
		}
	}
}
