/*
 * Runs one generated workflow step from the command line the way the engine would. It picks the
 * step class by name, fills in its Url and its optional input as fixed values, and validates it.
 * It then saves the step and loads it again through the storage streams, declares its output in
 * new process data, runs it and prints what lands in the result variable. The loaded copy is the
 * one that runs, so any setting that is not stored and read back is lost before the call. Exit
 * code 0 means the run finished, 1 means failed validation or a failed run, and 2 means a usage
 * error.
 */
using System;
using System.Collections;
using System.Reflection;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Process;
using LogicBase.Framework;

namespace Example
{
    /// <summary>
    /// Does the engine's part for one step: Example.exe URL STEP [INPUT], STEP being a component's
    /// name without "Component".
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe URL STEP [INPUT]");
                return 2;
            }
            // The engine loads a stored step by its type name from the components' assembly.
            Assembly components = typeof(MyServiceDynamicService.MyService).Assembly;
            // The true argument makes GetType throw when no class matches, so a misspelt STEP ends
            // in an exception rather than a null; the name is matched case-sensitively.
            Type stepType = components.GetType("MyServiceDynamicService." + args[1] + "Component", true);
            AbstractSinglePathProcessComponent step = (AbstractSinglePathProcessComponent)Activator.CreateInstance(stepType);
            // The URL goes in as a fixed value rather than a variable name, so no process variable
            // is needed for it.
            Setting(step, "Url").DefaultValue = args[0];
            if (args.Length > 2)
            {
                // A step whose class has neither of these inputs refuses an INPUT argument with
                // exit code 2.
                VariableOrValueDataType input = Setting(step, "v_betreff") ?? Setting(step, "workflowTrackingId");
                if (input == null)
                {
                    Console.Error.WriteLine(args[1] + " takes no input");
                    return 2;
                }
                input.DefaultValue = args[2];
            }

            // IsValid fills InvalidReasons as it runs, so it must come before the loop. Warnings
            // are printed too, but only an Error-level reason stops the run.
            bool valid = step.IsValid();
            foreach (InvalidReason reason in step.InvalidReasons)
            {
                Console.WriteLine((reason.BreakLevel == BreakLevel.Error ? "breaks: " : "notice: ") + reason.Message);
            }
            if (!valid)
            {
                return 1;
            }

            // Saved in the designer, loaded again on the server.
            ObjectWriteStream saved = new ObjectWriteStream();
            step.WriteToStream(saved);
            AbstractSinglePathProcessComponent loaded = (AbstractSinglePathProcessComponent)Activator.CreateInstance(stepType);
            loaded.ReadFromStream(new ObjectReadStream(saved));

            ProcessData data = new ProcessData();
            // Declaring each output gives its variable a starting value before Run writes the
            // reply into it.
            foreach (DataDefinition definition in ((ISinglePathDataAdded)loaded).GetAddedData())
            {
                data.Declare(definition);
            }
            try
            {
                // Any exception from the call, such as a missing client certificate or a refused
                // null reply, is reported by its message with exit code 1.
                loaded.Run(data);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            // Result holds the name of the output variable, not the reply, so the reply is looked
            // up in the process data by that name.
            Print(data[(string)stepType.GetProperty("Result").GetValue(loaded, null)]);
            return 0;
        }

        // Each element of an array on its own line; a result type's own arrays follow it.
        private static void Print(object value)
        {
            // Strings are excluded because they are IEnumerable of char and must print whole. A
            // null value prints an empty line and has no properties to follow.
            if (value is IEnumerable && !(value is string))
            {
                foreach (object element in (IEnumerable)value)
                {
                    Print(element);
                }
                return;
            }
            Console.WriteLine(value);
            foreach (PropertyInfo property in value == null ? new PropertyInfo[0] : value.GetType().GetProperties())
            {
                if (property.PropertyType.IsArray)
                {
                    Print(property.GetValue(value, null));
                }
            }
        }

        /// <summary>
        /// Returns the step's setting of that name, or null when the class has no such property,
        /// which lets Main probe for an input.
        /// </summary>
        private static VariableOrValueDataType Setting(object step, string name)
        {
            PropertyInfo property = step.GetType().GetProperty(name);
            return property == null ? null : (VariableOrValueDataType)property.GetValue(step, null);
        }
    }
}
