using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Process;
using LogicBase.Framework;
using Xunit;

namespace MyServiceDynamicService.Tests
{
    // Drives the steps as the engine does, against the MyService stand-in at MYSERVICE_URL.
    public class StepTests
    {
        /// <summary>
        /// Read once; if the variable is unset this is null, and every Url built from it then
        /// counts as not filled in.
        /// </summary>
        private static readonly string ServiceUrl = Environment.GetEnvironmentVariable("MYSERVICE_URL");

        /// <summary>
        /// The seven step types, one per service operation, for the theories that must hold for
        /// every step.
        /// </summary>
        public static readonly TheoryData<Type> AllSteps = new TheoryData<Type>
        {
            typeof(ExecuteComponent), typeof(ExecuteAndReturnPIDComponent), typeof(TrackStatusComponent),
            typeof(GetCurrentWorkflowTasksComponent), typeof(GetCurrentWorkflowTaskIDsComponent),
            typeof(CheckAutoStartComponent), typeof(CheckTimeoutsAndEscalationsComponent),
        };

        /// <summary>
        /// A setting that holds its value itself rather than naming a variable.
        /// </summary>
        private static VariableOrValueDataType Value(object value)
        {
            return new VariableOrValueDataType(typeof(object), value);
        }

        /// <summary>
        /// A setting that names a process variable, so the step reads the value from the process
        /// data at run time.
        /// </summary>
        private static VariableOrValueDataType Variable(string name)
        {
            return new VariableOrValueDataType(typeof(object)) { VariableName = name };
        }

        /// <summary>
        /// Properties are reached by name through reflection so that one theory body can serve
        /// every step type.
        /// </summary>
        private static object Get(object step, string property)
        {
            return step.GetType().GetProperty(property).GetValue(step, null);
        }

        private static void Set(object step, string property, object value)
        {
            step.GetType().GetProperty(property).SetValue(step, value, null);
        }

        /// <summary>
        /// Only Url is set; every other setting keeps the step's defaults, which the theories rely
        /// on (inputs empty, input usage Optional).
        /// </summary>
        private static AbstractSinglePathProcessComponent NewStep(Type type)
        {
            AbstractSinglePathProcessComponent step = (AbstractSinglePathProcessComponent)Activator.CreateInstance(type);
            Set(step, "Url", Value(ServiceUrl));
            return step;
        }

        private static string[] Reasons(AbstractSinglePathProcessComponent step)
        {
            return step.InvalidReasons.Select(reason => reason.Message).ToArray();
        }

        // Declares the step's output as the engine does, runs it and returns its result.
        private static object Run(AbstractSinglePathProcessComponent step, ProcessData data = null)
        {
            // Passing data in lets a test chain steps. Declaring resets each output variable to
            // its handler's starting value, or to null.
            data = data ?? new ProcessData();
            foreach (DataDefinition definition in ((ISinglePathDataAdded)step).GetAddedData())
            {
                data.Declare(definition);
            }
            step.Run(data);
            // Result is the name of the output variable, so the reply is read back by that name.
            return data[(string)Get(step, "Result")];
        }

        private static string Start(string subject)
        {
            // Starts a process with the subject as v_betreff and returns its tracking ID.
            return (string)Run(new ExecuteComponent { Url = Value(ServiceUrl), v_betreff = Value(subject) });
        }

        private static WorkStatus Track(string trackingId)
        {
            return (WorkStatus)Run(new TrackStatusComponent { Url = Value(ServiceUrl), workflowTrackingId = Value(trackingId) });
        }

