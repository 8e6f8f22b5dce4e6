// Stands in for java.lang.Object as Mono.Android binds it: the base of the app's Java objects, and
// for the binding the Java reference a wrapper holds, its member table, and finding or making the
// wrapper of a Java reference.
using System;
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    public class Object
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));

        IntPtr _handle;
        bool _bound;

        public Object()
        {
        }

        /// <summary>Wraps an existing Java object (Zero: the subclass creates one itself).</summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            _bound = true;
            SetHandle(handle, transfer);
        }

        /// <summary>
        /// The Java reference. An object made in C# with the parameterless constructor is its own
        /// Java object and gets a reference on first use.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                if (_handle == IntPtr.Zero && !_bound)
                {
                    _bound = true;
                    SetHandle(JavaVm.NewRef(this), JniHandleOwnership.TransferLocalRef);
                }
                return _handle;
            }
        }

        public virtual JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        protected virtual IntPtr ThresholdClass
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        protected virtual Type ThresholdType
        {
            get { return typeof(Object); }
        }

        /// <summary>Binds this wrapper to a Java object; a transferred reference becomes this wrapper's own.</summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            if (value != IntPtr.Zero && transfer == JniHandleOwnership.DoNotTransfer)
                value = JavaVm.NewRef(JavaVm.Deref(value));
            _handle = value;
            if (value != IntPtr.Zero)
                JavaVm.AddPeer(JavaVm.Deref(value), this);
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class
        {
            return GetObject<T>(handle, transfer);
        }

        /// <summary>
        /// The wrapper of a Java object: its peer if it has one of type T, else a new wrapper of
        /// the type registered for its class (or a superclass) when that is a T, else of T.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class
        {
            var javaObject = JavaVm.Deref(handle);
            if (javaObject == null)
                return null;
            if (JavaVm.PeerOf(javaObject) is T peer)
            {
                if (transfer != JniHandleOwnership.DoNotTransfer)
                    JavaVm.DeleteRef(handle);
                return peer;
            }
            Type type = null;
            foreach (var name in JavaVm.ClassNames(javaObject))
            {
                type = TypeManager.GetJavaToManagedType(name);
                if (type != null)
                    break;
            }
            if (type == null || !typeof(T).IsAssignableFrom(type))
                type = typeof(T);
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (T)Activator.CreateInstance(type, flags, null, new object[] { handle, transfer }, null);
        }
    }
}
