// Stand-in for the workflow engine's assemblies: storage of a step's settings, validation
// reasons and the enums that the steps share.
using System;
using System.Collections.Generic;

namespace LogicBase.Framework
{
    public interface IStorable
    {
        void WriteToStream(ObjectWriteStream stream);

        void ReadFromStream(ObjectReadStream stream);
    }

    public class ObjectWriteStream
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void AddValue(string name, object value)
        {
            Values[name] = value;
        }
    }

    public class ObjectReadStream
    {
        private readonly Dictionary<string, object> values;

        public ObjectReadStream(ObjectWriteStream written)
        {
            values = new Dictionary<string, object>(written.Values);
        }

        public bool ContainsValue(string name)
        {
            return values.ContainsKey(name);
        }

        public object GetValue(string name, Type type)
        {
            if (!values.ContainsKey(name))
            {
                throw new KeyNotFoundException("No stored value named '" + name + "'");
            }
            return values[name];
        }

        public T GetValue<T>(string name)
        {
            return (T)GetValue(name, typeof(T));
        }

        public bool GetBoolean(string name)
        {
            return GetValue<bool>(name);
        }
    }

    // Every name that breaks shares the value of Error; every notice shares the value of NoBreak.
    public enum BreakLevel
    {
        Error = 0, NoRun = 0, BreakInvoke = 0, ImportantComponentProperty = 0, Low = 0,
        NoBreak = 1, None = 1, NonImportant = 1, MinorError = 1, Warning = 1
    }

    // The names of one role share one value: input required, input optional, input ignored.
    public enum WebParamUsageType
    {
        Variable = 0, Constant = 0, DefaultValue = 0, Parameter = 0, MustBeFilledIn = 0,
        EmptyString = 1, Builtin = 1, ValueFromParam = 1, Property = 1, TakeFromDynamicServiceParams = 1,
        Ignore = 2, Ignored = 2, ValueFromFixedParam = 2, ValueTypeNotSet = 2
    }

    public class InvalidReason
    {
        public InvalidReason(object component, string message, params string[] propertyNames)
            : this(component, message, BreakLevel.Error, propertyNames)
        {
        }

        public InvalidReason(object component, string message, BreakLevel breakLevel, params string[] propertyNames)
        {
            Message = message;
            BreakLevel = breakLevel;
            PropertyNames = propertyNames;
        }

        public string Message { get; }

        public BreakLevel BreakLevel { get; }

        public string[] PropertyNames { get; }
    }

    public class InvalidReasonsList
    {
        private readonly List<InvalidReason> reasons = new List<InvalidReason>();

        public void Add(InvalidReason reason)
        {
            reasons.Add(reason);
        }

        public InvalidReason[] GetInvalidReasons()
        {
            return reasons.ToArray();
        }
    }
}
