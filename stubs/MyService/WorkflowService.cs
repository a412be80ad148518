// Stand-in for the published email workflow behind MyService.asmx: the seven operations that
// the client in src/MyService.Designer.cs calls, answered from processes kept in memory.
using System.ServiceModel;
using System.Xml.Serialization;

namespace MyServiceStandIn;

[ServiceContract(Namespace = Ns)]
public class WorkflowService
{
    public const string Ns = "www.altiris.com";

    private readonly bool autoStart;
    private readonly Dictionary<string, Process> processes = new();
    private int lastProcessId;

    public WorkflowService(bool autoStart) => this.autoStart = autoStart;

    [OperationContract(Action = Ns + "/Execute")]
    public string Execute(string v_betreff) => Start(v_betreff).WorkflowTrackingID;

    [OperationContract(Action = Ns + "/ExecuteAndReturnPID")]
    public TrackingIDAndProcessID ExecuteAndReturnPID(string v_betreff)
    {
        var process = Start(v_betreff);
        return new TrackingIDAndProcessID { WorkflowTrackingID = process.WorkflowTrackingID, ProcessID = process.ProcessID };
    }

    [OperationContract(Action = Ns + "/TrackStatus")]
    public WorkStatus TrackStatus(string workflowTrackingId)
    {
        lock (processes)
        {
            var process = Find(workflowTrackingId);
            return process == null ? null : new WorkStatus { WorkflowTrackingID = process.WorkflowTrackingID, StatusItems = process.Items.ToArray() };
        }
    }

    [OperationContract(Action = Ns + "/GetCurrentWorkflowTasks")]
    public WorkflowTaskResult[] GetCurrentWorkflowTasks(string workflowTrackingId)
    {
        lock (processes)
        {
            return Find(workflowTrackingId)?.Tasks.ToArray();
        }
    }

    [OperationContract(Action = Ns + "/GetCurrentWorkflowTaskIDs")]
    public string[] GetCurrentWorkflowTaskIDs(string workflowTrackingId) =>
        GetCurrentWorkflowTasks(workflowTrackingId)?.Select(task => task.WorkflowTaskID).ToArray();

    [OperationContract(Action = Ns + "/CheckTimeoutsAndEscalations")]
    public bool CheckTimeoutsAndEscalations()
    {
        lock (processes)
        {
            bool escalated = false;
            foreach (var process in processes.Values)
            {
                foreach (var task in process.Tasks)
                {
                    int sequence = process.Items.Count(item => item.WorkflowTaskID == task.WorkflowTaskID && item.EventType == "Escalation") + 1;
                    process.Items.Add(Item(task, "Escalation", $"Task '{task.ComponentName}' escalated", sequence));
                    escalated = true;
                }
            }
            return escalated;
        }
    }

    [OperationContract(Action = Ns + "/CheckAutoStart")]
    public bool CheckAutoStart()
    {
        if (autoStart)
        {
            Start("");
        }
        return autoStart;
    }

    private Process Find(string workflowTrackingId) =>
        workflowTrackingId != null && processes.TryGetValue(workflowTrackingId, out var process) ? process : null;

    private Process Start(string subject)
    {
        lock (processes)
        {
            var process = new Process { WorkflowTrackingID = Guid.NewGuid().ToString(), ProcessID = (++lastProcessId).ToString() };
            var task = new WorkflowTaskResult
            {
                WorkflowTaskID = Guid.NewGuid().ToString(),
                WebServiceName = "email_modul_2",
                ComponentClassName = "EmailTaskComponent",
                ComponentName = subject,
            };
            process.Items.Add(new WorkStatusItem { EventType = "Started", Description = $"Process {process.ProcessID} started: {subject}", When = DateTime.Now });
            process.Tasks.Add(task);
            process.Items.Add(Item(task, "TaskOpened", $"Task '{subject}' opened", 0));
            processes[process.WorkflowTrackingID] = process;
            return process;
        }
    }

    private static WorkStatusItem Item(WorkflowTaskResult task, string eventType, string description, int escalation) => new()
    {
        WorkflowTaskID = task.WorkflowTaskID,
        ComponentName = task.ComponentName,
        ComponentDescription = task.ComponentClassName,
        ComponentID = task.WorkflowTaskID,
        EventType = eventType,
        Description = description,
        EscalationSequenceNumber = escalation,
        When = DateTime.Now,
    };

    private class Process
    {
        public string WorkflowTrackingID;
        public string ProcessID;
        public readonly List<WorkStatusItem> Items = new();
        public readonly List<WorkflowTaskResult> Tasks = new();
    }
}

[XmlType(Namespace = WorkflowService.Ns)]
public class TrackingIDAndProcessID
{
    public string WorkflowTrackingID { get; set; }
    public string ProcessID { get; set; }
}

[XmlType(Namespace = WorkflowService.Ns)]
public class WorkStatus
{
    public string WorkflowTrackingID { get; set; }
    public WorkStatusItem[] StatusItems { get; set; }
}

[XmlType(Namespace = WorkflowService.Ns)]
public class WorkStatusItem
{
    public string WorkflowTaskID { get; set; }
    public string ComponentName { get; set; }
    public string ComponentDescription { get; set; }
    public string ComponentID { get; set; }
    public string EventType { get; set; }
    public string Description { get; set; }
    public int EscalationSequenceNumber { get; set; }
    public string FinishPath { get; set; }
    public DateTime When { get; set; }
}

[XmlType(Namespace = WorkflowService.Ns)]
public class WorkflowTaskResult
{
    public string WorkflowTaskID { get; set; }
    public string WebServiceName { get; set; }
    public string ComponentClassName { get; set; }
    public string ComponentName { get; set; }
}
