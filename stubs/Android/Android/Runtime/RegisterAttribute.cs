// Stands in for Mono.Android's Android.Runtime.RegisterAttribute and JniHandleOwnership.
using System;

namespace Android.Runtime
{
    /// <summary>Names the Java class, method or field a binding member stands for. The stand-in Java
    /// VM finds members by the names the binding passes in its calls, so nothing reads it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
        }

        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>What a wrapper does with the reference it is given.</summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
    }
}
