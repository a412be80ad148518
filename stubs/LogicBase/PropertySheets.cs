// Stand-in for the workflow engine's assemblies: the designer's property sheet attributes. The
// designer is not here, so they only carry their place on the steps.
using System;

namespace LogicBase.Core.PropertySheets
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PropertyPageJoinAttribute : Attribute
    {
        public PropertyPageJoinAttribute(string page, params string[] categories)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PropertyPageOrderAttribute : Attribute
    {
        public PropertyPageOrderAttribute(params string[] pages)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyIndexAttribute : Attribute
    {
        public PropertyIndexAttribute(int index)
        {
        }
    }
}

namespace LogicBase.Core.Utilities.PropertySheets
{
    [AttributeUsage(AttributeTargets.Property)]
    public class HideIfValueIsAttribute : Attribute
    {
        public HideIfValueIsAttribute(string propertyName, object value)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyEditorAttribute : Attribute
    {
        public PropertyEditorAttribute(Type editorType)
        {
        }
    }

    public class RadioButtonGroup
    {
    }
}

namespace LogicBase.Core.Utilities.DynamicType
{
    [AttributeUsage(AttributeTargets.Property)]
    public class VariableTypeAttribute : Attribute
    {
        public VariableTypeAttribute(Type type, bool isArray = false, bool forceOutput = false)
        {
        }
    }
}
