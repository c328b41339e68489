using System;

namespace SchedulingFramework.Interfaces
{
    /// <summary>
    /// NextRun is null when no further run exists.
    /// </summary>
    public interface ITrigger
    {
        Guid ID { get; set; }

        DateTime? NextRun { get; }

        IJob Job { get; set; }

        void CalculateNextRun();

        bool Run();
    }
}
