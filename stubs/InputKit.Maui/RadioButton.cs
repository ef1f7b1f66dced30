// Stands in for InputKit.Maui's RadioButton and RadioButtonGroupView (namespace InputKit.Shared.Controls).
namespace InputKit.Shared.Controls
{
    public class RadioButton : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RadioButton));
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadioButton)b).Checked?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(RadioButton));
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(RadioButton));
        public static readonly BindableProperty CircleColorProperty = BindableProperty.Create(nameof(CircleColor), typeof(Color), typeof(RadioButton));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RadioButton));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public Color CircleColor { get => (Color)GetValue(CircleColorProperty); set => SetValue(CircleColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public event EventHandler Clicked;
        public event EventHandler Checked;

        public RadioButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Tap();
            GestureRecognizers.Add(tap);
        }

        // A finger on the radio: checks it (a checked radio stays checked), then raises Clicked.
        public void Tap()
        {
            if (!IsEnabled)
                return;
            IsChecked = true;
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// InputKit's RadioButtonGroupView also offers SelectedIndex and SelectedItem. This stub has
    /// neither, so the chosen radio shows only through each radio's IsChecked.
    /// </summary>
    public class RadioButtonGroupView : StackLayout
    {
        public RadioButtonGroupView()
        {
            DescendantAdded += (s, e) =>
            {
                if (e.Element is RadioButton radio)
                    radio.Checked += OnRadioChecked;
            };
        }

        void OnRadioChecked(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).IsChecked)
                return;
            foreach (var other in this.GetVisualTreeDescendants().OfType<RadioButton>())
                if (other != sender)
                    other.IsChecked = false;
        }
    }
}
