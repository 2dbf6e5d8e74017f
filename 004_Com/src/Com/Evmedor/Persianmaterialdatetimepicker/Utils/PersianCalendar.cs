/*
 * Wraps an existing Java calendar class that extends java.util.GregorianCalendar, so managed code
 * can create it, call its Persian-date members and subclass it. Each public member packs its
 * arguments into JNI values and calls the Java method of the same name and signature through the
 * shared _members table. String results are copied into managed strings, and their local
 * references are freed. Calls also run the other way: each Get...Handler lazily builds and caches
 * a delegate to an n_ method. That method finds the managed peer for the incoming Java object and
 * calls the managed virtual member, so a C# override runs when Java calls the method. No calendar
 * arithmetic happens on the managed side; every value comes from the Java object.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Evmedor.Persianmaterialdatetimepicker.Utils {
	/// <summary>
	/// The Java class name ties this type to a class that already exists in Java. DoNotGenerateAcw
	/// stops the build from emitting a Java wrapper class for it.
	/// </summary>
	[global::Android.Runtime.Register ("com/evmedor/persianmaterialdatetimepicker/utils/PersianCalendar", DoNotGenerateAcw=true)]
	public class PersianCalendar : global::Java.Util.GregorianCalendar {

		/// <summary>
		/// One member table for the class, keyed by the Java class name. It caches the Java class
		/// reference and the method IDs looked up by the "name.signature" strings used below, and
		/// every call in this type goes through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/evmedor/persianmaterialdatetimepicker/utils/PersianCalendar", typeof (PersianCalendar));

		/// <summary>
		/// Raw JNI handle of the Java class, for code that needs the jclass itself. The new
		/// modifier hides the base class's member of the same name.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Both threshold members read from _members, so they always describe PersianCalendar
		/// itself, even when the runtime instance is a managed subclass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The runtime uses this constructor to wrap a Java object that already exists; transfer
		/// says whether the wrapper takes over the given reference. No Java constructor runs here.
		/// </summary>
		protected PersianCalendar (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached callback delegates, one per overridable Java method, each built on first request
		/// by its Get...Handler. Because the static fields hold them, they are not collected while
		/// Java keeps the native function pointer.
		/// </summary>
		static Delegate cb_getDelimiter;
		static Delegate cb_setDelimiter_Ljava_lang_String_;
		static Delegate cb_isPersianLeapYear;
		static Delegate cb_getPersianDay;
		static Delegate cb_getPersianLongDate;
		static Delegate cb_getPersianLongDateAndTime;
		static Delegate cb_getPersianMonth;
		static Delegate cb_getPersianMonthName;
		static Delegate cb_getPersianShortDate;
		static Delegate cb_getPersianShortDateTime;
		static Delegate cb_getPersianWeekDayName;
		static Delegate cb_getPersianYear;
		static Delegate cb_addPersianDate_II;
		static Delegate cb_calculatePersianDate;
		static Delegate cb_parse_Ljava_lang_String_;
		static Delegate cb_setPersianDate_III;

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/constructor[@name='PersianCalendar' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PersianCalendar () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Handle is already set when the Java object was created first and this managed peer
			// is being attached to it. Creating a second Java instance at that point would leave
			// the first one without its peer.
			if (Handle != IntPtr.Zero)
				return;

			// GetType() is used rather than typeof(PersianCalendar), so a managed subclass
			// instantiates its own Java class. The Start, SetHandle, Finish order is what this
			// pair of helpers expects: the peer must be bound before construction is finished.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// TransferLocalRef hands the new local reference to this wrapper, which keeps its own
			// long-lived reference in its place.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/constructor[@name='PersianCalendar' and count(parameter)=1 and parameter[1][@type='long']]"
		[Register (".ctor", "(J)V", "")]
		public unsafe PersianCalendar (long p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// The stack buffer has one slot for the single J (long) parameter, and the same buffer
			// goes to both creation steps.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			var __r = _members.InstanceMethods.StartCreateInstance ("(J)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(J)V", this, __args);
		}

		/// <summary>
		/// The Register attribute on Delimiter's getter names this method. The runtime calls it
		/// when it registers natives for a managed subclass, so Java calls to getDelimiter reach
		/// n_GetDelimiter.
		/// </summary>
		static Delegate GetGetDelimiterHandler ()
		{
			if (cb_getDelimiter == null)
				cb_getDelimiter = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDelimiter);
			return cb_getDelimiter;
		}

		static IntPtr n_GetDelimiter (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because native__this belongs to the JNI call frame; the
			// wrapper must not delete it.
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString returns a fresh local reference, which Java receives as the return value.
			// A null managed string becomes a zero handle, which Java sees as null.
			return JNIEnv.NewString (__this.Delimiter);
		}

		static Delegate GetSetDelimiter_Ljava_lang_String_Handler ()
		{
			if (cb_setDelimiter_Ljava_lang_String_ == null)
				cb_setDelimiter_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetDelimiter_Ljava_lang_String_);
			return cb_setDelimiter_Ljava_lang_String_;
		}

		static void n_SetDelimiter_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The incoming Java string is copied into a managed string. DoNotTransfer leaves the
			// caller's reference untouched.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Delimiter = p0;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/property[@name='Delimiter']"
		public virtual unsafe string Delimiter {
			[Register ("getDelimiter", "()Ljava/lang/String;", "GetGetDelimiterHandler")]
			get {
				const string __id = "getDelimiter.()Ljava/lang/String;";
				// TransferLocalRef makes GetString delete the returned local reference after
				// copying it, so repeated reads do not fill the local reference table. A Java null
				// comes back as null.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setDelimiter", "(Ljava/lang/String;)V", "GetSetDelimiter_Ljava_lang_String_Handler")]
			set {
				// The temporary Java string is deleted in the finally block, so it is freed even
				// when setDelimiter throws. If Java stores the value, it keeps its own reference
				// to it.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod ("setDelimiter.(Ljava/lang/String;)V", this, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		static Delegate GetIsPersianLeapYearHandler ()
		{
			if (cb_isPersianLeapYear == null)
				cb_isPersianLeapYear = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsPersianLeapYear);
			return cb_isPersianLeapYear;
		}

		/// <summary>
		/// The result is a primitive boolean, so it goes back to Java directly with no reference
		/// handling.
		/// </summary>
		static bool n_IsPersianLeapYear (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsPersianLeapYear;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='isPersianLeapYear' and count(parameter)=0]"
		public virtual unsafe bool IsPersianLeapYear {
			[Register ("isPersianLeapYear", "()Z", "GetIsPersianLeapYearHandler")]
			get {
				const string __id = "isPersianLeapYear.()Z";
				// Each read makes a fresh JNI call and the managed side stores nothing, so the
				// value follows any change made to the Java object since the last read.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			}
		}

		static Delegate GetGetPersianDayHandler ()
		{
			if (cb_getPersianDay == null)
				cb_getPersianDay = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetPersianDay);
			return cb_getPersianDay;
		}

		/// <summary>
		/// Same callback pattern as the boolean one. The int from the managed getter, or from an
		/// override of it, is returned to Java unchanged.
		/// </summary>
		static int n_GetPersianDay (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.PersianDay;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianDay' and count(parameter)=0]"
		public virtual unsafe int PersianDay {
			[Register ("getPersianDay", "()I", "GetGetPersianDayHandler")]
			get {
				const string __id = "getPersianDay.()I";
				// The int comes straight from Java's getPersianDay; its range and numbering are
				// whatever that method returns.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate GetGetPersianLongDateHandler ()
		{
			if (cb_getPersianLongDate == null)
				cb_getPersianLongDate = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPersianLongDate);
			return cb_getPersianLongDate;
		}

		static IntPtr n_GetPersianLongDate (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// If an override returns null, Java receives null rather than an empty string.
			return JNIEnv.NewString (__this.PersianLongDate);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianLongDate' and count(parameter)=0]"
		public virtual unsafe string PersianLongDate {
			[Register ("getPersianLongDate", "()Ljava/lang/String;", "GetGetPersianLongDateHandler")]
			get {
				const string __id = "getPersianLongDate.()Ljava/lang/String;";
				// The string getters differ only in the method ID. Each allocates a new managed
				// string on every read.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetPersianLongDateAndTimeHandler ()
		{
			if (cb_getPersianLongDateAndTime == null)
				cb_getPersianLongDateAndTime = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPersianLongDateAndTime);
			return cb_getPersianLongDateAndTime;
		}

		static IntPtr n_GetPersianLongDateAndTime (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The wrapper is looked up from native__this, so the managed peer must already exist
			// for the Java object. GetObject finds or creates it.
			return JNIEnv.NewString (__this.PersianLongDateAndTime);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianLongDateAndTime' and count(parameter)=0]"
		public virtual unsafe string PersianLongDateAndTime {
			[Register ("getPersianLongDateAndTime", "()Ljava/lang/String;", "GetGetPersianLongDateAndTimeHandler")]
			get {
				const string __id = "getPersianLongDateAndTime.()Ljava/lang/String;";
				// A Java null result maps to a managed null, not an empty string, so callers
				// should test for null before formatting.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetPersianMonthHandler ()
		{
			if (cb_getPersianMonth == null)
				cb_getPersianMonth = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetPersianMonth);
			return cb_getPersianMonth;
		}

		static int n_GetPersianMonth (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The override's value is passed to Java with no range check on this side.
			return __this.PersianMonth;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianMonth' and count(parameter)=0]"
		public virtual unsafe int PersianMonth {
			[Register ("getPersianMonth", "()I", "GetGetPersianMonthHandler")]
			get {
				const string __id = "getPersianMonth.()I";
				// Month numbering is not adjusted here; the value is exactly what getPersianMonth
				// returns.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate GetGetPersianMonthNameHandler ()
		{
			if (cb_getPersianMonthName == null)
				cb_getPersianMonthName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPersianMonthName);
			return cb_getPersianMonthName;
		}

		static IntPtr n_GetPersianMonthName (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.PersianMonthName);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianMonthName' and count(parameter)=0]"
		public virtual unsafe string PersianMonthName {
			[Register ("getPersianMonthName", "()Ljava/lang/String;", "GetGetPersianMonthNameHandler")]
			get {
				const string __id = "getPersianMonthName.()Ljava/lang/String;";
				// The managed string is a copy, so changing the Java object later does not change
				// a string already returned.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetPersianShortDateHandler ()
		{
			if (cb_getPersianShortDate == null)
				cb_getPersianShortDate = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPersianShortDate);
			return cb_getPersianShortDate;
		}

		static IntPtr n_GetPersianShortDate (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Same string-return pattern as the other callbacks: Java owns the local reference
			// that NewString creates.
			return JNIEnv.NewString (__this.PersianShortDate);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianShortDate' and count(parameter)=0]"
		public virtual unsafe string PersianShortDate {
			[Register ("getPersianShortDate", "()Ljava/lang/String;", "GetGetPersianShortDateHandler")]
			get {
				const string __id = "getPersianShortDate.()Ljava/lang/String;";
				// It reads the date in whatever state the Java object holds; nothing here
				// recalculates it first.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetPersianShortDateTimeHandler ()
		{
			if (cb_getPersianShortDateTime == null)
				cb_getPersianShortDateTime = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPersianShortDateTime);
			return cb_getPersianShortDateTime;
		}

		static IntPtr n_GetPersianShortDateTime (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.PersianShortDateTime);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianShortDateTime' and count(parameter)=0]"
		public virtual unsafe string PersianShortDateTime {
			[Register ("getPersianShortDateTime", "()Ljava/lang/String;", "GetGetPersianShortDateTimeHandler")]
			get {
				const string __id = "getPersianShortDateTime.()Ljava/lang/String;";
				// One JNI round trip and one string copy per read, so a caller that uses the value
				// often should keep it.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetPersianWeekDayNameHandler ()
		{
			if (cb_getPersianWeekDayName == null)
				cb_getPersianWeekDayName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPersianWeekDayName);
			return cb_getPersianWeekDayName;
		}

		static IntPtr n_GetPersianWeekDayName (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// If the managed getter throws, the exception crosses back into the JNI call instead
			// of returning a value.
			return JNIEnv.NewString (__this.PersianWeekDayName);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianWeekDayName' and count(parameter)=0]"
		public virtual unsafe string PersianWeekDayName {
			[Register ("getPersianWeekDayName", "()Ljava/lang/String;", "GetGetPersianWeekDayNameHandler")]
			get {
				const string __id = "getPersianWeekDayName.()Ljava/lang/String;";
				// The result depends only on the Java object's current state; this wrapper passes
				// no locale or other arguments.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetPersianYearHandler ()
		{
			if (cb_getPersianYear == null)
				cb_getPersianYear = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetPersianYear);
			return cb_getPersianYear;
		}

		static int n_GetPersianYear (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// This callback and the PersianYear getter below form the usual pair: Java to managed
			// here, managed to Java there.
			return __this.PersianYear;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='getPersianYear' and count(parameter)=0]"
		public virtual unsafe int PersianYear {
			[Register ("getPersianYear", "()I", "GetGetPersianYearHandler")]
			get {
				const string __id = "getPersianYear.()I";
				// The year is returned exactly as Java computes it; no offset is applied on the
				// managed side.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate GetAddPersianDate_IIHandler ()
		{
			if (cb_addPersianDate_II == null)
				cb_addPersianDate_II = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, int>) n_AddPersianDate_II);
			return cb_addPersianDate_II;
		}

		static void n_AddPersianDate_II (IntPtr jnienv, IntPtr native__this, int p0, int p1)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// p0 and p1 are forwarded in the order Java passed them, so an override receives the
			// same two ints.
			__this.AddPersianDate (p0, p1);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='addPersianDate' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[Register ("addPersianDate", "(II)V", "GetAddPersianDate_IIHandler")]
		public virtual unsafe void AddPersianDate (int p0, int p1)
		{
			const string __id = "addPersianDate.(II)V";
			// The slot count and order must match the (II)V signature in __id: slot 0 is p0 and
			// slot 1 is p1.
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (p0);
			__args [1] = new JniArgumentValue (p1);
			// For a plain PersianCalendar this call dispatches virtually in Java. For a managed
			// subclass it calls this Java class's method directly, so an override that calls base
			// reaches the Java body instead of calling itself again.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		static Delegate GetCalculatePersianDateHandler ()
		{
			if (cb_calculatePersianDate == null)
				cb_calculatePersianDate = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_CalculatePersianDate);
			return cb_calculatePersianDate;
		}

		static void n_CalculatePersianDate (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// This lets Java code that calls the protected calculatePersianDate run a managed
			// override of CalculatePersianDate.
			__this.CalculatePersianDate ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='calculatePersianDate' and count(parameter)=0]"
		[Register ("calculatePersianDate", "()V", "GetCalculatePersianDateHandler")]
		protected virtual unsafe void CalculatePersianDate ()
		{
			// Protected, so only subclasses can call it. It takes no arguments and returns
			// nothing, so its only effect is on the Java object's state.
			const string __id = "calculatePersianDate.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		static Delegate GetParse_Ljava_lang_String_Handler ()
		{
			if (cb_parse_Ljava_lang_String_ == null)
				cb_parse_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Parse_Ljava_lang_String_);
			return cb_parse_Ljava_lang_String_;
		}

		static void n_Parse_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			// The string is converted before the managed Parse is called, so an override receives
			// a managed copy, or null if Java passed null.
			__this.Parse (p0);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='parse' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("parse", "(Ljava/lang/String;)V", "GetParse_Ljava_lang_String_Handler")]
		public virtual unsafe void Parse (string p0)
		{
			const string __id = "parse.(Ljava/lang/String;)V";
			// The argument becomes a Java string local reference that is deleted in finally. A
			// null argument is passed as Java null, and how that is handled is decided by the Java
			// parse method.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// A Java exception thrown by parse surfaces as a managed exception; the finally
				// block still frees native_p0.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate GetSetPersianDate_IIIHandler ()
		{
			if (cb_setPersianDate_III == null)
				cb_setPersianDate_III = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, int, int>) n_SetPersianDate_III);
			return cb_setPersianDate_III;
		}

		static void n_SetPersianDate_III (IntPtr jnienv, IntPtr native__this, int p0, int p1, int p2)
		{
			global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar __this = global::Java.Lang.Object.GetObject<global::Com.Evmedor.Persianmaterialdatetimepicker.Utils.PersianCalendar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The three ints keep Java's argument order when they are passed to the managed
			// SetPersianDate.
			__this.SetPersianDate (p0, p1, p2);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evmedor.persianmaterialdatetimepicker.utils']/class[@name='PersianCalendar']/method[@name='setPersianDate' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='int']]"
		[Register ("setPersianDate", "(III)V", "GetSetPersianDate_IIIHandler")]
		public virtual unsafe void SetPersianDate (int p0, int p1, int p2)
		{
			const string __id = "setPersianDate.(III)V";
			// Three int slots match (III)V, in argument order p0, p1, p2; swapping two of them
			// would pass the wrong values to Java without any error.
			JniArgumentValue* __args = stackalloc JniArgumentValue [3];
			__args [0] = new JniArgumentValue (p0);
			__args [1] = new JniArgumentValue (p1);
			__args [2] = new JniArgumentValue (p2);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

	}
}
