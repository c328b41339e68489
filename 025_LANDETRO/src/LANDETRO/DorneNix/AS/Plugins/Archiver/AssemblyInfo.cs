using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LANDETRO.DorneNix.AS.Plugins.Archiver;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("FM.AS.Plugins.Archiver")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Corp")]
[assembly: AssemblyProduct("FM.AS.Plugins.Archiver")]
[assembly: AssemblyCopyright("Copyright ©  2011")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(true)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("a7dc4834-2256-4deb-b869-253fcaafeb59")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{
    class PluginFactory
    {
        public virtual IArchiver ArchiveFactory()
        {
            return new Archiver(new DataLayer.ConnectionManager());
        }
        public virtual IProcessor ProcessorFactory()
        {
            return new Processor();
        }
        public virtual ICollector CollectorFactory()
        {
            return new Collector(LANDETRO.DorneNix.Common.FMDirectory.ArchiveCacheDirectory, new FilePickUpScheduler(5000));
        }
    }
    public class PluginMain
    : MarshalByRefObject, ML.Svc.IServicePlugin, IDisposable
    {
        ML.Svc.IServiceHost _host;
        ICollector _collector;
        IProcessor _processor;
        IArchiver _archiver;
        PluginFactory _factory = new PluginFactory();

        public void InjectPluginFactory(object Temp)
        {
            _factory = (PluginFactory)Temp;
        }
        public bool Init(ML.Svc.IServiceHost host)
        {
            Other.Logger.Instance.Info("ArchivePlugin::Init");
            bool result = true;
            _host = host;
            try
            {
                _archiver = _factory.ArchiveFactory();
                _processor = _factory.ProcessorFactory();
                _collector = _factory.CollectorFactory();
                _processor.ProcessedItem += _archiver.Archive;
                _collector.OnFileDetected += _processor.Process;
                _collector.OnReconnection += _archiver.Reconnect;
            }
            catch (Exception e)
            {
                LANDETRO.DorneNix.AS.Plugins.Archiver.Other.Logger.Instance.Error("ArchivePlugin::Init: failed to create object(s).", e);
                if (_archiver != null)
                {
                    _archiver.Dispose();
                }
                result = false;
            }
            return result;
        }
        public bool Start()
        {
            Other.Logger.Instance.Info("ArchivePlugin::Start");
            bool result = true;
            try
            {
                _collector.GetSechduler().Start();
            }
            catch (Exception e)
            {
                LANDETRO.DorneNix.AS.Plugins.Archiver.Other.Logger.Instance.Error("ArchivePlugin::Start::Exception:", e);
                result = false;
            }
            return result;
        }
        public void Stop()
        {
            Other.Logger.Instance.Info("ArchivePlugin::Stop");

            _collector.GetSechduler().Stop();
        }
        public string GetPluginName()
        {
            return "DorneNix Archiver Plugin";
        }
        public override object InitializeLifetimeService()
        {
            return null;
        }
        ~PluginMain()
        {
            this.Dispose(true);
        }
        private bool _disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    if (_collector != null) _collector.Dispose();
                    if (_archiver != null) _archiver.Dispose();
                }
                _disposedValue = true;
            }
        }
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
