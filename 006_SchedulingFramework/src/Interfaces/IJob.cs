using System;
using System.Collections.Generic;

namespace SchedulingFramework.Interfaces
{
    /// <summary>
    /// A named unit of work driven by its triggers. CalculateNextRun has to be called before Run so
    /// the right triggers fire.
    /// </summary>
    public interface IJob
    {
        Guid ID { get; }

        string Name { get; set; }

        DateTime? PreviousTrigger { get; }

        DateTime? NextTrigger { get; }

        JobStatus Status { get; }

        void Run();

        void CalculateNextRun();

        void AddTrigger(ITrigger trigger);

        bool RemoveTrigger(ITrigger trigger);

        IList<ITrigger> GetAllTriggers();

        ITrigger GetTrigger(Guid id);
    }
}
