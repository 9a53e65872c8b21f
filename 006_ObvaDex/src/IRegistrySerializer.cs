/*
 * Lets a field value do its own registry load or save.
 */
namespace ObvaDex {
	using Microsoft.Win32;

	public interface IRegistrySerializer {
		bool Load(RegistryKey key, RegistryAttribute attr);
		bool Save(RegistryKey key, RegistryAttribute attr);
	}
}
