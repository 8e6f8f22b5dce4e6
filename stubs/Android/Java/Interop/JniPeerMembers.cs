// Stands in for Java.Interop's member access (JniPeerMembers, XAPeerMembers, JniType,
// JniObjectReference, JniArgumentValue) over the stand-in Java VM of JavaVm.cs.
using System;
using System.Runtime.InteropServices;

namespace Java.Interop
{
    /// <summary>
    /// Holds only the handle, with no reference type (local, global or weak), unlike Java.Interop's
    /// JniObjectReference.
    /// </summary>
    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    /// <summary>One JNI argument (jvalue union).</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        /// <summary>
        /// Only the boolean, int, long and object slots of the jvalue union exist here, with
        /// constructors for just three of them, whereas Java.Interop's JniArgumentValue covers
        /// every jvalue type.
        /// </summary>
        [FieldOffset(0)] internal bool Z;
        [FieldOffset(0)] internal int I;
        [FieldOffset(0)] internal long J;
        [FieldOffset(0)] internal IntPtr L;

        public JniArgumentValue(bool value) : this() { Z = value; }
        public JniArgumentValue(int value) : this() { I = value; }
        public JniArgumentValue(IntPtr value) : this() { L = value; }
    }

    public sealed class JniType
    {
        internal JniType(JniObjectReference peerReference)
        {
            PeerReference = peerReference;
        }

        public JniObjectReference PeerReference { get; }
    }

    /// <summary>
    /// The fields and methods of one Java class, found by "name.signature"; the class is looked
    /// up on first use.
    /// </summary>
    public class JniPeerMembers
    {
        JniType _type;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            InstanceFields = new JniInstanceFields(this);
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
        }

        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniInstanceFields InstanceFields { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }

        public JniType JniPeerType
        {
            get { return _type ??= new JniType(new JniObjectReference(Class.Handle)); }
        }

        internal JavaClass Class
        {
            get { return JavaVm.FindClass(JniPeerTypeName); }
        }

        static object Self(Java.Lang.Object self)
        {
            return JavaVm.Deref(self.Handle) ?? throw new NullReferenceException("JNI call on a disposed Java object");
        }

        public sealed class JniInstanceFields
        {
            readonly JniPeerMembers _members;

            internal JniInstanceFields(JniPeerMembers members)
            {
                _members = members;
            }

            object Get(string encodedMember, Java.Lang.Object self)
            {
                return JavaVm.Field(_members.Class.Type, encodedMember, false).GetValue(Self(self));
            }

            void Set(string encodedMember, Java.Lang.Object self, object value)
            {
                JavaVm.Field(_members.Class.Type, encodedMember, false).SetValue(Self(self), value);
            }

            public bool GetBooleanValue(string encodedMember, Java.Lang.Object self) => (bool)Get(encodedMember, self);
            public int GetInt32Value(string encodedMember, Java.Lang.Object self) => (int)Get(encodedMember, self);
            public JniObjectReference GetObjectValue(string encodedMember, Java.Lang.Object self) => new JniObjectReference(JavaVm.NewRef(Get(encodedMember, self)));
            public void SetValue(string encodedMember, Java.Lang.Object self, bool value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, Java.Lang.Object self, int value) => Set(encodedMember, self, value);
        }

        public sealed unsafe class JniInstanceMethods
        {
            readonly JniPeerMembers _members;

            internal JniInstanceMethods(JniPeerMembers members)
            {
                _members = members;
            }

            /// <summary>Allocates the Java object; its constructor runs in FinishCreateInstance.</summary>
            public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
            {
                return new JniObjectReference(JavaVm.NewRef(JavaVm.AllocObject(_members.Class)));
            }

            public void FinishCreateInstance(string constructorSignature, Java.Lang.Object self, JniArgumentValue* parameters)
            {
                JavaVm.Invoke(_members.Class.Type, Self(self), constructorSignature, parameters);
            }

            public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters)
            {
                return new JniObjectReference(JavaVm.NewRef(JavaVm.Invoke(_members.Class.Type, Self(self), encodedMember, parameters)));
            }
        }

        public sealed unsafe class JniStaticMethods
        {
            readonly JniPeerMembers _members;

            internal JniStaticMethods(JniPeerMembers members)
            {
                _members = members;
            }

            public int InvokeInt32Method(string encodedMember, JniArgumentValue* parameters)
            {
                return (int)JavaVm.Invoke(_members.Class.Type, null, encodedMember, parameters);
            }
        }
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }
}
