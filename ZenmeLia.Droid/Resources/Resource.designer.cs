// The ids that aapt gives the resources under Resources/, as Xamarin keeps them.

namespace ZenmeLia.Droid
{
	public partial class Resource
	{
		public partial class Layout
		{
			public const int Tabbar = 0x7f020000;
			public const int Toolbar = 0x7f020001;
		}

		public partial class String
		{
			public const int branch = 0x7f030000;
		}

		public partial class Style
		{
			public const int MainTheme = 0x7f040000;
		}
	}
}
