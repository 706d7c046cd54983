namespace ElteLix.ManagedPrintServices.Client.Agent.Common.TaskActions
{
    /// <summary>
    /// Marks the task actions that discover or collect devices.
    /// </summary>
    public interface IDeviceTaskAction
    {
    }
}
