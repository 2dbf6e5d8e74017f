// Stands in for Mono.Android's Java.Interop.TypeManager: the Java-to-managed type mappings that bindings register.
namespace Java.Interop
{
    using System;

    public static class TypeManager
    {
        // Nothing reads the registrations, so they are not kept.
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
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
