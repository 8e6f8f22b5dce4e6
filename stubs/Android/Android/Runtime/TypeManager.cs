// Stands in for Mono.Android's Android.Runtime.TypeManager: which managed wrapper type stands
// for a Java class, from the package tables binding assemblies register.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public static class TypeManager
    {
        static readonly Dictionary<string, List<Converter<string, Type>>> _packages = new Dictionary<string, List<Converter<string, Type>>>();

        /// <summary>packages[i] ("com/example/pkg") is served by lookups[i].</summary>
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            if (packages.Length != lookups.Length)
                throw new ArgumentException("packages and lookups differ in length");
            lock (_packages)
            {
                for (int i = 0; i < packages.Length; i++)
                {
                    if (!_packages.TryGetValue(packages[i], out var list))
                        _packages.Add(packages[i], list = new List<Converter<string, Type>>());
                    list.Add(lookups[i]);
                }
            }
        }

        /// <summary>
        /// Finds "javaType:Managed.Type" in mappings and returns the managed name in the form
        /// Type.GetType reads (nested types written "Outer/Inner" become "Outer+Inner").
        /// </summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            if (mappings == null)
                return null;
            foreach (var mapping in mappings)
            {
                if (mapping.Length > javaType.Length && mapping[javaType.Length] == ':' && mapping.StartsWith(javaType, StringComparison.Ordinal))
                    return mapping.Substring(javaType.Length + 1).Replace('/', '+');
            }
            return null;
        }

        /// <summary>The managed type registered for a Java class name ("com/example/pkg/Cls"), or null.</summary>
        internal static Type GetJavaToManagedType(string className)
        {
            JNIEnv.Initialize();
            int slash = className.LastIndexOf('/');
            if (slash < 0)
                return null;
            Converter<string, Type>[] lookups;
            lock (_packages)
            {
                if (!_packages.TryGetValue(className.Substring(0, slash), out var list))
                    return null;
                lookups = list.ToArray();
            }
            foreach (var lookup in lookups)
            {
                var type = lookup(className);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
