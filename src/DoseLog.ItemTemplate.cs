#pragma warning disable CS8618, CS0169, CS0414, CS8625, CS8602, CS8600
using System.Runtime.InteropServices.JavaScript;
using System.Runtime.Serialization.Json;
using System.Timers;

#if MALL_STORE
using Google.Android.Vending.Licensing;
using Org.Json;
#else
#endif
namespace ElnoLin;
public partial class DoseLog : ContentPage
{
	public DoseLog()
	{
		InitializeComponent();
		BindingContext = new DoseToBuyOrder();
    }

    private DataTemplate CreateNameItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var selectItem = new MenuItem { Text = "Item" };
            selectItem.Clicked += MenuItem_Select;
            selectItem.SetBinding(MenuItem.CommandParameterProperty, ".");

            var nameLabel = new Label
            {
                Padding = new Thickness(0),
                TextTransform = TextTransform.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Colors.Black,
                FontSize = 13
            };
            nameLabel.SetBinding(Label.TextProperty, "name");

            var grid = new Grid();
            grid.Children.Add(nameLabel);

            var cell = new ViewCell();
            cell.ContextActions.Add(selectItem);
            cell.View = grid;
            return cell;
        });
    }
}
