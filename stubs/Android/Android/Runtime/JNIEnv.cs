// Stands in for Mono.Android's Android.Runtime.JNIEnv and JNINativeWrapper over the stand-in
// Java VM (Java/Interop/JavaVm.cs), and for the start-up step that registers the Java packages
// of every binding assembly.
using System;
using System.Collections.Generic;
using System.Reflection;
using Java.Interop;

namespace Android.Runtime
{
    public static class JNIEnv
    {
        static readonly HashSet<Assembly> _registered = new HashSet<Assembly>();
        static bool _initialized;

        /// <summary>
        /// Runtime start: calls Java.Interop.__TypeRegistrations.RegisterPackages() of each loaded
        /// binding assembly, and of each one loaded later. Repeated calls do nothing.
        /// </summary>
        public static void Initialize()
        {
            lock (_registered)
            {
                if (_initialized)
                    return;
                _initialized = true;
            }
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => RegisterPackages(e.LoadedAssembly);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                RegisterPackages(assembly);
        }

        static void RegisterPackages(Assembly assembly)
        {
            lock (_registered)
            {
                if (!_registered.Add(assembly))
                    return;
            }
            var registrations = assembly.IsDynamic ? null : assembly.GetType("Java.Interop.__TypeRegistrations");
            registrations?.GetMethod("RegisterPackages", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes)?.Invoke(null, null);
        }

        public static IntPtr ToLocalJniHandle(Java.Lang.Object value)
        {
            return value == null ? IntPtr.Zero : JavaVm.NewRef(JavaVm.Deref(value.Handle));
        }

        public static void DeleteLocalRef(IntPtr handle)
        {
            JavaVm.DeleteRef(handle);
        }

        public static string GetString(IntPtr handle, JniHandleOwnership transfer)
        {
            var value = (string)JavaVm.Deref(handle);
            if (transfer != JniHandleOwnership.DoNotTransfer)
                JavaVm.DeleteRef(handle);
            return value;
        }

        /// <summary>A managed copy of a Java array.</summary>
        public static Array GetArray(IntPtr array, JniHandleOwnership transfer, Type elementType)
        {
            var source = (Array)JavaVm.Deref(array);
            if (source == null)
                return null;
            var copy = Array.CreateInstance(elementType, source.Length);
            Array.Copy(source, copy, source.Length);
            if (transfer != JniHandleOwnership.DoNotTransfer)
                JavaVm.DeleteRef(array);
            return copy;
        }

        /// <summary>A new Java array holding a copy of the managed one.</summary>
        public static IntPtr NewArray(int[] array)
        {
            return array == null ? IntPtr.Zero : JavaVm.NewRef(array.Clone());
        }

        public static void CopyArray(int[] source, IntPtr destination)
        {
            var target = (int[])JavaVm.Deref(destination);
            Array.Copy(source, target, Math.Min(source.Length, target.Length));
        }

        public static void CopyArray(IntPtr source, int[] destination)
        {
            var from = (int[])JavaVm.Deref(source);
            Array.Copy(from, destination, Math.Min(from.Length, destination.Length));
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// The delegate Java calls for a native method. There is no Java exception to raise
        /// here, so managed exceptions pass through unchanged.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg)
        {
            return dlg ?? throw new ArgumentNullException(nameof(dlg));
        }
    }
}
