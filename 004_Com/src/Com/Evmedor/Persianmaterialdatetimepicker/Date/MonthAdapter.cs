using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Evmedor.Persianmaterialdatetimepicker.Date {

	/// <summary>
	/// Binds the Java class MonthAdapter only as far as this library names it: the outer class of
	/// CalendarDay, which IDatePickerController.SelectedDay returns. Its own members are not bound.
	/// </summary>
	// Metadata.xml XPath class reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.date']/class[@name='MonthAdapter']"
	[global::Android.Runtime.Register ("com/evmedor/persianmaterialdatetimepicker/date/MonthAdapter", DoNotGenerateAcw=true)]
	public partial class MonthAdapter : global::Java.Lang.Object {

		/// <summary>
		/// A day the picker shows or selects (Java MonthAdapter$CalendarDay, "$" marking the nested
		/// class). Only the type is bound, so a Java instance can be wrapped and passed on.
		/// </summary>
		// Metadata.xml XPath class reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.date']/class[@name='MonthAdapter.CalendarDay']"
		[global::Android.Runtime.Register ("com/evmedor/persianmaterialdatetimepicker/date/MonthAdapter$CalendarDay", DoNotGenerateAcw=true)]
		public partial class CalendarDay : global::Java.Lang.Object {

			static readonly JniPeerMembers _members = new XAPeerMembers ("com/evmedor/persianmaterialdatetimepicker/date/MonthAdapter$CalendarDay", typeof (CalendarDay));

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// The runtime uses this to wrap a CalendarDay that Java returns, for example from
			/// getSelectedDay.
			/// </summary>
			protected CalendarDay (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/evmedor/persianmaterialdatetimepicker/date/MonthAdapter", typeof (MonthAdapter));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected MonthAdapter (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

	}
}
