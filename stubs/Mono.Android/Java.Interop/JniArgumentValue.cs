// Stands in for Java.Interop's JniArgumentValue: one JNI call argument (a jvalue union).
namespace Java.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Only int, long and IntPtr arguments exist here; Java.Interop's struct covers the other
    /// jvalue types too.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        [FieldOffset(0)] internal int I;
        [FieldOffset(0)] internal long J;
        [FieldOffset(0)] internal IntPtr L;

        public JniArgumentValue(int value)
        {
            this = default;
            I = value;
        }

        public JniArgumentValue(long value)
        {
            this = default;
            J = value;
        }

        public JniArgumentValue(IntPtr value)
        {
            this = default;
            L = value;
        }
    }
}
