// Stand-in for the workflow engine's assemblies: the base of a single-path step, the output
// declaration interface, the design-mode switch and the attributes that the steps carry.
using System;
using System.Collections.Generic;
using System.Reflection;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;

namespace LogicBase.Core
{
    public abstract class AbstractSinglePathProcessComponent : IStorable
    {
        public bool IsDebugEnabled { get; set; }

        public bool IsErrorEnabled { get; set; } = true;

        public InvalidReason[] InvalidReasons { get; private set; } = new InvalidReason[0];

        public abstract void Run(IData data);

        protected abstract InvalidReason[] RunValidation();

        public virtual void WriteToStream(ObjectWriteStream stream)
        {
        }

        public virtual void ReadFromStream(ObjectReadStream stream)
        {
        }

        public bool IsValid()
        {
            List<InvalidReason> reasons = new List<InvalidReason>();
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                object value = property.GetValue(this, null);
                bool empty = property.IsDefined(typeof(VariableOrValueNotEmptyRuleAttribute), true)
                    && (value == null || !((VariableOrValueDataType)value).IsFilledIn());
                empty |= property.IsDefined(typeof(StringNotEmptyRuleAttribute), true) && string.IsNullOrEmpty((string)value);
                if (empty)
                {
                    reasons.Add(new InvalidReason(this, "'" + property.Name + "' must be filled in", property.Name));
                }
            }
            reasons.AddRange(RunValidation());
            InvalidReasons = reasons.ToArray();
            return reasons.TrueForAll(reason => reason.BreakLevel != BreakLevel.Error);
        }

        public bool IsValid(bool notify)
        {
            return IsValid();
        }

        public void LogDebug(IData data, string message)
        {
            Console.Error.WriteLine(GetType().Name + " DEBUG: " + message);
        }

        public void LogError(IData data, string message)
        {
            Console.Error.WriteLine(GetType().Name + " ERROR: " + message);
        }

        public void LogError(IData data, Exception exception)
        {
            LogError(data, exception.Message);
        }
    }

    public interface ISinglePathDataAdded
    {
        DataDefinition[] GetAddedData();
    }

    public interface IOrchestrationComponent
    {
    }

    public static class DesignMode
    {
        public static bool IsInDesignMode { get; set; }
    }

    public class VirtuosoComponentDescriptionAttribute : Attribute
    {
    }

    public class CustomToStringAttribute : Attribute
    {
    }

    public class CustomEqualsAttribute : Attribute
    {
    }

    public class IncludeInToStringAttribute : Attribute
    {
    }

    public class IncludeInEqualsAttribute : Attribute
    {
    }
}
