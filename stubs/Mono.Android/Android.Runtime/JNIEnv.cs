// Stands in for Mono.Android's Android.Runtime.JNIEnv: Java strings and local references, kept by the fake JVM.
namespace Android.Runtime
{
    using System;
    using Java.Interop;

    public static class JNIEnv
    {
        /// <summary>A new local reference to a Java copy of the text (IntPtr.Zero for null).</summary>
        public static IntPtr NewString(string text) => FakeJvm.NewLocalRef(text);

        /// <summary>The text of a Java string; with TransferLocalRef/TransferGlobalRef the reference is released.</summary>
        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            if (value == IntPtr.Zero)
            {
                return null;
            }
            var text = FakeJvm.Resolve(value) as string ?? throw new InvalidCastException($"JNI handle 0x{value:x} is not a java/lang/String");
            FakeJvm.Release(value, transfer);
            return text;
        }

        public static void DeleteLocalRef(IntPtr value) => FakeJvm.DeleteLocalRef(value);
    }
}
