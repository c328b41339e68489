using System;
using System.Linq;
using System.Reflection;

namespace ML.Svc.Attendant
{
    /// <summary>
    /// Creates a plug-in inside the plug-in's own AppDomain.
    /// </summary>
    public class PluginLoader : MarshalByRefObject
    {
        /// <summary>
        /// Creates the public class of the assembly that implements <see cref="IServicePlugin"/>.
        /// </summary>
        /// <param name="assemblyFile">The plug-in's assembly file.</param>
        public IServicePlugin Create(string assemblyFile)
        {
            Type type = Assembly.LoadFrom(assemblyFile).GetExportedTypes().First(t => typeof(IServicePlugin).IsAssignableFrom(t));
            return (IServicePlugin)Activator.CreateInstance(type);
        }
    }
}
