// Stands in for Mono.Android's Java.Interop.TypeManager: the Java-to-managed type mappings that bindings register.
namespace Java.Interop
{
    using System;
    using System.Collections.Generic;

    public static class TypeManager
    {
        private static readonly List<(string[] Packages, Converter<string, Type>[] Lookups)> registered = new List<(string[], Converter<string, Type>[])>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (registered)
            {
                registered.Add((packages, lookups));
            }
        }

        /// <summary>Entries are "java/type/Name:Managed.Type, Assembly"; null when the Java type has none.</summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (var mapping in mappings)
            {
                if (mapping.Length > javaType.Length && mapping[javaType.Length] == ':' && mapping.StartsWith(javaType, StringComparison.Ordinal))
                {
                    return mapping.Substring(javaType.Length + 1);
                }
            }
            return null;
        }
    }
}
