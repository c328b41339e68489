using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;

namespace LANDETRO.DorneNix.WCF.ReportScheduler.Service
{
    /// <summary>
    /// A connection string whose connections do not enlist in an ambient transaction. Under Mono a
    /// WCF call leaves a completed TransactionScope on its pool thread, and a report job that later
    /// runs on that thread would otherwise fail to open its connection. Everything else is the
    /// wrapped connection string's.
    /// </summary>
    internal class NotEnlistedConnectionString : IConnectionString
    {
        private readonly IConnectionString _inner;

        public NotEnlistedConnectionString(IConnectionString inner)
        {
            _inner = inner;
        }

        public EnumDataStoreType DataStoreType { get { return _inner.DataStoreType; } }

        public string ConnectionString { get { return _inner.ConnectionString + ";Enlist=false"; } }

        public string URI { get { return _inner.URI; } set { _inner.URI = value; } }

        public string Password { get { return _inner.Password; } set { _inner.Password = value; } }

        public string Database { get { return _inner.Database; } set { _inner.Database = value; } }

        public string UserName { get { return _inner.UserName; } set { _inner.UserName = value; } }

        public bool Locked { get { return _inner.Locked; } set { _inner.Locked = value; } }

        public int NextWarningSize { get { return _inner.NextWarningSize; } set { _inner.NextWarningSize = value; } }

        public bool Parse(string connectionstring)
        {
            return _inner.Parse(connectionstring);
        }
    }
}
