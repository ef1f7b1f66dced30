/*
 * Builds and handles the dose-selection part of the page. It covers the protocol's doses grouped
 * by dose number with one radio button per group, and the change, remove, cancel and confirm
 * actions that move from the recent dose to a newly chosen one. It also covers the protocol picker
 * list and a fading calendar with its date label. Page fields tie the steps together:
 * selectedRadioButton holds the dose number picked in the list, and RecentDoseNo marks the dose
 * that is drawn checked, locked and highlighted. Choosing a protocol calls ProtocolRecentDose, and
 * confirming a new dose calls ProtocolChangedDose.
 */
using CalendarView.MAUI;
using InputKit.Shared.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel.Communication;
using Newtonsoft.Json.Linq;
using Mopups.Services;
using Mopups.Pages;
using Microsoft.Maui.ApplicationModel;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Device = Microsoft.Maui.Controls.Device;
using RadioButton = InputKit.Shared.Controls.RadioButton;
using Newtonsoft.Json;
using System.Net.NetworkInformation;

namespace ElnoLin;
public partial class DoseLog : ContentPage
{
    //Recent Dose
    async void Protocol_AllDoseList()
    {
        // Rebuilds stk_DoseList from patientDosageList while the loader shows, then scrolls to the
        // checked radio button. Each dose number gets a bold "Dose N" label and a row holding a
        // radio button beside a white frame that lists that dose's drugs. Rows are separated by
        // 20-unit blank boxes.
        stk_Loader.IsVisible = true;
        stk_DoseList.Children.Clear();
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            stk_DoseList.HorizontalOptions = LayoutOptions.CenterAndExpand;
        }
        // Clears any earlier pick, so the confirm handler treats the list as having no selection
        // until a radio button is checked.
        selectedRadioButton = 0;
        int groupDoseNumber = 0;
        var footerblankbox = new BoxView();
        footerblankbox.HorizontalOptions = LayoutOptions.StartAndExpand;
        footerblankbox.VerticalOptions = LayoutOptions.StartAndExpand;
        footerblankbox.HeightRequest = 20;
        stk_DoseList.Children.Add(footerblankbox);
        var drugnamestackh = new HorizontalStackLayout();
        var drugnameframe = new CustomFrame();
        var drugnamestackv = new StackLayout();
        drugnamestackh.HorizontalOptions = LayoutOptions.StartAndExpand;
        drugnamestackh.VerticalOptions = LayoutOptions.StartAndExpand;
        drugnamestackh.Spacing = 0;
        drugnamestackh.Padding = new Thickness(0, 10, 0, 0);
        drugnameframe.HorizontalOptions = LayoutOptions.FillAndExpand;
        drugnameframe.Padding = new Thickness(0, 0, 10, 0);
        drugnameframe.WidthRequest = 270;
        drugnameframe.BackgroundColor = Colors.White;
        drugnameframe.VerticalOptions = LayoutOptions.StartAndExpand;
        drugnamestackv.HorizontalOptions = LayoutOptions.FillAndExpand;
        drugnamestackv.VerticalOptions = LayoutOptions.StartAndExpand;
        int itemNumber = 1;
        RadioButtonGroupView radioButtonGroup = new RadioButtonGroupView();
        radioButtonGroup.Orientation = StackOrientation.Vertical;
        radioButtonGroup.Padding = new Thickness(5);
        // Grouping relies on entries with the same dose number being next to each other. For dose
        // numbers 1, 1, 2, the first item opens group 1 and the second adds a drug label to it.
        // The third closes group 1 and opens group 2, and because it is the last item the
        // end-of-list block closes group 2. If a number turns up again later, it gets a second
        // group of its own.
        foreach (var item in patientDosageList)
        {
            string drugname = item.doseFormulation + " - " + item.quantity + " " + item.doseUnit;
            // Convert.ToInt16 throws if the value cannot be read as a 16-bit integer. That
            // exception is not caught here.
            int currentnumb = Convert.ToInt16(item.doseNumber);
            // A change of dose number closes the current group: the frame gets its labels, the row
            // goes into the list, and fresh containers are made for the next group. groupDoseNumber is
            // reset to 0 so the branch below opens the new group.
            if (groupDoseNumber != 0 && groupDoseNumber != currentnumb)
            {
                drugnameframe.Content = drugnamestackv;
                drugnamestackh.Children.Add(drugnameframe);
                stk_DoseList.Children.Add(drugnamestackh);
                var blankbox = new BoxView();
                blankbox.HorizontalOptions = LayoutOptions.StartAndExpand;
                blankbox.VerticalOptions = LayoutOptions.StartAndExpand;
                blankbox.HeightRequest = 20;
                stk_DoseList.Children.Add(blankbox);
                drugnamestackh = new HorizontalStackLayout();
                drugnameframe = new CustomFrame();
                drugnamestackv = new StackLayout();
                drugnamestackh.HorizontalOptions = LayoutOptions.StartAndExpand;
                drugnamestackh.VerticalOptions = LayoutOptions.StartAndExpand;
                drugnamestackh.Spacing = 0;
                drugnamestackh.Padding = 0;
                drugnameframe.HorizontalOptions = LayoutOptions.CenterAndExpand;
                drugnameframe.Padding = new Thickness(0, 0, 10, 0);
                drugnameframe.WidthRequest = 270;
                drugnameframe.BackgroundColor = Colors.White;
                drugnameframe.VerticalOptions = LayoutOptions.StartAndExpand;
                drugnamestackv.HorizontalOptions = LayoutOptions.FillAndExpand;
                drugnamestackv.VerticalOptions = LayoutOptions.StartAndExpand;
                groupDoseNumber = 0;
            }
            // Opening a group adds the "Dose N" label straight to stk_DoseList, so it sits above
            // the row that is only added when the group closes.
            if (groupDoseNumber == 0)
            {
                groupDoseNumber = currentnumb;
                var label1 = new Label();
                label1.Text = "Dose " + currentnumb.ToString();
                label1.FontAttributes = FontAttributes.Bold;
                label1.HeightRequest = 30;
                label1.FontSize = 15;
                label1.HorizontalOptions = LayoutOptions.StartAndExpand;
                label1.VerticalOptions = LayoutOptions.CenterAndExpand;
                stk_DoseList.Children.Add(label1);
                var doseRadioButton = new RadioButton();
                doseRadioButton.TextColor = Color.FromArgb("#358a9f");
                doseRadioButton.Color = Colors.Gray;
                doseRadioButton.CircleColor = Colors.Gray;
                doseRadioButton.HorizontalOptions = LayoutOptions.Start;
                // currentnumb is declared inside the loop, so each handler stores the dose number
                // of its own group when its button becomes checked.
                doseRadioButton.Checked += delegate (object s, EventArgs e)
                {
                    if ((s as RadioButton).IsChecked)
                    {
                        selectedRadioButton = currentnumb;
                    }
                };
                doseRadioButton.HeightRequest = 30;
                doseRadioButton.HorizontalOptions = LayoutOptions.StartAndExpand;
                doseRadioButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                // The recent dose's button starts checked and disabled, so it cannot be unchecked.
                // The confirm handler also rejects picking it as the new dose.
                if (RecentDoseNo == currentnumb)
                {
                    doseRadioButton.IsEnabled = false;
                    doseRadioButton.IsChecked = true;
                }
                drugnamestackh.Children.Add(doseRadioButton);
                radioButtonGroup.Children.Add(drugnamestackh);
                var label2 = new Label();
                label2.Text = drugname;
                label2.Padding = new Thickness(10, 10, 0, 10);
                label2.FontSize = 15;
                label2.LineBreakMode = LineBreakMode.WordWrap;
                if (RecentDoseNo == currentnumb)
                {
                    drugnamestackv.BackgroundColor = Colors.Wheat;
                    drugnameframe.BackgroundColor = Colors.Wheat;
                }
                drugnamestackv.Children.Add(label2);
            }
            else if (groupDoseNumber == currentnumb)
            {
                var label2 = new Label();
                label2.Text = drugname;
                label2.Padding = new Thickness(10, 10, 0, 10);
                label2.FontSize = 15;
                label2.LineBreakMode = LineBreakMode.WordWrap;
                label2.HorizontalOptions = LayoutOptions.StartAndExpand;
                label2.VerticalOptions = LayoutOptions.StartAndExpand;
                drugnamestackv.Children.Add(label2);
            }
            // The last item closes whatever group is open, since no later dose number will trigger
            // the close at the top of the loop. An empty list never enters the loop and leaves
            // only the leading blank box.
            if (itemNumber == patientDosageList.Count)
            {
                drugnameframe.Content = drugnamestackv;
                drugnamestackh.Children.Add(drugnameframe);
                stk_DoseList.Children.Add(drugnamestackh);
                var blankbox = new BoxView();
                blankbox.HorizontalOptions = LayoutOptions.StartAndExpand;
                blankbox.VerticalOptions = LayoutOptions.StartAndExpand;
                blankbox.HeightRequest = 20;
                stk_DoseList.Children.Add(blankbox);
                var lastblankbox = new BoxView();
                lastblankbox.HeightRequest = 10;
                stk_DoseList.Children.Add(lastblankbox);
                groupDoseNumber = 0;
            }
            itemNumber++;
        }
        stk_Loader.IsVisible = false;

