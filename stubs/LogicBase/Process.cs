// Stand-in for the workflow engine's assemblies: the process data that a step reads its inputs
// from and writes its reply into, and the trace attribute on the service client's methods.
using System;
using System.Collections.Generic;
using System.Linq;
using LogicBase.Core.Data;

namespace LogicBase.Core.Process
{
    public class ProcessData : IData
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        public object this[string name]
        {
            get
            {
                if (!variables.ContainsKey(name))
                {
                    throw new KeyNotFoundException("No process variable named '" + name + "'");
                }
                return variables[name];
            }
            set { variables[name] = value; }
        }

        // The variable's first value comes from the data handler of its type, or is null.
        public void Declare(DataDefinition definition)
        {
            AbstractDataHandler handler = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(AbstractDataHandler)) && !type.IsAbstract)
                .Select(type => (AbstractDataHandler)Activator.CreateInstance(type))
                .FirstOrDefault(candidate => candidate.DataType == definition.Type);
            variables[definition.Name] = handler == null ? null : handler.CreateNew(definition.IsArray);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LogTraceExtensionAttribute : Attribute
    {
    }
}
