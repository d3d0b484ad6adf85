/*
 * Lets the user pick a recording start and end (date, hour, minute, plus start and end checkboxes)
 * and reports the choice through two bubbling routed events. The constructor and SetNewSchedule
 * fill every input with the current date and time. The date pickers keep StartDate and EndDate in
 * step as the user edits them, while the OK handler copies all inputs into the public properties
 * before raising OkRecClick. The cancel handlers raise CancelRecClick without copying anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using libmpv.Extensions;
using belreren.Helpers;

namespace belreren.Controls.Schedule
{
	public partial class RecordingSchedule
	{
		/// <summary>
		/// Both events bubble, so a containing element can handle OkRecClick or CancelRecClick on
		/// any ancestor instead of on this control.
		/// </summary>
		public static readonly RoutedEvent CancelRecClickEvent =
			EventManager.RegisterRoutedEvent("CancelRecClick",
				RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));
		
		public static readonly RoutedEvent OkRecClickEvent =
			EventManager.RegisterRoutedEvent("OkRecClick",
				RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));
		
		/// <summary>
		/// Resets every input to the current moment for a fresh schedule. Unlike the constructor,
		/// it also unchecks BoxIsEnd.
		/// </summary>
		public void SetNewSchedule()
		{
			var nowDate = DateTime.Now;
			BoxIsStart.IsChecked = true;
			BoxIsEnd.IsChecked = false;
			StartDatePicker.SelectedDate = nowDate;
			EndDatePicker.SelectedDate = nowDate;
			StartDate = nowDate;
			EndDate = nowDate;
			NumUpDownStartHour.Value = nowDate.Hour;
			NumUpDownStartMin.Value = nowDate.Minute;
			NumUpDownEndHour.Value = nowDate.Hour;
			NumUpDownEndMin.Value = nowDate.Minute;
		}
		public RecordingSchedule()
		{
			InitializeComponent();

			var nowDate = DateTime.Now;
			BoxIsStart.IsChecked = true;
			StartDatePicker.SelectedDate = nowDate;
			EndDatePicker.SelectedDate = nowDate;
			StartDate = nowDate;
			EndDate = nowDate;
			NumUpDownStartHour.Value = nowDate.Hour;
			NumUpDownStartMin.Value = nowDate.Minute;
			NumUpDownEndHour.Value = nowDate.Hour;
			NumUpDownEndMin.Value = nowDate.Minute;
		}

		/// <summary>
		/// StartHour through IsStart keep their defaults (0 and false) until the OK handler copies
		/// them from the inputs. StartDate and EndDate also follow the date pickers live.
		/// </summary>
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public int StartHour { get; set; }
		public int StartMinute { get; set; }
		public int EndHour { get; set; }
		public int EndMinute { get; set; }
		public bool IsEnd { get; set; }
		public bool IsStart { get; set; }

		public event RoutedEventHandler CancelRecClick
		{
			add => AddHandler(CancelRecClickEvent, value);
			remove => RemoveHandler(CancelRecClickEvent, value);
		}

		public event RoutedEventHandler OkRecClick
		{
			add => AddHandler(OkRecClickEvent, value);
			remove => RemoveHandler(OkRecClickEvent, value);
		}

		private void RecOkButtonOnClick(object sender, RoutedEventArgs e)
		{
			// Each input is copied only when it holds a value. An empty up-down, an indeterminate
			// checkbox or a cleared date keeps the property's previous value.
			if (NumUpDownStartHour.Value != null)
			{
				StartHour = (int)NumUpDownStartHour.Value;
			}

			if (NumUpDownStartMin.Value != null)
			{
				StartMinute = (int)NumUpDownStartMin.Value;
			}

			if (NumUpDownEndHour.Value != null)
			{
				 EndHour = (int)NumUpDownEndHour.Value;
			}

			if (NumUpDownEndMin.Value != null)
			{
				EndMinute = (int)NumUpDownEndMin.Value;
			}

			if (BoxIsStart.IsChecked != null)
			{
				IsStart = (bool) BoxIsStart.IsChecked;
			}

			if (BoxIsEnd.IsChecked != null)
			{
				IsEnd = (bool) BoxIsEnd.IsChecked;
			}

			if (StartDatePicker.SelectedDate != null)
			{
				StartDate = (DateTime) StartDatePicker.SelectedDate;
			}

			if (EndDatePicker.SelectedDate != null)
			{
				EndDate = (DateTime) EndDatePicker.SelectedDate;
			}

			// Raised last, so OkRecClick handlers see every property already updated.
			RaiseEvent(new RoutedEventArgs(OkRecClickEvent, this));
		}

		private void RecCancelButtonOnClick(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(CancelRecClickEvent, this));
		}

		private void StartDatePicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			if (StartDatePicker.SelectedDate != null)
			{
				StartDate = (DateTime) StartDatePicker.SelectedDate;
			}
		}

		private void EndDatePicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			if (EndDatePicker.SelectedDate != null)
			{
				EndDate = (DateTime) EndDatePicker.SelectedDate;
			}
		}

		/// <summary>
		/// Mouse-button counterpart of RecCancelButtonOnClick, raising the same CancelRecClick
		/// event.
		/// </summary>
		private void RecordingCancelButtonOnClick(object sender, MouseButtonEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(CancelRecClickEvent, this));
		}
	}
}
