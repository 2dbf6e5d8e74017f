// Stands in for Mono.Android's Android.Runtime.RegisterAttribute, which marks a bound member with its Java name, JNI signature and connector (nothing here reads them).
namespace Android.Runtime
{
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Interface
        | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
        }

        public RegisterAttribute(string name, string signature, string connector)
            : this(name)
        {
        }

        public bool DoNotGenerateAcw { get; set; }
    }
}
