namespace ML.Svc
{
    /// <summary>
    /// A plug-in of the attendant, created from the assembly that an enabled entry of asettings.xml
    /// names.
    /// </summary>
    public interface IServicePlugin
    {
        /// <summary>
        /// Prepares the plug-in; the attendant starts it only when this returns true.
        /// </summary>
        /// <param name="host">The attendant that loaded the plug-in.</param>
        bool Init(IServiceHost host);

        /// <summary>
        /// Starts the plug-in's work.
        /// </summary>
        bool Start();

        /// <summary>
        /// Stops the plug-in's work when the attendant shuts down.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets the name the plug-in is known by.
        /// </summary>
        string GetPluginName();
    }
}
