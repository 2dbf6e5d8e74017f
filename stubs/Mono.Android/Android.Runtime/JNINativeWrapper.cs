// Stands in for Mono.Android's Android.Runtime.JNINativeWrapper: wraps a JNI callback (here it is used as it is).
namespace Android.Runtime
{
    using System;

    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate dlg) => dlg ?? throw new ArgumentNullException(nameof(dlg));
    }
}