        [Fact]
        public void ExecuteWritesTrackingIdThatTrackStatusFollows()
        {
            ProcessData data = new ProcessData();
            // The same data is passed on so the next step can read this step's reply.
            string trackingId = (string)Run(new ExecuteComponent { Url = Value(ServiceUrl), v_betreff = Value("Invoice 4711") }, data);
            Assert.False(string.IsNullOrEmpty(trackingId));

            // Reads its input from the variable Execute wrote. That works only because the Execute
            // step above kept its default Result name, ExecuteComponentResult.
            TrackStatusComponent track = new TrackStatusComponent { Url = Value(ServiceUrl), workflowTrackingId = Variable("ExecuteComponentResult") };
            WorkStatus status = (WorkStatus)Run(track, data);
            Assert.Equal(trackingId, status.WorkflowTrackingID);
            // The subject given to Execute shows up in a status description, which shows the
            // second call reached the process the first one started.
            Assert.Contains(status.StatusItems, item => item.Description.Contains("Invoice 4711"));
        }

        [Fact]
        public void ExecuteAndReturnPIDGivesNewIdsEachRun()
        {
            // The same step object runs twice with new process data each time, so differing IDs
            // come from the service and not from leftover state.
            ExecuteAndReturnPIDComponent step = new ExecuteAndReturnPIDComponent { Url = Value(ServiceUrl), v_betreff = Value("Order") };
            TrackingIDAndProcessID first = (TrackingIDAndProcessID)Run(step);
            TrackingIDAndProcessID second = (TrackingIDAndProcessID)Run(step);
            Assert.All(new[] { first.WorkflowTrackingID, first.ProcessID, second.WorkflowTrackingID, second.ProcessID },
                id => Assert.False(string.IsNullOrEmpty(id)));
            Assert.NotEqual(first.WorkflowTrackingID, second.WorkflowTrackingID);
            Assert.NotEqual(first.ProcessID, second.ProcessID);
        }

        [Fact]
        public void TrackStatusGivesTheProcessStatus()
        {
            string trackingId = Start("Tracked");
            WorkStatus status = Track(trackingId);
            Assert.Equal(trackingId, status.WorkflowTrackingID);
            Assert.NotEmpty(status.StatusItems);
            // A When equal to default(DateTime) would mean the timestamp was lost between service
            // and client.
            Assert.All(status.StatusItems, item => Assert.NotEqual(default(DateTime), item.When));
            // The client types' ToString names their fields, e.g. "WorkflowTrackingID: " followed
            // by the ID.
            Assert.Contains("WorkflowTrackingID: " + trackingId, status.ToString());
            Assert.Contains("EventType: ", status.StatusItems[0].ToString());
        }

        [Fact]
        public void GetCurrentWorkflowTasksListsTheOpenTask()
        {
            string trackingId = Start("Approve invoice");
            WorkflowTaskResult[] tasks = (WorkflowTaskResult[])Run(new GetCurrentWorkflowTasksComponent { Url = Value(ServiceUrl), workflowTrackingId = Value(trackingId) });
            // Assert.Single fails unless exactly one task is open, and returns that task, whose
            // name must be the subject.
            Assert.Equal("Approve invoice", Assert.Single(tasks).ComponentName);

            string[] ids = (string[])Run(new GetCurrentWorkflowTaskIDsComponent { Url = Value(ServiceUrl), workflowTrackingId = Value(trackingId) });
            // The IDs step must give the same IDs, in the same order, as the full task list.
            Assert.Equal(tasks.Select(task => task.WorkflowTaskID), ids);
        }

        [Fact]
        public void CheckAutoStartWritesFalseWhenAutoStartIsOff()
        {
            Assert.Equal(false, Run(new CheckAutoStartComponent { Url = Value(ServiceUrl) }));
        }

        [Fact]
        public void CheckTimeoutsAndEscalationsEscalatesTheOpenTask()
        {
            string trackingId = Start("Escalate me");
            // True means some open task was escalated; the first escalation of the new task
            // carries sequence number 1.
            Assert.Equal(true, Run(new CheckTimeoutsAndEscalationsComponent { Url = Value(ServiceUrl) }));
            Assert.Contains(Track(trackingId).StatusItems, item => item.EventType == "Escalation" && item.EscalationSequenceNumber == 1);
        }

