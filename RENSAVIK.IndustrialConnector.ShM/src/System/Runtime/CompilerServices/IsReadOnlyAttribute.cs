namespace System.Runtime.CompilerServices
{
    // This attribute is used in metadata to indicate that the parameter is a readonly ref
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
