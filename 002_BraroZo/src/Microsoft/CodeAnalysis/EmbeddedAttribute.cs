namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Compiler-recognized marker declared locally for the attributes below, because the target
    /// framework does not provide it.
    /// </summary>
    internal sealed partial class EmbeddedAttribute : System.Attribute { }
}
