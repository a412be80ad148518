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

    public enum BreakLevel
    {
        Error, Warning
    }

    public enum WebParamUsageType
    {
        MustBeFilledIn, Optional, Ignore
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
