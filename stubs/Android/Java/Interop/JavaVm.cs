// Stands in for the Java VM behind JNI: Java objects are objects of stand-in Java classes
// (C# classes marked [JavaClass]), strings and arrays, reached through IntPtr references kept
// in a table; fields and methods are found by their Java names and JNI signatures.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Java.Interop
{
    /// <summary>
    /// Marks a C# class as the stand-in of the Java class with this JNI name; its fields and
    /// methods carry the Java names. The superclass is the nearest marked base class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string jniName)
        {
            JniName = jniName;
        }

        public string JniName { get; }
    }

    /// <summary>
    /// A java.lang.Class: the C# type that implements it.
    /// </summary>
    internal sealed class JavaClass
    {
        public JavaClass(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
        public IntPtr Handle { get; set; }
    }

    internal static class JavaVm
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly object _gate = new object();
        static readonly Dictionary<IntPtr, object> _refs = new Dictionary<IntPtr, object>();
        static readonly Dictionary<object, Java.Lang.Object> _peers = new Dictionary<object, Java.Lang.Object>(ReferenceEqualityComparer.Instance);
        static Dictionary<string, JavaClass> _classes;
        static long _next;

        #region References
        public static IntPtr NewRef(object value)
        {
            if (value == null)
                return IntPtr.Zero;
            lock (_gate)
            {
                // One table holds every reference until DeleteRef, with no local, global or weak
                // kinds, unlike JNI; handles count up by four and are never reused.
                var handle = new IntPtr(_next += 4);
                _refs.Add(handle, value);
                return handle;
            }
        }

        public static object Deref(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            lock (_gate)
            {
                if (_refs.TryGetValue(handle, out var value))
                    return value;
            }
            throw new ArgumentException($"JNI ERROR: invalid reference 0x{handle:x}");
        }

        public static void DeleteRef(IntPtr handle)
        {
            lock (_gate)
                _refs.Remove(handle);
        }
        #endregion

        #region Peers
        public static Java.Lang.Object PeerOf(object javaObject)
        {
            lock (_gate)
                return _peers.TryGetValue(javaObject, out var peer) ? peer : null;
        }

        /// <summary>The first wrapper bound to a Java object stays its peer.</summary>
        public static void AddPeer(object javaObject, Java.Lang.Object peer)
        {
            lock (_gate)
                _peers.TryAdd(javaObject, peer);
        }
        #endregion

        #region Classes
        public static JavaClass FindClass(string name)
        {
            lock (_gate)
            {
                if (_classes == null)
                {
                    _classes = new Dictionary<string, JavaClass>
                    {
                        ["java/lang/Object"] = new JavaClass(typeof(object)),
                    };
                    foreach (var type in typeof(JavaVm).Assembly.GetTypes())
                    {
                        var attr = type.GetCustomAttribute<JavaClassAttribute>();
                        if (attr != null)
                            _classes.Add(attr.JniName, new JavaClass(type));
                    }
                }
                // An unknown name throws here, unlike JNI FindClass, which returns null with
                // NoClassDefFoundError pending; only java/lang/Object and classes marked in this
                // assembly are found.
                if (!_classes.TryGetValue(name, out var cls))
                    throw new TypeLoadException($"java.lang.NoClassDefFoundError: {name}");
                if (cls.Handle == IntPtr.Zero)
                    cls.Handle = NewRef(cls);
                return cls;
            }
        }

        /// <summary>JNI name of the object's class and of its superclasses, nearest first.</summary>
        public static IEnumerable<string> ClassNames(object javaObject)
        {
            for (var type = javaObject.GetType(); type != null; type = type.BaseType)
            {
                var attr = type.GetCustomAttribute<JavaClassAttribute>();
                if (attr != null)
                    yield return attr.JniName;
            }
        }

        /// <summary>A new object of the class whose constructor has not run yet (JNI AllocObject).</summary>
        public static object AllocObject(JavaClass cls)
        {
            return RuntimeHelpers.GetUninitializedObject(cls.Type);
        }
        #endregion

        #region Members
        /// <summary>Splits "name.sig" (or a bare constructor signature) into name and signature.</summary>
        static (string name, string sig) Split(string encodedMember)
        {
            int dot = encodedMember.IndexOf('.');
            return dot < 0 ? ("<init>", encodedMember) : (encodedMember.Substring(0, dot), encodedMember.Substring(dot + 1));
        }

        /// <summary>The JNI type codes of a signature's parameters and its return type.</summary>
        static (List<string> args, string ret) ParseSignature(string sig)
        {
            var args = new List<string>();
            int i = 1;
            while (sig[i] != ')')
                args.Add(NextType(sig, ref i));
            i++;
            return (args, NextType(sig, ref i));
        }

        static string NextType(string sig, ref int i)
        {
            int start = i;
            while (sig[i] == '[')
                i++;
            i = sig[i] == 'L' ? sig.IndexOf(';', i) + 1 : i + 1;
            return sig.Substring(start, i - start);
        }

        static bool Fits(Type type, string jniType)
        {
            // Only Z, I, J and V are matched exactly; the other primitive codes fall to default
            // and fit only reference types, and an object code fits any reference type whatever
            // its class, unlike JNI, which matches the exact types.
            switch (jniType[0])
            {
                case 'Z': return type == typeof(bool);
                case 'I': return type == typeof(int);
                case 'J': return type == typeof(long);
                case 'V': return type == typeof(void);
                case '[': return type.IsArray;
                default: return !type.IsValueType;
            }
        }

        public static FieldInfo Field(Type type, string encodedMember, bool isStatic)
        {
            var (name, sig) = Split(encodedMember);
            var flags = Members | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, flags);
                if (field != null && Fits(field.FieldType, sig))
                    return field;
            }
            throw new MissingFieldException($"java.lang.NoSuchFieldError: {type.Name}.{encodedMember}");
        }

        /// <summary>Calls a method (or runs a constructor on target) with JNI arguments; returns the Java result.</summary>
        public static unsafe object Invoke(Type type, object target, string encodedMember, JniArgumentValue* args)
        {
            var (name, sig) = Split(encodedMember);
            var (argTypes, ret) = ParseSignature(sig);
            MethodBase method = null;
            if (name == "<init>")
                method = type.GetConstructors(Members | BindingFlags.Instance).FirstOrDefault(c => Matches(c.GetParameters(), argTypes));
            else
            {
                var flags = Members | (target == null ? BindingFlags.Static : BindingFlags.Instance);
                for (var t = target?.GetType() ?? type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && Fits(m.ReturnType, ret) && Matches(m.GetParameters(), argTypes));
            }
            if (method == null)
                throw new MissingMethodException($"java.lang.NoSuchMethodError: {type.Name}.{encodedMember}");

            var values = new object[argTypes.Count];
            for (int i = 0; i < values.Length; i++)
            {
                switch (argTypes[i][0])
                {
                    case 'Z': values[i] = args[i].Z; break;
                    case 'I': values[i] = args[i].I; break;
                    case 'J': values[i] = args[i].J; break;
                    default: values[i] = Deref(args[i].L); break;
                }
            }
            try
            {
                return method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                // The call's exception is rethrown as a .NET exception, unlike JNI, where the call
                // returns and the exception stays pending for ExceptionCheck.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static bool Matches(ParameterInfo[] parameters, List<string> argTypes)
        {
            if (parameters.Length != argTypes.Count)
                return false;
            for (int i = 0; i < parameters.Length; i++)
                if (!Fits(parameters[i].ParameterType, argTypes[i]))
                    return false;
            return true;
        }
        #endregion
    }
}