        [Fact]
        public void NullReplyIsRefusedUnlessAllowed()
        {
            // An unknown tracking ID makes the service answer with null.
            TrackStatusComponent step = new TrackStatusComponent { Url = Value(ServiceUrl), workflowTrackingId = Value("unknown") };
            ProcessData data = new ProcessData();
            // Preset so the variable exists and its survival can be checked. step.Run is called
            // directly because the Run helper would declare the output again and wipe the preset
            // value.
            data[step.Result] = "before";
            Assert.Equal("Null return is not allowed", Assert.Throws<Exception>(() => step.Run(data)).Message);

            step.CanReturnNull = true;
            // With CanReturnNull the null reply is accepted, and the variable keeps its old value
            // instead of being set to null.
            step.Run(data);
            Assert.Equal("before", data[step.Result]);
        }

        [Theory]
        [InlineData(typeof(ExecuteComponent), "v_betreff")]
        [InlineData(typeof(ExecuteAndReturnPIDComponent), "v_betreff")]
        [InlineData(typeof(TrackStatusComponent), "workflowTrackingId")]
        [InlineData(typeof(GetCurrentWorkflowTasksComponent), "workflowTrackingId")]
        [InlineData(typeof(GetCurrentWorkflowTaskIDsComponent), "workflowTrackingId")]
        public void InputUsageDecidesValidationAndWhatIsSent(Type type, string input)
        {
            AbstractSinglePathProcessComponent step = NewStep(type);
            // A new step defaults to Optional and has an empty input, since NewStep sets only Url.
            Assert.Equal(WebParamUsageType.Optional, Get(step, "Usage_Input_" + input));
            Set(step, "Usage_Input_" + input, WebParamUsageType.MustBeFilledIn);
            // MustBeFilledIn turns the empty input into an error, so validation fails with that
            // one reason.
            Assert.False(step.IsValid());
            Assert.Equal(new[] { "'" + input + "' must be filled in" }, Reasons(step));

            Set(step, "Usage_Input_" + input, WebParamUsageType.Optional);
            // Optional still validates but leaves a warning-level reason, which IsValid does not
            // count as a failure.
            Assert.True(step.IsValid());
            Assert.Equal(new[] { "'" + input + "' is empty" }, Reasons(step));

            Set(step, "Usage_Input_" + input, WebParamUsageType.Ignore);
            // Ignore drops the input from validation altogether.
            Assert.True(step.IsValid());
            Assert.Empty(Reasons(step));

            // The ignored input is sent as null: a query finds no process, a start gets no subject.
            string trackingId = Start("Ignored input");
            // The input now holds a real tracking ID, yet Ignore makes the step send null instead.
            Set(step, input, Value(trackingId));
            if (input == "workflowTrackingId")
            {
                // For query steps the null ID matches no process, so the reply is null and the
                // step refuses it.
                Assert.Equal("Null return is not allowed", Assert.Throws<Exception>(() => Run(step)).Message);
            }
            else
            {
                // For start steps a new process is created, and its status must not mention the ID
                // that was set, which shows no subject was sent.
                object result = Run(step);
                // Execute returns the tracking ID as a string and ExecuteAndReturnPID returns it
                // inside a TrackingIDAndProcessID, hence the two ways of reading it.
                WorkStatus status = Track(result as string ?? ((TrackingIDAndProcessID)result).WorkflowTrackingID);
                Assert.DoesNotContain(status.StatusItems, item => item.Description.Contains(trackingId));
            }
        }

        [Theory]
        [MemberData(nameof(AllSteps))]
        public void ValidationNeedsUrlResultAndCertificateFindValue(Type type)
        {
            AbstractSinglePathProcessComponent step = (AbstractSinglePathProcessComponent)Activator.CreateInstance(type);
            // With no Url every step type is invalid.
            Assert.False(step.IsValid());
            Assert.Contains("'Url' must be filled in", Reasons(step));

            Set(step, "Url", Value(ServiceUrl));
            Assert.True(step.IsValid());
            // An empty Result name is an error. So is using a client certificate without a
            // FindValue, and setting FindValue clears that reason.
            Set(step, "Result", "");
            Assert.False(step.IsValid());
            Assert.Contains("'Result' must be filled in", Reasons(step));
            Set(step, "Result", "Out");

            Set(step, "UseClientCertificate", true);
            Assert.False(step.IsValid());
            Assert.Contains("Client Certificate not set", Reasons(step));
            Set(step, "FindValue", Value("CN=client"));
            Assert.True(step.IsValid());
            Assert.DoesNotContain("Client Certificate not set", Reasons(step));
        }

