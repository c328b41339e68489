namespace SchedulingFramework.Interfaces
{
    /// <summary>
    /// Work performed when a trigger fires, with the result reported as a bool.
    /// </summary>
    public interface ITriggerAction
    {
        ITrigger Trigger { get; set; }

        bool Execute();
    }
}
