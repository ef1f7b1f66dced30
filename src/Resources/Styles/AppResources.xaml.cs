/*
 * Builds this resource dictionary from its XAML markup by calling InitializeComponent.
 */
namespace ElnoLin.Resources.Styles;

public partial class AppResources : ResourceDictionary
{
	public AppResources()
	{
		InitializeComponent();
	}
}
