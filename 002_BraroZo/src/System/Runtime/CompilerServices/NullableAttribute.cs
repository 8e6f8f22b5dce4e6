/*
 * Attribute that carries a byte array of nullability flags; it may appear once per target and is
 * not inherited. The byte constructor wraps its flag in a new one-element array. The array
 * constructor stores the given array reference as is, so later changes to that array show through.
 */
namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(
        System.AttributeTargets.Class |
        System.AttributeTargets.Event |
        System.AttributeTargets.Field |
        System.AttributeTargets.GenericParameter |
        System.AttributeTargets.Parameter |
        System.AttributeTargets.Property |
        System.AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false
    )]
    sealed class NullableAttribute : System.Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag)
        {
            NullableFlags = new byte[] { flag };
        }
        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }
}
