/*
 * Builds each row of a patient list as a ViewCell whose grid holds a label bound to the item's
 * Name, plus a context action whose clicks go to the owning dashboard's MenuItem_Select handler.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ElnoLin
{
    public partial class PatientDashboard : ContentPage
    {
        private sealed partial class PatientItemTemplate
        {
            /// <summary>
            /// Owning page, kept so every built cell can wire its menu item to that page's handler.
            /// </summary>
            readonly PatientDashboard root;

            public PatientItemTemplate(PatientDashboard root)
            {
                this.root = root;
            }

            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();

                var menuItem = new MenuItem { Text = "Item" };
                menuItem.Clicked += root.MenuItem_Select;
                // Binding "." passes the row's whole bound item as the parameter, so the handler
                // knows which row was chosen.
                menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                viewCell.ContextActions.Add(menuItem);

                var label = new Label
                {
                    Padding = new Thickness(15, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Colors.Black
                };
                label.SetBinding(Label.TextProperty, new Binding("Name"));

                var grid = new Grid();
                grid.Children.Add(label);

                viewCell.View = grid;
                return viewCell;
            }
        }
    }
}
