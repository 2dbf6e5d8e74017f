// Stands in for Java.Interop's IJavaPeerable: a managed peer of a Java object (the members the fake JVM uses).
namespace Java.Interop
{
    public interface IJavaPeerable
    {
        JniObjectReference PeerReference { get; }

        JniPeerMembers JniPeerMembers { get; }
    }
}
