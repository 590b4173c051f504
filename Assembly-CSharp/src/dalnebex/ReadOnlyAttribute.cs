using System;

namespace dalnebex
{
    /// <summary>
    /// Shows a field in the inspector without letting it be edited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }
}
