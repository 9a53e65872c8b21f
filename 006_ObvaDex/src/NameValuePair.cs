/*
 * Turns list, combo box and radio button entries into name/value pairs and selects the one
 * matching a given value. Each entry's text is split at the first tab into a display name and a
 * value, and text without a tab serves as both. ToString returns the name, so the control shows
 * only that part. The Create methods replace plain items with pairs in place; when nothing
 * matches, they append the wanted value as a new item and select it. The enum overloads compare by
 * integer value.
 */
using System.Windows.Forms;

namespace ObvaDex {
	public class NameValuePair {
		public string Name;
		public object Value;
		// Set on the entry that Create(ComboBox, string) appends for an unmatched value.
		bool Phantom;

		/// <summary>
		/// Split with a count of 2, so only the first tab divides: "Large\t3\tx" gives name "Large"
		/// and value "3\tx".
		/// </summary>
		static char[] Separators = new char[]{'\t'};
		public NameValuePair(string text) {
			string[] split = text.Split(Separators, 2);
			Name = split[0];

			if (2 == split.Length) {
				Value = split[1];
			} else {
				Value = Name;
			}
		}

		public NameValuePair(string text, System.Type enumType) {
			string[] split = text.Split(Separators, 2);
			Name = split[0];

			string value;
			if (2 == split.Length) {
				value = split[1];
			} else {
				value = Name;
			}
			// Enum.Parse accepts a member name or a number in the text; an unknown name throws.
			Value = System.Enum.Parse(enumType, value);
		}

		public override string ToString() {
			return Name;
		}

		public static void Create(ListBox list, string selectedValue) {
			ListBox.ObjectCollection items = list.Items;
			int count = items.Count;
			for (int i = 0; i < count; i++) {
				// Items made by an earlier call are kept, so their values stay.
				NameValuePair nvp = items[i] as NameValuePair ?? new NameValuePair(items[i].ToString());
				items[i] = nvp;

				// String == compares content and is case-sensitive; if several items match, the
				// last one stays selected.
				if (selectedValue == (string)nvp.Value) {
					list.SelectedIndex = i;
				}
			}

			// The appended item lands at index count, the old item count, which is why that index
			// is selected.
			if ((selectedValue != null) && (list.SelectedIndex < 0)) {
				items.Add(new NameValuePair(selectedValue));
				list.SelectedIndex = count;
			}
		}

		public static void Create(ComboBox list, string selectedValue) {
			ComboBox.ObjectCollection items = list.Items;
			int count = items.Count;
			bool foundChoice = false;

			for (int i = 0; i < count; i++) {
				object item = items[i];
				NameValuePair nvp = item as NameValuePair;
				if (null == nvp) {
					nvp = new NameValuePair(items[i].ToString());
					items[i] = nvp;
				}

				// Example: items "A", "B" and a phantom "X" with selectedValue "B": B is selected,
				// X is last, unmatched and phantom, so it is removed, and nothing is appended. If
				// selectedValue were "X", the phantom would match and stay.
				if (selectedValue == (string)nvp.Value) {
					foundChoice = true;
					list.SelectedIndex = i;
				} else if (i == (count - 1)) { // last
					// A last item appended by an earlier call for an unmatched value is removed, so
					// repeated calls do not pile up unmatched values.
					if (nvp.Phantom) { // phantom
						items.Remove(item);
						count--;
					}
				}
			}

			if (!foundChoice && (selectedValue != null)) {
				items.Add(new NameValuePair(selectedValue) { Phantom = true });
				list.SelectedIndex = count;
			}
		}

		public static void Create(ComboBox list, object selectedValue) {
			System.Type type = selectedValue.GetType();

			ComboBox.ObjectCollection items = list.Items;
			int count = items.Count;
			for (int i = 0; i < count; i++) {
				NameValuePair nvp = items[i] as NameValuePair ?? new NameValuePair(items[i].ToString(), type);
				items[i] = nvp;

				// Both sides are unboxed as int, so this overload expects enum values whose
				// underlying type is int.
				if ((int)selectedValue == (int)nvp.Value) {
					list.SelectedIndex = i;
				}
			}

			if ((selectedValue != null) && (list.SelectedIndex < 0)) {
				items.Add(new NameValuePair(selectedValue.ToString(), type));
				list.SelectedIndex = count;
			}
		}

		public static object GetSelectedValue(ComboBox list) {
			NameValuePair nvp = (NameValuePair)list.SelectedItem;
			return nvp.Value;
		}

		public static void SelectRadioButton(Control parent, object selectedValue) {
			System.Type type = selectedValue.GetType();

			foreach (Control child in parent.Controls) {
				RadioButton x = child as RadioButton;
				if (null == x) continue;

				object value = x.Tag;
				// A string tag is parsed once and replaced by the enum value, so later calls
				// compare the stored value directly.
				if (value is string) { // convert tag to enum
					value = System.Enum.Parse(type, (string)value);
					x.Tag = value;
				}

				if ((int)value == (int)selectedValue) {
					x.Checked = true;
				}
			}
		}

		/// <summary>
		/// Returns the Tag of the first checked radio button among the direct children: the enum
		/// value if SelectRadioButton converted it, otherwise the original tag. Throws when no
		/// button is checked.
		/// </summary>
		public static object GetSelectedRadioButton(Control parent) {
			foreach (Control child in parent.Controls) {
				RadioButton x = child as RadioButton;
				if ((null != x) && x.Checked) {
					return x.Tag;
				}
			}
			throw (new System.Exception("No radio buttons are selected"));
		}
	} // NameValuePair
}
