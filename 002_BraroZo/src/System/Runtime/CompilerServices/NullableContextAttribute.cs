/*
 * Attribute holding one readonly nullability flag byte for a class, delegate, interface, method or
 * struct; it may appear at most once per target and is not inherited.
 */
namespace System.Runtime.CompilerServices {
    [System.AttributeUsage(
        System.AttributeTargets.Class |
        System.AttributeTargets.Delegate |
        System.AttributeTargets.Interface |
        System.AttributeTargets.Method |
        System.AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false
    )]
    sealed class NullableContextAttribute : System.Attribute {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag) => Flag = flag;
    }
}
