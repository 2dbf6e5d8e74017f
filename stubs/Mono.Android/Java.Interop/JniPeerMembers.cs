// Stands in for Java.Interop's JniPeerMembers: a Java class's members, each call handed to the fake JVM.
namespace Java.Interop
{
    using System;

    public class JniPeerMembers
    {
        private JniType jniPeerType;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(this);
        }

        public string JniPeerTypeName { get; }

        public Type ManagedPeerType { get; }

        public JniType JniPeerType => jniPeerType ??= new JniType(JniPeerTypeName);

        public JniInstanceMethods InstanceMethods { get; }

        /// <summary>
        /// Calls by encoded member ("name.signature", e.g. "getPersianYear.()I") on the Java object behind a peer.
        /// </summary>
        public sealed unsafe class JniInstanceMethods
        {
            private readonly JniPeerMembers members;

            internal JniInstanceMethods(JniPeerMembers members)
            {
                this.members = members;
            }

            /// <summary>Allocates the Java object (a new local reference); FinishCreateInstance runs its constructor.</summary>
            public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) =>
                new JniObjectReference(FakeJvm.AllocObject(members.JniPeerTypeName));

            public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) =>
                Invoke("<init>." + constructorSignature, self, parameters, 'V');

            public int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) =>
                (int)Invoke(encodedMember, self, parameters, 'I');

            public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) =>
                (bool)Invoke(encodedMember, self, parameters, 'Z');

            /// <summary>The result is a new local reference, which the caller must release.</summary>
            public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) =>
                new JniObjectReference(FakeJvm.NewLocalRef(Invoke(encodedMember, self, parameters, 'L')));

            public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) =>
                Invoke(encodedMember, self, parameters, 'V');

            private object Invoke(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters, char returns) =>
                FakeJvm.Invoke(members.JniPeerTypeName, encodedMember, self?.PeerReference.Handle ?? IntPtr.Zero, parameters, returns);
        }
    }
}
