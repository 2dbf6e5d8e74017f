// Stands in for a Java class file: marks a C# replacement of a Java class, and its methods, for the fake JVM.
namespace Java.Interop
{
    using System;

    /// <summary>The class is the fake JVM's implementation of the Java class with this JNI name.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The method implements the Java method (or constructor, "&lt;init&gt;") with this name and JNI signature.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class JavaMethodAttribute : Attribute
    {
        public JavaMethodAttribute(string name, string signature)
        {
            Name = name;
            Signature = signature;
        }

        public string Name { get; }

        public string Signature { get; }
    }
}
