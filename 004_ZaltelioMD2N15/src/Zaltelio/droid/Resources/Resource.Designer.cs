#pragma warning disable 1591

namespace Zaltelio.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public static void UpdateIdValues()
		{
		}

		public partial class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int zalteliologo = 2130837504;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f030000
			public const int Main = 2130903040;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Raw
		{
			
			// aapt resource value: 0x7f040000
			public const int Beep_MP3 = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int Beep_OGG = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int BidBeep_MP3 = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int BidBeep_OGG = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int ButtonClick_MP3 = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int ButtonClick_OGG = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int JobReceived_MP3 = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int JobReceived_OGG = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int MessageAlert_MP3 = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int MessageAlert_OGG = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int UrgentMessage_MP3 = 2130968586;
			
			// aapt resource value: 0x7f04000b
			public const int UrgentMessage_OGG = 2130968587;
			
			static Raw()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw()
			{
			}
		}
		
		public partial class String
		{
			
			// aapt resource value: 0x7f050001
			public const int ApplicationName = 2131034113;
			
			// aapt resource value: 0x7f050000
			public const int Hello = 2131034112;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
	}
}

#pragma warning restore 1591
