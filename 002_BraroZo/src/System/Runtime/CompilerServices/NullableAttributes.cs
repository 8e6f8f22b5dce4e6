using System;

#nullable enable

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Local definition of the attribute the C# compiler emits for nullable reference annotations,
    /// declared here because the framework does not ship it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field |
                    AttributeTargets.GenericParameter | AttributeTargets.Parameter |
                    AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// The annotation values.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes the attribute with a single non-default nullable value, applied directly on a type (no recursive transforms).
        /// </summary>
        public NullableAttribute(byte b)
        {
            // The single-byte form applies one nullability value to the whole type.
            NullableFlags = new byte[] { b };
        }


        /// <summary>
        /// Initializes the attribute with a full nullable encoding.
        /// </summary>
        public NullableAttribute(byte[] b)
        {
            // The array form holds one flag for each type in a nested or generic type; it is
            // stored as given, without copying.
            NullableFlags = b;
        }
    }

    /// <summary>
    /// Provides information about the nullability of reference types for all members within the attributed scope.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate |
                    AttributeTargets.Interface | AttributeTargets.Method |
                    AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>The annotation.</summary>
        public readonly byte Flag;

        /// <summary>Initializes the attribute with a single non-default nullable value.</summary>
        public NullableContextAttribute(byte b)
        {
            // The default nullability for members in this scope; a member's own NullableAttribute
            // overrides it.
            Flag = b;
        }
    }
}
