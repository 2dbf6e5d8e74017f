// Stands in for Java.Interop's JniObjectReference: a JNI reference (here a handle in the fake JVM's table).
namespace Java.Interop
{
    using System;

    public readonly struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public bool IsValid => Handle != IntPtr.Zero;
    }
}