        [Theory]
        [MemberData(nameof(AllSteps))]
        public void StoredStepLoadsWithItsSettings(Type type)
        {
            AbstractSinglePathProcessComponent step = NewStep(type);
            // DeclaredOnly keeps just the settings the step class adds itself, leaving out
            // base-class members such as IsDebugEnabled and InvalidReasons.
            PropertyInfo[] settings = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (PropertyInfo setting in settings)
            {
                object value = Get(step, setting.Name);
                // Each setting gets a value unlike its default so that one left out of storage
                // would show up. For example, a Usage_Input_ property at Optional becomes
                // MustBeFilledIn, the first enum value that differs.
                if (setting.PropertyType.IsEnum)
                {
                    value = Enum.GetValues(setting.PropertyType).Cast<object>().First(other => !other.Equals(value));
                }
                else if (setting.PropertyType == typeof(bool))
                {
                    value = !(bool)value;
                }
                else
                {
                    // Strings are taken to be the Result name and get "Out". Any other type is
                    // assumed to be a variable-or-value setting and gets a fixed value named after
                    // it, e.g. "Timeout value".
                    value = setting.PropertyType == typeof(string) ? (object)"Out" : Value(setting.Name + " value");
                }
                Set(step, setting.Name, value);
            }
            ObjectWriteStream saved = new ObjectWriteStream();
            step.WriteToStream(saved);
            AbstractSinglePathProcessComponent loaded = (AbstractSinglePathProcessComponent)Activator.CreateInstance(type);
            loaded.ReadFromStream(new ObjectReadStream(saved));
            foreach (PropertyInfo setting in settings)
            {
                // Compared through Shown, since the loaded settings are new objects.
                Assert.Equal(Shown(Get(step, setting.Name)), Shown(Get(loaded, setting.Name)));
            }

            // A stream of an older save holds only the keys that are read unconditionally.
            ObjectWriteStream older = new ObjectWriteStream();
            // Keys are the setting names with a leading underscore.
            older.AddValue("_Url", Value(ServiceUrl));
            older.AddValue("_Timeout", Value(1000));
            older.AddValue("_Result", "Out");
            loaded = (AbstractSinglePathProcessComponent)Activator.CreateInstance(type);
            loaded.ReadFromStream(new ObjectReadStream(older));
            AbstractSinglePathProcessComponent fresh = (AbstractSinglePathProcessComponent)Activator.CreateInstance(type);
            // Every setting the old stream lacks must keep the default of a freshly made step.
            foreach (PropertyInfo setting in settings.Where(setting => setting.Name != "Url" && setting.Name != "Timeout" && setting.Name != "Result"))
            {
                Assert.Equal(Shown(Get(fresh, setting.Name)), Shown(Get(loaded, setting.Name)));
            }
            Assert.Equal("Out", Get(loaded, "Result"));
            Assert.Equal(1000, ((VariableOrValueDataType)Get(loaded, "Timeout")).DefaultValue);
        }

        private static object Shown(object setting)
        {
            // VariableOrValueDataType has no value equality, so it is compared by what it holds:
            // Value("x") gives "x|" and Variable("token") gives "|token". Other settings are
            // compared as they are.
            VariableOrValueDataType variableOrValue = setting as VariableOrValueDataType;
            return variableOrValue == null ? setting : variableOrValue.DefaultValue + "|" + variableOrValue.VariableName;
        }

