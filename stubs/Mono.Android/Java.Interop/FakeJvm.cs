// Stands in for the Java VM behind JNI: a reference table of fake Java objects and strings, and Java classes written in C#.
namespace Java.Interop
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Android.Runtime;

    /// <summary>
    /// A reference is a handle into one table: a local one belongs to the thread that made it and lives until it is
    /// deleted (LocalReferenceCount counts the thread's live ones); a global one lives until it is deleted too.
    /// A Java object is an instance of its class's C# replacement ([JavaClass]); replacements are found on the classpath,
    /// the *.Java.dll assemblies beside the app. A call is looked up by the
    /// Java class name and the encoded member "name.signature" ([JavaMethod]); its arguments are read from the
    /// jvalues as the signature says, and strings and objects cross over as references.
    /// </summary>
    public static unsafe class FakeJvm
    {
        private static readonly object gate = new object();
        private static readonly Dictionary<IntPtr, Reference> references = new Dictionary<IntPtr, Reference>();
        private static readonly Dictionary<string, JavaClass> classes = new Dictionary<string, JavaClass>(StringComparer.Ordinal);
        private static readonly ConditionalWeakTable<object, WeakReference<IJavaPeerable>> peers = new ConditionalWeakTable<object, WeakReference<IJavaPeerable>>();
        private static long lastHandle = 0x1000;
        private static bool classpathRead;

        static FakeJvm()
        {
            Define("java/lang/Object", typeof(object));
            Define("java/lang/String", typeof(string));
        }

        /// <summary>The calling thread's live local references.</summary>
        public static int LocalReferenceCount
        {
            get
            {
                var thread = Environment.CurrentManagedThreadId;
                lock (gate)
                {
                    return references.Values.Count(r => r.Thread == thread);
                }
            }
        }

        internal static IntPtr NewLocalRef(object target) => target == null ? IntPtr.Zero : NewReference(target, Environment.CurrentManagedThreadId);

        internal static IntPtr NewGlobalRef(IntPtr handle) => handle == IntPtr.Zero ? IntPtr.Zero : NewReference(Resolve(handle), 0);

        internal static void DeleteLocalRef(IntPtr handle) => Delete(handle, Environment.CurrentManagedThreadId);

        internal static void DeleteGlobalRef(IntPtr handle) => Delete(handle, 0);

        /// <summary>Deletes a reference handed over with TransferLocalRef or TransferGlobalRef; DoNotTransfer keeps it.</summary>
        internal static void Release(IntPtr handle, JniHandleOwnership transfer)
        {
            if (transfer == JniHandleOwnership.TransferLocalRef)
            {
                DeleteLocalRef(handle);
            }
            else if (transfer == JniHandleOwnership.TransferGlobalRef)
            {
                DeleteGlobalRef(handle);
            }
        }

        internal static object Resolve(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            lock (gate)
            {
                return references.TryGetValue(handle, out var reference) ? reference.Target
                    : throw new InvalidOperationException($"JNI ERROR: 0x{handle:x} is not a live reference");
            }
        }

        /// <summary>A global reference to the class, as a binding's class_ref is.</summary>
        internal static IntPtr FindClass(string name) => Class(name).Handle;

        /// <summary>A local reference to a new, not yet constructed object of the class.</summary>
        internal static IntPtr AllocObject(string className) => NewLocalRef(Activator.CreateInstance(Class(className).Type, nonPublic: true));

        internal static object Invoke(string className, string encodedMember, IntPtr self, JniArgumentValue* args, char returns)
        {
            var cls = Class(className);
            var target = Resolve(self) ?? throw new NullReferenceException($"NullPointerException: {className}.{encodedMember} on null");
            if (!cls.Type.IsInstanceOfType(target))
            {
                throw new InvalidCastException($"{className}.{encodedMember} called on a {target.GetType()}");
            }
            if (!cls.Methods.TryGetValue(encodedMember, out var method))
            {
                throw new MissingMethodException($"NoSuchMethodError: {className}.{encodedMember}");
            }
            var signature = encodedMember.Substring(encodedMember.IndexOf('('));
            var result = signature[signature.IndexOf(')') + 1];
            if ((result == '[' ? 'L' : result) != returns)
            {
                throw new InvalidOperationException($"JNI ERROR: {className}.{encodedMember} called as returning '{returns}'");
            }
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, Arguments(signature, args), null);
        }

        internal static void RegisterPeer(IntPtr handle, IJavaPeerable peer) => peers.AddOrUpdate(Resolve(handle), new WeakReference<IJavaPeerable>(peer));

        /// <summary>The live managed peer of the object the reference points to, if any.</summary>
        internal static IJavaPeerable PeerOf(IntPtr handle) =>
            Resolve(handle) is { } target && peers.TryGetValue(target, out var weak) && weak.TryGetTarget(out var peer) ? peer : null;

        private static IntPtr NewReference(object target, int thread)
        {
            var handle = new IntPtr(Interlocked.Add(ref lastHandle, 8));
            lock (gate)
            {
                references.Add(handle, new Reference(target, thread));
            }
            return handle;
        }

        private static void Delete(IntPtr handle, int thread)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            lock (gate)
            {
                if (!references.TryGetValue(handle, out var reference) || reference.Thread != thread)
                {
                    var kind = thread == 0 ? "global" : "local (of this thread)";
                    throw new InvalidOperationException($"JNI ERROR: 0x{handle:x} is not a live {kind} reference");
                }
                references.Remove(handle);
            }
        }

        private static object[] Arguments(string signature, JniArgumentValue* args)
        {
            var values = new List<object>();
            for (var i = 1; signature[i] != ')'; i++)
            {
                if (args == null)
                {
                    throw new ArgumentNullException(nameof(args), $"no arguments for {signature}");
                }
                var arg = args[values.Count];
                switch (signature[i])
                {
                    case 'I': values.Add(arg.I); break;
                    case 'J': values.Add(arg.J); break;
                    case 'L': values.Add(Resolve(arg.L)); i = signature.IndexOf(';', i); break;
                    default: throw new NotSupportedException($"argument type '{signature[i]}' in {signature}");
                }
            }
            return values.ToArray();
        }

        private static JavaClass Class(string name)
        {
            lock (gate)
            {
                if (!classes.ContainsKey(name) && !classpathRead)
                {
                    classpathRead = true;
                    foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "*.Java.dll"))
                    {
                        foreach (var type in Load(path).GetTypes())
                        {
                            if (type.GetCustomAttribute<JavaClassAttribute>() is { } java && !classes.ContainsKey(java.Name))
                            {
                                Define(java.Name, type);
                            }
                        }
                    }
                }
                return classes.TryGetValue(name, out var cls) ? cls : throw new TypeLoadException($"NoClassDefFoundError: {name}");
            }
        }

        private static Assembly Load(string path)
        {
            try
            {
                return Assembly.Load(AssemblyName.GetAssemblyName(path));
            }
            catch (FileNotFoundException)
            {
                return Assembly.LoadFrom(path);
            }
        }

        /// <summary>Reads the class's [JavaMethod]s, checking each JNI signature against the C# one where they are comparable.</summary>
        private static void Define(string name, Type type)
        {
            var methods = new Dictionary<string, MethodInfo>(StringComparer.Ordinal);
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (var java in method.GetCustomAttributes<JavaMethodAttribute>())
                {
                    var types = method.GetParameters().Select(p => p.ParameterType).Append(method.ReturnType).Select(Jni).ToList();
                    var signature = "(" + string.Concat(types.Take(types.Count - 1)) + ")" + types[^1];
                    if (!types.Contains(null) && signature != java.Signature)
                    {
                        throw new InvalidOperationException($"{type}.{method.Name} is {signature}, not {java.Signature}");
                    }
                    methods.Add(java.Name + "." + java.Signature, method);
                }
            }
            classes[name] = new JavaClass(name, type, methods);
            classes[name].Handle = NewReference(classes[name], 0);
        }

        private static string Jni(Type type) =>
            type == typeof(int) ? "I" : type == typeof(long) ? "J" : type == typeof(bool) ? "Z" : type == typeof(void) ? "V"
            : type == typeof(string) ? "Ljava/lang/String;" : null;

        /// <summary>Thread is the owner of a local reference, 0 for a global one.</summary>
        private sealed record Reference(object Target, int Thread);

        private sealed record JavaClass(string Name, Type Type, Dictionary<string, MethodInfo> Methods)
        {
            public IntPtr Handle { get; set; }
        }
    }
}
