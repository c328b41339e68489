// Stand-in for the fax server's MiddleMan receiver and its recovery reader (COM classes over MSMQ queues);
// not the real thing. 018 creates them by type name instead of through COM activation. Each queue is a
// folder under the MidManDir of the property bag (see PropertyHolder): the queues <qname_base>0 ..
// <qname_base><NumQueues - 1>, and the recovery queue <qname_base>_recovery. A message is one *.xml
// file (see QueueMessage); oldest files are read first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LANDETRO.ML.MiddleMan;

namespace MiddleMan.StandIn
{
    /// <summary>
    /// Reads the main queues: StartWaitOnQueue waits for a file that no unfinished transaction holds.
    /// A message aborted with action 1 goes to the recovery queue when recovery_enable is set.
    /// </summary>
    public class MiddleManRx : IMiddleManRx
    {
        private const string PROP_NOOFQUEUES = "http://middleman/NumQueues";
        private const string PROP_QNAMEBASE = "http://middleman/qname_base";
        private const string PROP_RECOVERYENABLED = "http://middleman/recovery_enable";
        private const int POLL_MILLISECONDS = 500;

        private readonly ManualResetEvent m_stop = new ManualResetEvent(false);
        private readonly HashSet<string> m_inTransaction = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private string[] m_queues = new string[0];
        private string m_recoveryDir;

        public void Init(IPropertyBag pBag)
        {
            PropertyHolder bag = (PropertyHolder)pBag;
            string dir = bag.MidManDir();
            string qname = Convert.ToString(bag.Read(PROP_QNAMEBASE));
            int count = Convert.ToInt32(bag.Read(PROP_NOOFQUEUES) ?? 1);

            m_queues = Enumerable.Range(0, count).Select(i => Path.Combine(dir, qname + i)).ToArray();
            foreach (string queue in m_queues)
                Directory.CreateDirectory(queue);

            if (Convert.ToBoolean(bag.Read(PROP_RECOVERYENABLED) ?? false))
                m_recoveryDir = Directory.CreateDirectory(MiddleManRxRecovery.RecoveryQueue(dir, qname)).FullName;
            m_stop.Reset();
        }

        public IMiddleManRxMessage StartWaitOnQueue()
        {
            while (!m_stop.WaitOne(0))
            {
                lock (m_inTransaction)
                {
                    string file = m_queues.SelectMany(q => new DirectoryInfo(q).GetFiles("*.xml"))
                        .Where(f => !m_inTransaction.Contains(f.FullName))
                        .OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name, StringComparer.Ordinal)
                        .Select(f => f.FullName).FirstOrDefault();
                    if (file != null)
                    {
                        m_inTransaction.Add(file);
                        return new QueueMessage(file, m_recoveryDir, Release);
                    }
                }
                m_stop.WaitOne(POLL_MILLISECONDS);
            }
            return null;
        }

        public void StopWaitOnQueue()
        {
            m_stop.Set();
        }

        public void Uninit()
        {
            m_stop.Set();
        }

        private void Release(string file)
        {
            lock (m_inTransaction)
            {
                m_inTransaction.Remove(file);
            }
        }
    }

    /// <summary>
    /// Walks the recovery queue: Reset takes the files there now, GetNext hands them out one by one
    /// and returns null after the last. Committing deletes a message; aborting leaves it in the
    /// recovery queue for the next walk.
    /// </summary>
    public class MiddleManRxRecovery : IMiddleManRxRecovery
    {
        private const string PROP_QNAMEBASE = "http://middleman/qname_base";

        private string m_recoveryDir;
        private Queue<string> m_pending = new Queue<string>();

        /// <summary>
        /// The recovery queue folder of the queues named qnameBase under the MiddleMan folder.
        /// </summary>
        internal static string RecoveryQueue(string midManDir, string qnameBase)
        {
            return Path.Combine(midManDir, qnameBase + "_recovery");
        }

        public void Init(IPropertyBag pBag)
        {
            PropertyHolder bag = (PropertyHolder)pBag;
            m_recoveryDir = Directory.CreateDirectory(RecoveryQueue(bag.MidManDir(), Convert.ToString(bag.Read(PROP_QNAMEBASE)))).FullName;
        }

        public IMiddleManRxMessage GetNext()
        {
            while (m_pending.Count > 0)
            {
                string file = m_pending.Dequeue();
                if (File.Exists(file))
                    return new QueueMessage(file, null, null);
            }
            return null;
        }

        public void Reset()
        {
            m_pending = new Queue<string>(new DirectoryInfo(m_recoveryDir).GetFiles("*.xml")
                .OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name, StringComparer.Ordinal).Select(f => f.FullName));
        }

        public void Uninit()
        {
            m_pending.Clear();
        }
    }
}
