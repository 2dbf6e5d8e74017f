/*
 * Declares the managed view of a Java date picker controller interface, so C# code can read the
 * picker's range, selection, theme and highlighted or selectable days, and can pass year and day
 * choices back to it. Each member has a Register attribute that ties it to a Java method name and
 * JNI signature. The attribute also names the invoker type in the PersianDatePicker_BindingLibrary
 * assembly, which the runtime uses to route calls between Java and .NET. Listeners are added and
 * removed through paired register and unregister methods that take the same listener type.
 */
using System;
using Android.Runtime;

namespace Com.Evmedor.Persianmaterialdatetimepicker.Date
{
	/// <summary>
	/// The first argument is the Java interface name in slash form, and the third names the invoker
	/// type used when a Java object implementing this interface must be wrapped as a managed one.
	/// </summary>
	[global::Android.Runtime.Register("com/evmedor/persianmaterialdatetimepicker/date/DatePickerController", "", "Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker")]
	public interface IDatePickerController : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{

		int FirstDayOfWeek {
			[global::Android.Runtime.Register ("getFirstDayOfWeek", "()I", "GetGetFirstDayOfWeekHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")] get;
		}

		/// <summary>
		/// ()Z is the JNI code for a method with no arguments that returns a Java boolean.
		/// </summary>
		bool IsThemeDark {
			[global::Android.Runtime.Register ("isThemeDark", "()Z", "GetIsThemeDarkHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")] get;
		}

		/// <summary>
		/// The L...; form in the signature names a Java class, so the result comes back as a
		/// managed PersianCalendar wrapper.
		/// </summary>
		global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar MaxDate {
			[global::Android.Runtime.Register ("getMaxDate", "()Lcom/evmedor/persianmaterialdatetimepicker/utils/PersianCalendar;", "GetGetMaxDateHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")] get;
		}

		int MaxYear {
			[global::Android.Runtime.Register ("getMaxYear", "()I", "GetGetMaxYearHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")] get;
		}

		global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar MinDate {
			[global::Android.Runtime.Register ("getMinDate", "()Lcom/evmedor/persianmaterialdatetimepicker/utils/PersianCalendar;", "GetGetMinDateHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")] get;
		}

		int MinYear {
			[global::Android.Runtime.Register ("getMinYear", "()I", "GetGetMinYearHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")] get;
		}

		/// <summary>
		/// The $ in the signature marks CalendarDay as a class nested in MonthAdapter, matching the
		/// nested C# type.
		/// </summary>
		global::Com.Evmedor.Persianmaterialdatetimepicker.Date.MonthAdapter.CalendarDay SelectedDay {
			[global::Android.Runtime.Register ("getSelectedDay", "()Lcom/evmedor/persianmaterialdatetimepicker/date/MonthAdapter$CalendarDay;", "GetGetSelectedDayHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")] get;
		}

		/// <summary>
		/// The leading [ in the signature marks an array, so the Java PersianCalendar array is
		/// returned as a C# array.
		/// </summary>
		[global::Android.Runtime.Register ("getHighlightedDays", "()[Lcom/evmedor/persianmaterialdatetimepicker/utils/PersianCalendar;", "GetGetHighlightedDaysHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")]
		global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar[] GetHighlightedDays ();

		[global::Android.Runtime.Register ("getSelectableDays", "()[Lcom/evmedor/persianmaterialdatetimepicker/utils/PersianCalendar;", "GetGetSelectableDaysHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")]
		global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar[] GetSelectableDays ();

		/// <summary>
		/// (III)V means three Java int arguments and no return value; p0 to p2 carry no names
		/// beyond their position.
		/// </summary>
		[global::Android.Runtime.Register ("onDayOfMonthSelected", "(III)V", "GetOnDayOfMonthSelected_IIIHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")]
		void OnDayOfMonthSelected (int p0, int p1, int p2);

		[global::Android.Runtime.Register ("onYearSelected", "(I)V", "GetOnYearSelected_IHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")]
		void OnYearSelected (int p0);

		[global::Android.Runtime.Register ("registerOnDateChangedListener", "(Lcom/evmedor/persianmaterialdatetimepicker/date/DatePickerDialog$OnDateChangedListener;)V", "GetRegisterOnDateChangedListener_Lcom_evmedor_persianmaterialdatetimepicker_date_DatePickerDialog_OnDateChangedListener_Handler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")]
		void RegisterOnDateChangedListener (global::Com.Evmedor.Persianmaterialdatetimepicker.Date.DatePickerDialog.IOnDateChangedListener p0);

		[global::Android.Runtime.Register ("tryVibrate", "()V", "GetTryVibrateHandler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")]
		void TryVibrate ();

		/// <summary>
		/// Mirrors RegisterOnDateChangedListener, with the same JNI parameter type and a void
		/// return.
		/// </summary>
		[global::Android.Runtime.Register ("unregisterOnDateChangedListener", "(Lcom/evmedor/persianmaterialdatetimepicker/date/DatePickerDialog$OnDateChangedListener;)V", "GetUnregisterOnDateChangedListener_Lcom_evmedor_persianmaterialdatetimepicker_date_DatePickerDialog_OnDateChangedListener_Handler:Com.Evmedor.Persianmaterialdatetimepicker.Date.IDatePickerControllerInvoker, PersianDatePicker_BindingLibrary")]
		void UnregisterOnDateChangedListener (global::Com.Evmedor.Persianmaterialdatetimepicker.Date.DatePickerDialog.IOnDateChangedListener p0);

	}
}
