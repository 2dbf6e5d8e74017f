// Stands in for the JNI side of Mono.Android's Java.Lang.Object: the Java object's handle, its managed peer and GetObject.
namespace Java.Lang
{
    using System;
    using System.Reflection;
    using Android.Runtime;
    using Java.Interop;

    public partial class Object : IJavaObject, IJavaPeerable
    {
        private static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));

        /// <summary>Wraps an existing Java object; transfer says whether this peer takes over the reference.</summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        /// <summary>This peer's global reference to its Java object (IntPtr.Zero when none backs it).</summary>
        public IntPtr Handle { get; private set; }

        public JniObjectReference PeerReference => new JniObjectReference(Handle);

        public virtual JniPeerMembers JniPeerMembers => _members;

        protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;

        protected virtual Type ThresholdType => JniPeerMembers.ManagedPeerType;

        /// <summary>The peer of a Java object: the live one, or a new wrapper made by the type's (IntPtr, JniHandleOwnership) constructor.</summary>
        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer)
            where T : class, IJavaObject
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            if (FakeJvm.PeerOf(handle) is { } peer)
            {
                FakeJvm.Release(handle, transfer);
                return (T)peer;
            }
            if (typeof(T).IsAbstract)
            {
                throw new NotSupportedException($"no invoker to wrap a Java object as {typeof(T)}");
            }
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (T)Activator.CreateInstance(typeof(T), flags, null, new object[] { handle, transfer }, null);
        }

        /// <summary>Takes a global reference of its own to the Java object and releases the given one as transfer says.</summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            if (value == IntPtr.Zero)
            {
                Handle = IntPtr.Zero;
                return;
            }
            Handle = transfer == JniHandleOwnership.TransferGlobalRef ? value : FakeJvm.NewGlobalRef(value);
            if (transfer == JniHandleOwnership.TransferLocalRef)
            {
                FakeJvm.DeleteLocalRef(value);
            }
            FakeJvm.RegisterPeer(Handle, this);
        }
    }
}
