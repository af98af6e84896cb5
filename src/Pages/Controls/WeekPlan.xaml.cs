/*
 * Edits one day's two work shifts, each a start and end time, held in a DailyTime taken from the
 * binding context. When the context is set, the four time pickers are seeded from the model.
 * Tapping a time opens its picker, and its OK handler checks the chosen time against the other
 * pickers before writing it to the model and to a label. A rejected time shows a localized alert
 * and leaves the model, the label and the open picker unchanged. The reset buttons clear one shift
 * from the labels, pickers and model together.
 */
using System;
using System.Text.Json;
using EvriRex.Models;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Syncfusion.Maui.Toolkit.Picker;

namespace EvriRex.Pages.Controls;

public partial class WeekPlan : Border
{
	public WeekPlan()
	{
		InitializeComponent();
		this.BindingContextChanged += OnBindingContextChanged;
    }

    private void OnBindingContextChanged(object sender, EventArgs e)
    {
        if (this.BindingContext is null)
            return;

        // The cast assumes the context is a DailyTime. The pickers are seeded so that later OK
        // checks compare against the stored times.
        ViewModel = (DailyTime)this.BindingContext;
        picker_ToWork.SelectedTime = ViewModel.OnWork;
        picker_ToWork2.SelectedTime = ViewModel.OnWork2;
        picker_LeavingWork.SelectedTime = ViewModel.OffWork;
        picker_LeavingWork2.SelectedTime = ViewModel.OffWork2;
	}

