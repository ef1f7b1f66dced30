using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Sentry;

namespace ElnoLin
{
	public partial class DoseLog : ContentPage
	{
	}
}
