// Stands in for the CalendarView.MAUI package: a calendar that selects one day within an optional range.
namespace CalendarView.MAUI
{
    /// <summary>
    /// This stub sets no Content and draws nothing, so the month grid, header and arrows that the
    /// package's CalendarView shows never appear; its styling properties are only stored.
    /// </summary>
    public class CalendarView : ContentView
    {
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(CalendarView), null, BindingMode.TwoWay,
            coerceValue: (b, v) => ((CalendarView)b).InRange((DateTime?)v) ? ((DateTime?)v)?.Date : ((CalendarView)b).SelectedDate,
            propertyChanged: (b, o, n) => ((CalendarView)b).SelectionChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty MinSelectedDateProperty = Make<DateTime?>(nameof(MinSelectedDate));
        public static readonly BindableProperty MaxSelectedDateProperty = Make<DateTime?>(nameof(MaxSelectedDate));
        public static readonly BindableProperty MonthStyleProperty = Make<Style>(nameof(MonthStyle));
        public static readonly BindableProperty ShowChangeMonthArrowsProperty = Make<bool>(nameof(ShowChangeMonthArrows));
        public static readonly BindableProperty ButtonsScaleProperty = Make<double>(nameof(ButtonsScale));
        public static readonly BindableProperty ButtonsColorProperty = Make<Color>(nameof(ButtonsColor));
        public static readonly BindableProperty MonthFormatProperty = Make<string>(nameof(MonthFormat));
        public static readonly BindableProperty HeaderBackgroundProperty = Make<Color>(nameof(HeaderBackground));

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public DateTime? MinSelectedDate { get => (DateTime?)GetValue(MinSelectedDateProperty); set => SetValue(MinSelectedDateProperty, value); }
        public DateTime? MaxSelectedDate { get => (DateTime?)GetValue(MaxSelectedDateProperty); set => SetValue(MaxSelectedDateProperty, value); }
        public Style MonthStyle { get => (Style)GetValue(MonthStyleProperty); set => SetValue(MonthStyleProperty, value); }
        public bool ShowChangeMonthArrows { get => (bool)GetValue(ShowChangeMonthArrowsProperty); set => SetValue(ShowChangeMonthArrowsProperty, value); }
        public double ButtonsScale { get => (double)GetValue(ButtonsScaleProperty); set => SetValue(ButtonsScaleProperty, value); }
        public Color ButtonsColor { get => (Color)GetValue(ButtonsColorProperty); set => SetValue(ButtonsColorProperty, value); }
        public string MonthFormat { get => (string)GetValue(MonthFormatProperty); set => SetValue(MonthFormatProperty, value); }
        public Color HeaderBackground { get => (Color)GetValue(HeaderBackgroundProperty); set => SetValue(HeaderBackgroundProperty, value); }

        public event EventHandler SelectionChanged;

        // A day before MinSelectedDate or after MaxSelectedDate cannot be selected.
        bool InRange(DateTime? day) =>
            day == null || ((MinSelectedDate == null || day.Value.Date >= MinSelectedDate.Value.Date)
                         && (MaxSelectedDate == null || day.Value.Date <= MaxSelectedDate.Value.Date));

        internal static BindableProperty Make<T>(string name, Type owner = null) =>
            BindableProperty.Create(name, typeof(T), owner ?? typeof(CalendarView), default(T));
    }

    /// <summary>
    /// The day-tag and colour values are only stored here, since no day cell is drawn, whereas in
    /// the package they style each day shown in the calendar.
    /// </summary>
    public class CalendarDayView : ContentView
    {
        public static readonly BindableProperty DayTagStrokeThicknessProperty = Day<double>(nameof(DayTagStrokeThickness));
        public static readonly BindableProperty DayTagFillColorProperty = Day<Color>(nameof(DayTagFillColor));
        public static readonly BindableProperty DayTagWidthRequestProperty = Day<double>(nameof(DayTagWidthRequest));
        public static readonly BindableProperty DayTagHeightRequestProperty = Day<double>(nameof(DayTagHeightRequest));
        public static readonly BindableProperty DayTagHorizontalOptionsProperty = Day<LayoutOptions>(nameof(DayTagHorizontalOptions));
        public static readonly BindableProperty DayTagVerticalOptionsProperty = Day<LayoutOptions>(nameof(DayTagVerticalOptions));
        public static readonly BindableProperty DayTagMarginProperty = Day<Thickness>(nameof(DayTagMargin));
        public static readonly BindableProperty DayTagIsVisibleProperty = Day<bool>(nameof(DayTagIsVisible));
        public static readonly BindableProperty DayColorProperty = Day<Color>(nameof(DayColor));

        public double DayTagStrokeThickness { get => (double)GetValue(DayTagStrokeThicknessProperty); set => SetValue(DayTagStrokeThicknessProperty, value); }
        public Color DayTagFillColor { get => (Color)GetValue(DayTagFillColorProperty); set => SetValue(DayTagFillColorProperty, value); }
        public double DayTagWidthRequest { get => (double)GetValue(DayTagWidthRequestProperty); set => SetValue(DayTagWidthRequestProperty, value); }
        public double DayTagHeightRequest { get => (double)GetValue(DayTagHeightRequestProperty); set => SetValue(DayTagHeightRequestProperty, value); }
        public LayoutOptions DayTagHorizontalOptions { get => (LayoutOptions)GetValue(DayTagHorizontalOptionsProperty); set => SetValue(DayTagHorizontalOptionsProperty, value); }
        public LayoutOptions DayTagVerticalOptions { get => (LayoutOptions)GetValue(DayTagVerticalOptionsProperty); set => SetValue(DayTagVerticalOptionsProperty, value); }
        public Thickness DayTagMargin { get => (Thickness)GetValue(DayTagMarginProperty); set => SetValue(DayTagMarginProperty, value); }
        public bool DayTagIsVisible { get => (bool)GetValue(DayTagIsVisibleProperty); set => SetValue(DayTagIsVisibleProperty, value); }
        public Color DayColor { get => (Color)GetValue(DayColorProperty); set => SetValue(DayColorProperty, value); }

        static BindableProperty Day<T>(string name) => CalendarView.Make<T>(name, typeof(CalendarDayView));
    }

    public class CalendarDayNameView : ContentView
    {
        public static readonly BindableProperty DayNameColorProperty = CalendarView.Make<Color>(nameof(DayNameColor), typeof(CalendarDayNameView));

        public Color DayNameColor { get => (Color)GetValue(DayNameColorProperty); set => SetValue(DayNameColorProperty, value); }
    }
}
