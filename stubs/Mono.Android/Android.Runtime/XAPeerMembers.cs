// Stands in for Mono.Android's Android.Runtime.XAPeerMembers: the member table a generated binding keeps per Java class.
namespace Android.Runtime
{
    using System;
    using Java.Interop;

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType)
            : base(jniPeerTypeName, managedPeerType)
        {
        }
    }
}
