// Stand-in for the NaughtyAttributes Unity package (not served): its inspector attributes only.
// The host presses a Button by calling Host.PressButton and edits a field by Host.EditField.
using System;

namespace NaughtyAttributes
{
    public enum EButtonEnableMode
    {
        Always,
        Editor,
        Playmode
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute
    {
        /// <summary>
        /// The text and enable mode are dropped in this stub, unlike NaughtyAttributes, whose
        /// ButtonAttribute keeps both as properties.
        /// </summary>
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class OnValueChangedAttribute : Attribute
    {
        public string CallbackName { get; }

        public OnValueChangedAttribute(string callbackName)
        {
            CallbackName = callbackName;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DropdownAttribute : Attribute
    {
        public DropdownAttribute(string valuesName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FoldoutAttribute : Attribute
    {
        public FoldoutAttribute(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
