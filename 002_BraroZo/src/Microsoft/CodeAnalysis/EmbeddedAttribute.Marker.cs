namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Marker attribute; it has no members and carries meaning only through where it is applied.
    /// </summary>
    sealed partial class EmbeddedAttribute : System.Attribute
    {
    }
}