    public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
	    "ViewModel",
	    typeof(object),
	    typeof(WeekPlan),
	    default,
	    BindingMode.OneWay);

	public DailyTime ViewModel
	{
		get => (DailyTime)GetValue(ViewModelProperty);
		set => SetValue(ViewModelProperty, value);
	}

    private void ToWorkTapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        picker_ToWork.IsOpen = true;
    }

    private void LeavingWorkTapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        picker_LeavingWork.IsOpen = true;
    }

    private void ToWork2_TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        picker_ToWork2.IsOpen = true;
    }

    private void LeavingWork2_TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        picker_LeavingWork2.IsOpen = true;
    }

    private void ToWork_OkClicked(object sender, EventArgs e)
    {
        if (sender is SfTimePicker picker)
        {
            // The first start must be chosen and not later than the first end. Equal times pass,
            // so 08:00 against an end of 08:00 is accepted, while 09:00 against an end of 08:00 is
            // rejected.
            if (picker.SelectedTime is null
                || (picker_LeavingWork.SelectedTime is not null
                    && picker.SelectedTime > picker_LeavingWork.SelectedTime))
            {
                Shell.Current.CurrentPage.DisplayAlert(LocalizationResourceManager.Instance["Error"].ToString(), LocalizationResourceManager.Instance["CheckWorkingTime"].ToString(), LocalizationResourceManager.Instance["OK"].ToString());
                return;
            }

            ViewModel.OnWork = picker.SelectedTime;
            picker.IsOpen = false;
            // Only the first five characters of the time's text are shown, so 08:30:00 appears as
            // 08:30.
            lbl_ToWork1.Text = picker.SelectedTime.Value.ToString().Substring(0, 5);
        }
    }

    /// <summary>
    /// Cancel only closes the picker; the model and the label keep their previous values.
    /// </summary>
    private void picker_ToWork_CancelButtonClicked(object sender, EventArgs e)
    {
        picker_ToWork.IsOpen = false;
    }

    private void picker_LeavingWork_OkButtonClicked(object sender, EventArgs e)
    {
        // The first end must be chosen and not earlier than the first start.
        if (picker_LeavingWork.SelectedTime is null
              || (picker_ToWork.SelectedTime is not null
                && picker_ToWork.SelectedTime > picker_LeavingWork.SelectedTime))
        {
            Shell.Current.CurrentPage.DisplayAlert(LocalizationResourceManager.Instance["Error"].ToString(), LocalizationResourceManager.Instance["CheckWorkingTime"].ToString(), LocalizationResourceManager.Instance["OK"].ToString());
            return;
        }       

        ViewModel.OffWork = picker_LeavingWork.SelectedTime;
        lbl_OffWork.Text = picker_LeavingWork.SelectedTime.Value.ToString().Substring(0, 5);
        picker_LeavingWork.IsOpen = false;
    }

    private void picker_ToWork2_OkButtonClicked(object sender, EventArgs e)
    {
        // The second start must be chosen, must not be after the second end, and must not be
        // before the first end or the first start. With a first shift of 08:00 to 12:00, 11:00 is
        // rejected and 13:00 is accepted.
        if (picker_ToWork2.SelectedTime is null
            || (picker_LeavingWork2.SelectedTime is not null
                && picker_LeavingWork2.SelectedTime < picker_ToWork2.SelectedTime)
            || (picker_LeavingWork.SelectedTime is not null
                && picker_ToWork2.SelectedTime < picker_LeavingWork.SelectedTime)
            || (picker_ToWork.SelectedTime is not null
                && picker_ToWork.SelectedTime > picker_ToWork2.SelectedTime))
        {
            Shell.Current.CurrentPage.DisplayAlert(LocalizationResourceManager.Instance["Error"].ToString(), LocalizationResourceManager.Instance["CheckWorkingTime"].ToString(), LocalizationResourceManager.Instance["OK"].ToString());
            return;
        }

        ViewModel.OnWork2 = picker_ToWork2.SelectedTime;
        picker_ToWork2.IsOpen = false;
        lbl_Onwork2.Text = picker_ToWork2.SelectedTime.Value.ToString().Substring(0, 5);
    }

    private void picker_ToWork2_CancelButtonClicked(object sender, EventArgs e)
    {
        picker_ToWork2.IsOpen = false;
    }

    private void picker_LeavingWork2_OkButtonClicked(object sender, EventArgs e)
    {
        // The second end must be chosen, must not be before the second start, and must not be
        // before the first end.
        if (picker_LeavingWork2.SelectedTime is null
                ||
                (picker_ToWork2.SelectedTime is not null
                    && picker_ToWork2.SelectedTime > picker_LeavingWork2.SelectedTime)
                ||
                (picker_LeavingWork.SelectedTime is not null
                    && picker_LeavingWork.SelectedTime > picker_LeavingWork2.SelectedTime))
        {
            Shell.Current.CurrentPage.DisplayAlert(LocalizationResourceManager.Instance["Error"].ToString(), LocalizationResourceManager.Instance["CheckWorkingTime"].ToString(), LocalizationResourceManager.Instance["OK"].ToString());
            return;
        }

        ViewModel.OffWork2 = picker_LeavingWork2.SelectedTime;
        picker_LeavingWork2.IsOpen = false;
        lbl_OffWork2.Text = picker_LeavingWork2.SelectedTime.Value.ToString().Substring(0, 5);
    }

    private void picker_LeavingWork2_CancelButtonClicked(object sender, EventArgs e)
    {
        picker_LeavingWork2.IsOpen = false;
    }

    private void picker_LeavingWork_CancelButtonClicked(object sender, EventArgs e)
    {
        picker_LeavingWork.IsOpen = false;
    }

    private void btn_ResetFirstShift_Clicked(object sender, EventArgs e)
    {
        // Null pickers make the OK checks skip this shift, so after a first-shift reset the second
        // shift is checked only against itself.
        lbl_ToWork1.Text = string.Empty;
        lbl_OffWork.Text = string.Empty;
        picker_ToWork.SelectedTime = null;
        picker_LeavingWork.SelectedTime = null;
        ViewModel.OnWork = null;
        ViewModel.OffWork = null;
    }

    private void btn_ResetSecondShift_Clicked(object sender, EventArgs e)
    {
        // Clears the second shift the same way. The first shift's checks never read these pickers,
        // so they are unaffected.
        lbl_Onwork2.Text = string.Empty;
        lbl_OffWork2.Text = string.Empty;
        picker_ToWork2.SelectedTime = null;
        picker_LeavingWork2.SelectedTime = null;
        ViewModel.OnWork2 = null;
        ViewModel.OffWork2 = null;
    }
}
