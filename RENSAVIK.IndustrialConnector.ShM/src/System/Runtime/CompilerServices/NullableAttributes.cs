/*
 * Metadata the C# compiler reads and writes for nullable reference types: per-element flags, and a
 * default flag for a whole scope.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// One flag per type element in order; 0 is oblivious, 1 not annotated, 2 annotated.
        /// </summary>
        public readonly byte[] NullableFlags;
        /// <summary>
        /// A single byte becomes a one-element array that applies to every element.
        /// </summary>
        public NullableAttribute(byte c) => NullableFlags = new[] { c };
        public NullableAttribute(byte[] c) => NullableFlags = c;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Default flag for members in this scope without their own NullableAttribute.
        /// </summary>
        public readonly byte Flag;
        public NullableContextAttribute(byte c) => Flag = c;
    }
}
