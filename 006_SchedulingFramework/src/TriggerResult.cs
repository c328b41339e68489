using System;

namespace SchedulingFramework
{
    /// <summary>
    /// Holds the outcome of a single trigger run, keyed by trigger ID.
    /// </summary>
    public class TriggerResult
    {
        public TriggerResult(Guid triggerID, bool success)
        {
            this.TriggerID = triggerID;
            this.Success = success;
        }

        public Guid TriggerID { get; private set; }
        public bool Success { get; private set; }
    }
}
