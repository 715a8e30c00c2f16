// Resource ids of the head's resources (Resources/**), as the Android build would generate them.
namespace WorkOrder.Droid
{
	public partial class Resource
	{
		public partial class Color
		{
			public const int colorAccent = 0x7f050000;
			public const int colorPrimary = 0x7f050001;
			public const int colorPrimaryDark = 0x7f050002;
			public const int colorRwoDarkBlue = 0x7f050003;
			public const int colorRwoGreen = 0x7f050004;
		}

		public partial class Drawable
		{
			public const int letter_r_24 = 0x7f070000;
		}

		public partial class Id
		{
			public const int sliding_tabs = 0x7f080000;
			public const int toolbar = 0x7f080001;
		}

		public partial class Layout
		{
			public const int Tabbar = 0x7f0b0000;
			public const int Toolbar = 0x7f0b0001;
		}

		public partial class Mipmap
		{
			public const int icon = 0x7f0d0000;
		}

		public partial class Style
		{
			public const int MainTheme = 0x7f100000;
			public const int SplashTheme = 0x7f100001;
		}

		public partial class Xml
		{
			public const int file_paths = 0x7f130000;
		}
	}
}
