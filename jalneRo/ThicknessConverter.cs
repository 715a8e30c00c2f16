/*
 * Parses comma-separated text into a Thickness. One value sets all sides, two set left/right then
 * top/bottom, and four set left, top, right and bottom. Parts that are not integers, "1.5" among
 * them, become 0.
 */
using System;
using Xamarin.Forms;

namespace jalneRo
{
	/// <summary>
	/// auto convert string to thickness
	/// </summary>
	public class ThicknessConverter : TypeConverter
	{
		public override bool CanConvertFrom(Type sourceType) => sourceType == typeof(Thickness) || sourceType == typeof(string);
		public override object ConvertFromInvariantString(string value)
		{
			
			if (value.IsEmpty())
				throw new NullReferenceException(nameof(value));
			
			string[] values = value.Split(',');
			var index = 0;
			foreach (var val in values)
			{
				values[index] = values[index].Trim();
				++index;
				// Counting stops at five parts, so five or more parts reach the default branch and
				// throw, as three parts do.
				if (index > 4)
					break;
			}
			switch (index)
			{
				case 1:
					var left = int.TryParse(values[0], out int i0) ? i0 : 0;
					return new Thickness(left);
				case 2:
					left = int.TryParse(values[0], out int i1) ? i1 : 0;
					var ver = int.TryParse(values[1], out int i2) ? i2 : 0;
					// "10,20" gives left and right 10, and top and bottom 20.
					return new Thickness(left, ver, left, ver);
				case 4:
					left = int.TryParse(values[0], out int i3) ? i3 : 0;
					ver = int.TryParse(values[1], out int i4) ? i4 : 0;
					var right = int.TryParse(values[2], out int i5) ? i5 : 0;
					var bottom = int.TryParse(values[3], out int i6) ? i6 : 0;
					return new Thickness(left, ver, right, bottom);
				default:
					throw new InvalidOperationException("Thikness Convertion");
			}
		}
	}
}
