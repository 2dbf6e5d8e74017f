// Stands in for java.lang.Class (Class.FromType) and java.lang.System (CurrentTimeMillis on the host's clock).
namespace Java.Lang
{
    public sealed class Class : Object
    {
        Class(System.Type type) { Type = type; }

        internal System.Type Type { get; }
        /// <summary>
        /// This is the .NET full name; Android gives the Java class name instead.
        /// </summary>
        public string Name => Type.FullName;

        public static Class FromType(System.Type type) => new Class(type);

        public override bool Equals(object obj) => obj is Class c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
        public override string ToString() => "class " + Name;
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => Android.App.AndroidHost.Clock();
    }
}
