#nullable disable
using Microsoft.Maui.Controls;

#if ANDROID
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
#endif

namespace ElnoLin;

public partial class DoseHistory : ContentPage {
    private sealed partial class dn
	{
		public dn()
		{
		}
	}
}
