// Stands in for Mono.Android's Java.Util.GregorianCalendar binding: the base of bound calendars.
namespace Java.Util
{
    using System;
    using Android.Runtime;

    [Register("java/util/GregorianCalendar", DoNotGenerateAcw = true)]
    public class GregorianCalendar : Calendar
    {
        protected GregorianCalendar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
