// Stand-in for the workflow engine's assemblies: process data, output declarations, data
// handlers, the variable-or-value setting and the validation rule attributes.
using System;

namespace LogicBase.Core.Data
{
    public interface IData
    {
        object this[string name] { get; set; }
    }

    public class DataDefinition
    {
        public DataDefinition(string name, Type type, bool isArray, bool canBeNull)
        {
            Name = name;
            Type = type;
            IsArray = isArray;
            CanBeNull = canBeNull;
        }

        public string Name { get; }

        public Type Type { get; }

        public bool IsArray { get; }

        public bool CanBeNull { get; }
    }

    public abstract class AbstractDataHandler
    {
        public abstract Type DataType { get; }

        public abstract object CreateNew(bool array);

        protected abstract bool CanConvertFrom(Type t);
    }

    public interface IMultipleValueDataHandler
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class VariableOrValueNotEmptyRuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StringNotEmptyRuleAttribute : Attribute
    {
    }
}

namespace LogicBase.Core.Data.DataTypes
{
    // Either a value of its own or the name of the process variable that holds it.
    public class VariableOrValueDataType
    {
        public VariableOrValueDataType(Type type, object defaultValue = null)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; set; }

        public string VariableName { get; set; }

        public object GetValue(IData data)
        {
            return VariableName != null ? data[VariableName] : DefaultValue;
        }

        public bool IsFilledIn()
        {
            return VariableName != null || (DefaultValue != null && !"".Equals(DefaultValue));
        }
    }
}

namespace LogicBase.Core.Data.TypeEditors
{
    public class VariableTypeEditor : System.Drawing.Design.UITypeEditor
    {
    }
}
