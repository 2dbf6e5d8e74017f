// Stands in for Mono.Android's Java.Util.Calendar binding: the base of GregorianCalendar, with the field numbers of add().
namespace Java.Util
{
    using System;
    using Android.Runtime;

    [Register("java/util/Calendar", DoNotGenerateAcw = true)]
    public abstract class Calendar : Java.Lang.Object
    {
        public const int Year = 1;
        public const int Month = 2;
        public const int DayOfMonth = 5;

        protected Calendar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
