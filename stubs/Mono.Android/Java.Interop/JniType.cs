// Stands in for Java.Interop's JniType: a Java class, whose reference the fake JVM gives out when it is first asked for.
namespace Java.Interop
{
    public sealed class JniType
    {
        private JniObjectReference peerReference;

        public JniType(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public JniObjectReference PeerReference =>
            peerReference.IsValid ? peerReference : peerReference = new JniObjectReference(FakeJvm.FindClass(Name));
    }
}
