/*
 * The C# compiler uses this marker to flag ref struct types in metadata.
 */
namespace System.Runtime.CompilerServices
{
    internal sealed class IsByRefLikeAttribute : Attribute
    {
    }
}
