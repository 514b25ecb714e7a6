#pragma warning disable 1591

namespace iMobServiceEasy.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.1.111")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		public partial class Drawable {
			// aapt resource value: 0x7F020000
			public const int notification_icon_red = 2130837504;
			// aapt resource value: 0x7F020001
			public const int notification_icon_white = 2130837505;
			static Drawable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Drawable() {
			}
		}
		public partial class Id {
			// aapt resource value: 0x7F040000
			public const int body = 2130968576;
			// aapt resource value: 0x7F040001
			public const int title = 2130968577;
			static Id() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Id() {
			}
		}
		public partial class Layout {
			// aapt resource value: 0x7F030000
			public const int custom_toast = 2130903040;
			static Layout() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Layout() {
			}
		}
		public partial class Style {
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Style() {
			}
		}
	}
}
