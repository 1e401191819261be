#pragma warning disable 1591

namespace callerio.biOnyx.Mobile.Droid {
	
	
	/// <summary>
	///  Wrapper class for the static fields created by the Android resource processing tools.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {

		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