        [Theory]
        [InlineData(typeof(ExecuteComponent), typeof(string), false)]
        [InlineData(typeof(ExecuteAndReturnPIDComponent), typeof(TrackingIDAndProcessID), false)]
        [InlineData(typeof(TrackStatusComponent), typeof(WorkStatus), false)]
        [InlineData(typeof(GetCurrentWorkflowTasksComponent), typeof(WorkflowTaskResult), true)]
        [InlineData(typeof(GetCurrentWorkflowTaskIDsComponent), typeof(string), true)]
        [InlineData(typeof(CheckAutoStartComponent), typeof(bool), false)]
        [InlineData(typeof(CheckTimeoutsAndEscalationsComponent), typeof(bool), false)]
        public void OutputIsDeclaredWithItsType(Type type, Type resultType, bool isArray)
        {
            AbstractSinglePathProcessComponent step = NewStep(type);
            Set(step, "Result", "Out");
            // With CanReturnNull set, the output must be declared as allowed to be null.
            Set(step, "CanReturnNull", true);
            // Exactly one output is declared, named by Result and typed by the reply, and marked
            // as an array only for the two task queries.
            DataDefinition definition = Assert.Single(((ISinglePathDataAdded)step).GetAddedData());
            Assert.Equal(new object[] { "Out", resultType, isArray, true },
                new object[] { definition.Name, definition.Type, definition.IsArray, definition.CanBeNull });

            // The engine gives the variable its first value through the data handler of its type.
            ProcessData data = new ProcessData();
            data.Declare(definition);
            // Only the reply types in the client's namespace have data handlers; string and bool
            // do not, so they start as null. For GetCurrentWorkflowTasks the starting value is a
            // WorkflowTaskResult[].
            bool handled = resultType.Namespace == typeof(WorkStatus).Namespace;
            Assert.Equal(handled ? (isArray ? resultType.MakeArrayType() : resultType) : null, data["Out"]?.GetType());

            // With no Result name, no output is declared at all.
            Set(step, "Result", "");
            Assert.Empty(((ISinglePathDataAdded)step).GetAddedData());
        }

        [Theory]
        [MemberData(nameof(AllSteps))]
        public void MissingClientCertificateStopsTheCall(Type type)
        {
            AbstractSinglePathProcessComponent step = NewStep(type);
            Set(step, "UseClientCertificate", true);
            Set(step, "FindType", X509FindType.FindBySubjectName);
            // A subject holding a new GUID cannot match any installed certificate, so the lookup
            // finds nothing.
            Set(step, "FindValue", Value("no such certificate " + Guid.NewGuid()));
            // The step throws a plain Exception with this exact message.
            Assert.Equal("Client Certificate is not found!", Assert.Throws<Exception>(() => Run(step)).Message);
        }

        [Theory]
        [MemberData(nameof(AllSteps))]
        public void SecurityTokenFromVariableStillReachesTheService(Type type)
        {
            AbstractSinglePathProcessComponent step = NewStep(type);
            // Steps with no input are left as they are. The others get the tracking ID of a real
            // process, so query steps receive a non-null reply.
            PropertyInfo input = type.GetProperty("v_betreff") ?? type.GetProperty("workflowTrackingId");
            if (input != null)
            {
                Set(step, input.Name, Value(Start("Secured")));
            }
            // The token comes from a process variable, so the step must read it from the data at
            // run time rather than from a stored value.
            Set(step, "SecurityToken", Variable("token"));
            ProcessData data = new ProcessData();
            data["token"] = new ProxySecurityToken { UserName = "workflow", Password = "secret" };
            object before = null;
            foreach (DataDefinition definition in ((ISinglePathDataAdded)step).GetAddedData())
            {
                data.Declare(definition);
                // Keeps the output's starting value so the check below can tell a written reply
                // apart from it.
                before = data[definition.Name];
            }
            step.Run(data);
            Assert.NotNull(data[(string)Get(step, "Result")]);
            // A reply that is the same object as the starting value would mean Run left the output
            // untouched.
            Assert.NotSame(before, data[(string)Get(step, "Result")]);
        }
    }
}
