// Stands in for Mono.Android's Android.Runtime.IJavaObject: a managed object backed by a Java object.
namespace Android.Runtime
{
    using System;

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }
}
