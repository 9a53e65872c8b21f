/*
 * Reads EXIF metadata from GDI+ image property items and turns the camera orientation tag into the
 * RotateFlipType that shows the image upright. Values are decoded only for byte, 16-bit and ASCII
 * items, and other types throw. GetValue throws ArgumentException for a missing tag, while
 * GetPropertyItemOrNull returns null and GetRotateFlipType(Image) returns no rotation instead.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Solveto.Drawing.Imaging
{
	#region class Exif
	public class Exif
	{
		#region enums
		public enum ExifType
		{
			Byte = 1,
			Ascii = 2,
			UInt16 = 3,
			UInt32 = 4,
			URational = 5,
			Undefined = 7,
			SInt32 = 9,
			SRational = 10
		}

		public enum Tag
		{
			EquipMake = 0x10F,
			EquipModel = 0x110,
			Orientation = 0x112,
			ExifDTOrig = 0x9003,
			Flash = 0x9209
		}
		#endregion
		
		#region Methods

		public static int GetIntValue(Image img, Tag tag)
		{
			// Byte and UInt16 values come back boxed in their own types, so Convert widens them to
			// int.
			return Convert.ToInt32(GetValue(img, tag));
		}

		public static DateTime GetDateTimeValue(Image img, Tag tag)
		{
			string dts = (string)GetValue(img, tag);
			return GetDateTimeValue(dts);
		}

		public static DateTime GetDateTimeValue(string value)
		{
			// EXIF stores the date and time with colons between year, month and day, and they are
			// parsed independently of the current culture.
			return DateTime.ParseExact(value, "yyyy:MM:dd HH:mm:ss",
				System.Globalization.CultureInfo.InvariantCulture);
		}

		public static object GetValue(Image img, Tag tag)
		{
			// libgdiplus (Mono) reports a missing tag with a plain Exception, GDI+ with ArgumentException.
			if (Array.IndexOf(img.PropertyIdList, (int)tag) < 0)
				throw new ArgumentException(tag.ToString());
			PropertyItem item = img.GetPropertyItem((int)tag);
			return GetValue(item);
		}

		public static object GetValue(PropertyItem item)
		{
			if (item == null)
				throw new NullReferenceException("PropertyItem");
		
			switch ((ExifType)item.Type)
			{
				case ExifType.Byte:
					return item.Value[0];

				case ExifType.UInt16:
					// BitConverter reads the two bytes in the machine's byte order.
					return BitConverter.ToUInt16(item.Value, 0);
				
				case ExifType.Ascii:
					// Len counts the trailing NUL of the ASCII value, which is dropped here.
					return System.Text.Encoding.ASCII.GetString(item.Value, 0, item.Len - 1);

				default:
					throw new ArgumentException(((ExifType)item.Type).ToString() + " not supported");
			}
		}
		
		public static PropertyItem GetPropertyItemOrNull(Image img, Tag tag)
		{
			try	
			{
				if (Array.IndexOf(img.PropertyIdList, (int)tag) < 0)
					return null;
				return img.GetPropertyItem((int)tag);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
				
		public static RotateFlipType GetRotateFlipType(Image img)
		{
			try
			{
				int orientation = GetIntValue(img, Exif.Tag.Orientation);
				return GetRotateFlipType(orientation);
			}
			catch (Exception)
			{
				// A missing, non-numeric or out-of-range orientation falls back to no rotation.
				return RotateFlipType.RotateNoneFlipNone;
			}
		}

		public static RotateFlipType GetRotateFlipType(int orientation)
		{
			// Values 1 to 8 are the EXIF orientation codes; codes 5 to 8 include a quarter turn,
			// so width and height swap after RotateFlip.
			switch (orientation)
			{
				case 1: return RotateFlipType.RotateNoneFlipNone; // Horizontal (normal)
				case 2: return RotateFlipType.RotateNoneFlipX;  // Mirror horizontal
				case 3: return RotateFlipType.Rotate180FlipNone; // Rotate 180
				case 4: return RotateFlipType.Rotate180FlipX;  // Mirror vertical
				
				case 5: return RotateFlipType.Rotate90FlipX; // Mirror horizontal and rotate 270 CW
				case 6: return RotateFlipType.Rotate90FlipNone; // Rotate 90 CW

				case 7: return RotateFlipType.Rotate270FlipX; // Mirror horizontal and rotate 90 CW
				case 8: return RotateFlipType.Rotate270FlipNone; // Rotate 270 CW

				default:
					throw new ArgumentException("orientation");
			}
		}
		#endregion
	}
	#endregion
}
