#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("App.Droid.Resource", IsApplication=true)]

namespace App.Droid
{
	
	
	public partial class Resource
	{
		
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0c0080
			public const int Tabbar = 2131427456;
			
			// aapt resource value: 0x7f0c0081
			public const int Toolbar = 2131427457;
			
			/// <summary>
			/// Refreshes the resource ids before any member of this class is used.
			/// </summary>
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// The private constructor keeps this holder of constants from being instantiated.
			/// </summary>
			private Layout()
			{
			}
		}
		
		public partial class Xml
		{
			
			// aapt resource value: 0x7f140000
			public const int file_paths = 2132017152;
			
			// aapt resource value: 0x7f140001
			public const int image_share_filepaths = 2132017153;
			
			// aapt resource value: 0x7f140002
			public const int optimove_backup_rules = 2132017154;
			
			// aapt resource value: 0x7f140003
			public const int optimove_backup_rules_api31 = 2132017155;
			
			// aapt resource value: 0x7f140004
			public const int xamarin_essentials_fileprovider_file_paths = 2132017156;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
