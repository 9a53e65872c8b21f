/*
 * Marks fields to be stored in the registry, one value per field under its Name or else the field
 * name. The static Load and Save walk the object's own declared fields by reflection. A field
 * value that implements IRegistrySerializer and returns true handles itself. Nested class-typed
 * fields recurse into the same key.
 */
namespace ObvaDex {
	using Microsoft.Win32;
	using System;
	using System.Collections;
	using System.Reflection;

	[AttributeUsage(AttributeTargets.Field)]
	public class RegistryAttribute : Attribute {
		public string		Name = null;
		public object		DefaultValue = null;
		/// <summary>
		/// When false the field is loaded but never written by Save.
		/// </summary>
		public bool			WriteBack = true;

		private void Load(object obj, RegistryKey key, FieldInfo fld) {
			object fieldValue = fld.GetValue(obj);
			IRegistrySerializer irs = fieldValue as IRegistrySerializer;
			if (irs != null && irs.Load(key, this)) {
				return;
			}
			Type t = fld.FieldType;
			// DefaultValue applies when the value is absent and must suit the conversion below,
			// e.g. a string array for an ArrayList field.
			object val = key.GetValue(Name, DefaultValue);
			if (t == typeof(ArrayList)) {
				fld.SetValue(obj, new ArrayList((string[])val));
			} else if (t == typeof(bool)) {
				// Booleans are stored as integers: 0 is false, anything else true.
				fld.SetValue(obj, Convert.ToInt32(val) != 0);
			} else if (t.IsEnum) {
				fld.SetValue(obj, Enum.Parse(t, val.ToString()));
			} else if (t.IsClass && t != typeof(string) && t != typeof(string[])) {
				// A nested object is filled in place, so its value names share this key with the
				// outer fields.
				Load(fieldValue, key);
			} else {
				fld.SetValue(obj, val);
			}
		}
		private void Save(RegistryKey key, object val, Type type) {
			IRegistrySerializer irs = val as IRegistrySerializer;
			if (irs != null && irs.Save(key, this)) {
				return;
			}
			if (val == null) {
				// A null field deletes the value, so the next Load sees DefaultValue.
				key.DeleteValue(Name, false);
			} else if (type == typeof(ArrayList)) {
				key.SetValue(Name, (string[])((ArrayList)val).ToArray(typeof(string)));
			} else if (type == typeof(bool)) {
				key.SetValue(Name, ((bool)val) ? 1 : 0);
			} else if (type.IsClass && type != typeof(string) && type != typeof(string[])) {
				Save(val, key);
			} else {
				key.SetValue(Name, val);
			}
		}
		private static RegistryAttribute GetAttribute(FieldInfo fld) {
			RegistryAttribute reg = (RegistryAttribute)Attribute.GetCustomAttribute(fld, typeof(RegistryAttribute));
			if (reg == null) {
				return null;
			}
			// An unnamed attribute uses the field's name as the value name.
			if (reg.Name == null) {
				reg.Name = fld.Name;
			}
			return reg;
		}
		public static void Load(object obj, RegistryKey key) {
			Type objType = obj.GetType();
			// Private and static fields count, but inherited ones are skipped.
			FieldInfo[] flds = objType.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			foreach (FieldInfo fld in flds) {
				RegistryAttribute attr = GetAttribute(fld);
				if (attr != null) {
					attr.Load(obj, key, fld);
				}
			}
		}
		public static void Save(object obj, RegistryKey key) {
			Type objType = obj.GetType();
			FieldInfo[] flds = objType.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			foreach (FieldInfo fld in flds) {
				RegistryAttribute attr = GetAttribute(fld);
				if (attr != null && attr.WriteBack) {
					attr.Save(key, fld.GetValue(obj), fld.FieldType);
				}
			}
		}
		/// <summary>
		/// Without a key, the application's per-user data key is used.
		/// </summary>
		public static void Load(object obj) {
			Load(obj, Application2.UserAppDataRegistry);
		}
		public static void Save(object obj) {
			Save(obj, Application2.UserAppDataRegistry);
		}
		public static void Exchange(object obj, RegistryKey key, bool fSave) {
			if (fSave) {
				Save(obj, key);
			} else {
				Load(obj, key);
			}
		}
		public static void Exchange(object obj, bool fSave) {
			if (fSave) {
				Save(obj);
			} else {
				Load(obj);
			}
		}
	}
}
