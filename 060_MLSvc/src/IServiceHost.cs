namespace ML.Svc
{
    /// <summary>
    /// The attendant that loads the plug-ins; each plug-in gets it in <see cref="IServicePlugin.Init"/>.
    /// </summary>
    public interface IServiceHost
    {
    }
}
