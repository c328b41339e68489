using System.Timers;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{ 
    /// <summary>
    /// A callback with no arguments.
    /// </summary>
    public delegate void SimpleCB();

    /// <summary>
    /// Raises Alarm repeatedly between Start and Stop.
    /// </summary>
    internal interface IScheduler
    {
        void Start();
        void Stop();

        event SimpleCB Alarm;
    }

}
