using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Evmedor.Persianmaterialdatetimepicker.Date {

	/// <summary>
	/// Binds the Java class DatePickerDialog only as far as this library names it: the outer type of
	/// IOnDateChangedListener, which IDatePickerController registers. Its own members are not bound.
	/// </summary>
	// Metadata.xml XPath class reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.date']/class[@name='DatePickerDialog']"
	[global::Android.Runtime.Register ("com/evmedor/persianmaterialdatetimepicker/date/DatePickerDialog", DoNotGenerateAcw=true)]
	public partial class DatePickerDialog : global::Java.Lang.Object {

		/// <summary>
		/// Binds the nested Java interface DatePickerDialog$OnDateChangedListener. The third argument
		/// names the invoker that would wrap a Java listener; only the type is bound here.
		/// </summary>
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.date']/interface[@name='DatePickerDialog.OnDateChangedListener']"
		[global::Android.Runtime.Register ("com/evmedor/persianmaterialdatetimepicker/date/DatePickerDialog$OnDateChangedListener", "", "Com.Evmedor.Persianmaterialdatetimepicker.Date.DatePickerDialog/IOnDateChangedListenerInvoker")]
		public partial interface IOnDateChangedListener : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable {
		}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/evmedor/persianmaterialdatetimepicker/date/DatePickerDialog", typeof (DatePickerDialog));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected DatePickerDialog (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

	}
}
