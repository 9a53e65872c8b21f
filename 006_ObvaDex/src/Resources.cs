/*
 * Looks up localized strings by name from the assembly's ObvaDex.ObvaDex resources.
 */
namespace ObvaDex {
	using System;
	using System.Resources;

	/// <summary>
	/// Resource Access
	/// </summary>
	public class Resources {
		static ResourceManager ResourceManager = new ResourceManager("ObvaDex.ObvaDex", typeof(Resources).Assembly);
		
		public static string GetString(string name) {
			return ResourceManager.GetString(name);
		}
		/// <summary>
		/// The resource string serves as a composite format that args fill.
		/// </summary>
		public static string Format(string name, params object[] args) {
			return String.Format(ResourceManager.GetString(name), args);
		}
	}
}