        //Scroll to radiobutton
        try
        {

            // Searches every row in stk_DoseList for a checked radio button, which after the build
            // is the recent dose's button. If more than one were checked, the last row found would
            // be used. yVal stays -1 when none is found, and then no scroll happens.
            RadioButton selectedRadioBtn = null;
            double yVal = -1;
            foreach (var header in stk_DoseList.Children.OfType<HorizontalStackLayout>())
            {
                foreach (var childItem in header.Children)
                {
                    if (childItem.GetType() == typeof(RadioButton))
                    {
                        var radBtn = (RadioButton)childItem;
                        if (radBtn.IsChecked == true)
                        {
                            selectedRadioBtn = radBtn;
                            // Bounds.Y is read after a pause because the rows were only just
                            // added, and their bounds are set when layout runs.
                            await Task.Delay(350);
                            yVal = header.Bounds.Y;
                        }
                    }
                }
            }

            if (selectedRadioBtn != null && yVal > -1)
            {
                await RecentDoseScrollView.ScrollToAsync(0, yVal, true);
            }

        }
        catch (Exception ex)
        {
            // Any failure while searching or scrolling is only written to the console. The loader
            // has already been hidden above.
            System.Console.WriteLine(ex.Message);
        }
    }

    //Changed Dose
    private void btnChangeDose_Clicked(object sender, EventArgs e)
    {
        // Opens the protocol dose list with no pick made, then has GetProtocolDosageList fill it
        // in "ChangeDose" mode.
        selectedRadioButton = 0;
        stk_ProtocolDoseList.IsVisible = true;
        GetProtocolDosageList("ChangeDose");

    }

    /// <summary>
    /// Unlike cancel, removing also sets changedDoseNo back to 0, dropping the dose chosen earlier.
    /// The changed-dose panel is emptied and hidden in both cases.
    /// </summary>
    void btnRemoveDose_Clicked(object sender, EventArgs e)
    {
        stk_ProtocolDoseList.IsVisible = false;
        changedDoseNo = 0;
        selectedRadioButton = 0;
        stkChangedDose.Children.Clear();
        ChangedDoseStack.IsVisible = false;
    }
    void CancelDoseList_Clicked(object sender, EventArgs e)
    {
        stk_ProtocolDoseList.IsVisible = false;
        selectedRadioButton = 0;
        stkChangedDose.Children.Clear();
        ChangedDoseStack.IsVisible = false;
    }
    void btnSelectDoseConfirm_Clicked(object sender, EventArgs e)
    {
        // A value of 0 means no radio button has been checked since the list was last built or
        // reset.
        if (selectedRadioButton == 0)
        {
            DisplayAlert(GlobalVariables.ElnoLin, "Please select a dose.", "OK");
            return;
        }
        else if (selectedRadioButton == RecentDoseNo)
        {
            DisplayAlert(GlobalVariables.ElnoLin, "Please select a new dose other than the recent dose.", "OK");
            return;
        }
        // The list is hidden and cleared before ProtocolChangedDose runs, and the changed-dose
        // area is shown for it.
        stk_ProtocolDoseList.IsVisible = false;
        stk_DoseList.Children.Clear();
        ChangedDoseStack.IsVisible = true;
        ProtocolChangedDose();
    }

    //Protocol Name List
    private void ProtocolPickerClicker(object sender, EventArgs e)
    {
        // Acts as a toggle: a visible list is simply hidden. Opening the list instead clears every
        // dose and protocol selection and rebinds the page to protocolList.
        if (Scroll_lstView.IsVisible)
        {
            lstView.IsVisible = false;
            Scroll_lstView.IsVisible = false;
        }
        else
        {
            RecentDoseNo = 0;
            changedDoseNo = 0;
            selectedRadioButton = 0;
            selectedProtocolButton = 0;
            BindingContext = new ProtocolModel
            {
                AllProtocols = protocolList
            };
            lstView.IsVisible = true;
            Scroll_lstView.IsVisible = true;
            // Each protocol gets 50 units of height, up to four. For example, 3 protocols give 150
            // and anything over 4 is capped at 200, with the list scrolling. An empty list gets a
            // height of 0.
            if (protocolList.Count <= 4)
            {
                Scroll_lstView.HeightRequest = protocolList.Count * 50;
            }
            else
            {
                Scroll_lstView.HeightRequest = 200;
            }
        }
    }
    private void MenuItem_Select(object sender, EventArgs e)
    {

    }
    private void lstView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Only a PatientProtocol selection sets the protocol, its name label and
        // selectedProtocolButton. Any other item type resets them to an empty protocol and the
        // "Select Protocol" text.
        var item = (ListView)sender;
        if (item.SelectedItem is not null)
        {
            if (item.SelectedItem.GetType() == typeof(PatientProtocol))
            {
                PatientProtocol selectedProtocol = (PatientProtocol)item.SelectedItem;
                patientProtocol = selectedProtocol;
                lblProtocolName.Text = selectedProtocol.name.ToString();
                selectedProtocolButton = Convert.ToInt16(selectedProtocol.iCount);
            }
            else
            {
                patientProtocol = new();
                lblProtocolName.Text = "Select Protocol";
                selectedProtocolButton = 0;
            }
            lstView.IsVisible = false;
            Scroll_lstView.IsVisible = false;
            ChangedDoseStack.IsVisible = false;
            // Runs for either outcome, after the picker and the changed-dose area are hidden.
            ProtocolRecentDose();
        }
    }
    void CancelNameList_Clicked(object sender, EventArgs e)
    {
        // Cancelling and selecting do the same thing here: hide the name list, clear its entries
        // and show stkChangedDose again.
        stk_ProtocolNameList.IsVisible = false;
        stk_NameList.Children.Clear();
        stkChangedDose.IsVisible = true;
    }
    void btnProtocolSelect_Clicked(object sender, EventArgs e)
    {
        stk_ProtocolNameList.IsVisible = false;
        stk_NameList.Children.Clear();
        stkChangedDose.IsVisible = true;
    }

    //Calendar
    private void ToggleCalendar(object sender, EventArgs e)
    {
        // Hiding fades the calendar out over 400 ms. The timer sets IsVisible to false and shows
        // the date label only once the fade has had that time to finish.
        if (calendarContainer.IsVisible)
        {
            calendarContainer.FadeTo(0, 400);
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(400), () =>
            {
                calendarContainer.IsVisible = false;
                dateLabelfrm.IsVisible = true;
                return false; // Stop the timer after execution
            });
            (sender as ImageButton).Source = "drop_down.png";
            // The collapsed state lets the outer frame fill the width with no margin. The expanded
            // state below centres it with a 3-unit top and bottom margin.
            outfrm.HorizontalOptions = LayoutOptions.FillAndExpand;
            outfrm.HasShadow = true;
            outfrm.Margin = new Thickness(0);
        }
        else
        {
            // Showing makes the calendar visible before fading it in, since a fade on a hidden
            // view would not be seen.
            dateLabelfrm.IsVisible = false;
            calendarContainer.IsVisible = true;
            calendarContainer.FadeTo(1, 400);
            (sender as ImageButton).HorizontalOptions = LayoutOptions.CenterAndExpand;
            (sender as ImageButton).Source = "drop_down_up.png";
            outfrm.HorizontalOptions = LayoutOptions.Center;
            outfrm.HasShadow = true;
            outfrm.Margin = new Thickness(0, 3, 0, 3);
        }
    }
    private void calender_SelectionChanged(object sender, EventArgs e)
    {
        var calendarView = sender as CalendarView.MAUI.CalendarView;
        // A cleared selection (null) empties the label. The date is shown as e.g. "Mar 05, 2024".
        var choosendate = calendarView.SelectedDate;
        dateLabel.Text = choosendate?.ToString("MMM dd, yyyy");
    }
}
