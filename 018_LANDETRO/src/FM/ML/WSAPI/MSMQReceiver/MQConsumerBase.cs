using System;
using System.Collections.Generic;
using System.Linq;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.Common.Logging;
using System.Threading;
using System.Runtime.InteropServices;

/*
The consumer is a extremely simple re-implementation of LANDETRO MiddleMan C++ component.
Cpp MultithreadedInstance (LANDETRO.ML.MiddleMan).dll it is virtually the same code.
The consumer implementation loads the same library. C# wise it is not very elegant but the code follows the same patten as the MiddleMan C++ port (so it is much easier to debug) 
Not all the Functionality is reproduced in here, only what it is needed to work.
Can be expanded if needed.
*/

namespace LANDETRO.FM.ML.WSAPI.MSMQReceiver
{
    /// <summary>
    /// Base for queue consumers: one listener thread pulls messages from the main queue and hands
    /// each to a pool thread, while a pool worker drains the recovery queue once at start when
    /// recovery is enabled. Subclasses only decode the property dictionary and say whether it was
    /// handled.
    /// </summary>
    public abstract class MQConsumerBase
    {
        //static members
        protected static ILogger _log = LogManager.GetLogger("WSAPI_DB");


        //consts
        //commands
        private const string PROP_REGROOT = "http://middleman/Regroot";
        private const string PROP_MIDMANDIR = "http://middleman/MidManDir";
        private const string PROP_RXLOGS = "http://middleman/RxLogs";
        private const string PROP_RECOVERYLOGS = "http://middleman/RecoveryLogs";
        private const string PROP_NOOFQUEUES = "http://middleman/NumQueues";
        private const string PROP_QNAMEBASE = "http://middleman/qname_base";
        private const string PROP_RECOVERYENABLED = "http://middleman/recovery_enable";
        private const string PROP_QNAMERECOVERY = "http://middleman/qname_recovery";
        private const string PROP_USEBASEREGROOT = "http://middleman/UseBaseRegRoot";
        /// <summary>
        /// Holds the same key as PROP_QNAMERECOVERY; neither is written to a bag here.
        /// </summary>
        private const string PROP_QNAME_RECOVERY = "http://middleman/qname_recovery";



        //internal data
        private Thread m_ListenThread;
        /// <summary>
        /// Created in Start, so a Stop before a successful Start finds it null and skips shutdown.
        /// </summary>
        protected ManualResetEvent m_StopEvent;

        LANDETRO.ML.MiddleMan.IMiddleManRx m_middleman;
        LANDETRO.ML.MiddleMan.IMiddleManRxRecovery m_middlemanRecovery;
        string m_queuenamebase;
        string m_rxlogsname;
        bool m_recoveryenabled;
        int m_nosqueues;

        /// <summary>
        /// Starts at 1 so Stop can release its own share with Signal and then wait for the
        /// in-flight workers to reach zero.
        /// </summary>
        CountdownEvent m_CountDownWorkerThreads;

       


        internal static class NativeMethods
        {
            [DllImport("propHold.dll")]
            public static extern uint CreatePropertyHolder(out LANDETRO.ML.MiddleMan.IPropertyBag pbag);
        }


        //the following method is virtual as each of the consumer implementation should decode the message its own 
        //this behaviour is very similar to MS RPC Function pointer which were doen by the c++ code. 
        protected abstract bool processReceivedPropertyBagMsg(IDictionary<string, object> messagecontents);


        


        /// <summary>
        /// The queue name base and log name are passed to the COM component as they are; NosQueues
        /// is written as the queue count for the main reader only.
        /// </summary>
        protected MQConsumerBase(string QueueNameBase, string rxLogsName, int NosQueues, bool RecoveryEnabled)
        {
            m_queuenamebase = QueueNameBase;
            m_rxlogsname = rxLogsName;
            m_recoveryenabled = RecoveryEnabled;
            m_nosqueues = NosQueues;

        }


        /// <summary>
        /// Returns false without creating threads if the COM objects fail to initialise. Start is
        /// not guarded against a second call, which would replace the stop event and countdown.
        /// </summary>
        public bool Start()
        {
            _log.Info("Start MiddleMan Consumer");
            
            //get a handle to the middle man through c++ and enable logging, etc.
            if (!InitMiddleMan())
                return false;

            //create main thread stop events
            m_StopEvent = new ManualResetEvent(false);

            //create countdown variable
            m_CountDownWorkerThreads = new CountdownEvent(1);

            //if we have a recovery queue start a new thread to pull the items from there
            //we need to start this thread firsthand so we stop the leaking of items inside the queue (started before us)
            if (m_recoveryenabled)
                ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessMQFailedItems));


            //create the listening thread on the main queue
            m_ListenThread = new Thread(ProcessMQItemsThreadProc);
            // The recovery worker is queued before this thread starts, so on startup pending
            // recovery items compete with new arrivals rather than waiting behind them.
            m_ListenThread.Start();
            _log.Info("Main MQ fax pulling thread started");

            
            //everything succeed properly
            return true;
        }


        /// <summary>
        /// Shutdown order matters: signal stop, unblock the queue wait, join the listener, drain
        /// the workers, and only then call Uninit, so no worker is still using the COM objects.
        /// </summary>
        public void Stop()
        {
            _log.Info("Stop called.... shutting down");
           try
           { 
            if (m_StopEvent != null)
            {

                _log.Info("Signalling main thread to stop");
                m_StopEvent.Set();
           
                try
                {
                //the c++ port uses express to try to abort the COM Transaction blocked on getting next item from queue
                //lets see if we can just ignore this using my trick, StopWaitOnQueue by posting an empty message too all the used 
                //queues. This causes starwaiton queue to return NULL and setting the interface PTR to NULL
                 if (m_middleman != null)
                    m_middleman.StopWaitOnQueue();

                //kill and wait for the listening thread to stop 
                if (m_ListenThread != null)
                {
                    // Up to 5 seconds for the listener, then Abort; with StopWaitOnQueue it should
                    // normally return null well before that.
                    if (m_ListenThread.Join(5000) == true)
                        _log.Info("main thread succesfully stopped");
                    else
                    {
                        _log.Info("main thread did not terminate. Aborting thread");
                        m_ListenThread.Abort();
                    }
                }

                    //make sure and wait all sync threads are done
                    m_CountDownWorkerThreads.Signal();
                    // Waits at most 4 seconds for workers, then goes on to Uninit even if some are
                    // still running.
                    m_CountDownWorkerThreads.Wait(4000);


                    //Now is safe to unitialize the middle man and to close
                    m_middleman.Uninit();

                    //same for the recovery queue
                    if (m_middlemanRecovery != null)
                        m_middlemanRecovery.Uninit();

                                        
                    // Uninit is only reached when m_StopEvent exists; an exception anywhere above
                    // skips the later steps and is only logged.
                    m_ListenThread = null;
                _log.Info("MS Message Queue MiddleMan consumer stopped");

                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("Stop failed Exception: {0}", ex.Message);
                }
            }
            }
           catch (Exception ex)
           {
               _log.ErrorFormat("Stop failed outter Exception: {0}",ex.Message);
           }
        }


        /// <summary>
        /// Builds a property bag with the configuration and creates the main reader, plus the
        /// recovery reader when enabled. Any failure returns false and leaves whatever was already
        /// created in place.
        /// </summary>
        protected bool InitMiddleMan()
        {
                bool bRet = false;

            
                try
                {

                    _log.Info("Initializing MiddleMan...");

                    //Initialize the middle man object 
                    LANDETRO.ML.MiddleMan.IPropertyBag pbag;
                    // A nonzero return is treated as failure and pbag is not used.
                    pbag = (LANDETRO.ML.MiddleMan.IPropertyBag)Activator.CreateInstance(Type.GetType("MiddleMan.StandIn.PropertyHolder, MiddleMan.StandIn", true));
                    uint result = 0;
                    if (result != 0)
                     {
                        _log.ErrorFormat("Failed to create Receiver property bag, error: {0}", result);
                        return (false);
                    }

                    //now lets fill in the configuration information
                    object val1 = @"SOFTWARE\LANDETRO Fax & Voice\DorneNix\";
                    // Both bags get the same registry root and MidManDir; the recovery bag does
                    // not get the receive log name or queue count.
                    object val2 = @"wsapi";
                    object val3 = this.m_rxlogsname;
                    object val4 = this.m_nosqueues;
                    object val5 = this.m_queuenamebase;
                    object val6 = this.m_recoveryenabled;
                


                    pbag.Write(PROP_REGROOT, ref val1);
                    pbag.Write(PROP_MIDMANDIR, ref val2);
                    pbag.Write(PROP_RXLOGS, ref val3);
                    pbag.Write(PROP_NOOFQUEUES, ref val4);
                    pbag.Write(PROP_QNAMEBASE, ref val5);
                    pbag.Write(PROP_RECOVERYENABLED, ref val6);


                    //now lets initialize the main queue reader

                    //cast an instance 
                    m_middleman = (LANDETRO.ML.MiddleMan.IMiddleManRx)Activator.CreateInstance(Type.GetType("MiddleMan.StandIn.MiddleManRx, MiddleMan.StandIn", true));
                    m_middleman.Init(pbag);

                _log.Info("Initializializing MiddleMan... OK");

                    //if we have a recovery queue lets initialzie it aswell
                    if (m_recoveryenabled)
                    {

                        pbag = (LANDETRO.ML.MiddleMan.IPropertyBag)Activator.CreateInstance(Type.GetType("MiddleMan.StandIn.PropertyHolder, MiddleMan.StandIn", true));
                        if (result != 0)
                        {
                            _log.ErrorFormat("Failed to create Recovery property bag: {0}", result);
                            return (false);
                        }

                        // val3 is reused as the recovery log name; val1, val2 and val5 keep their
                        // main-bag values.
                        val3 = @"MMRecovery";

                        pbag.Write(PROP_REGROOT, ref val1);
                        pbag.Write(PROP_MIDMANDIR, ref val2);
                        pbag.Write(PROP_RECOVERYLOGS, ref val3);
                        pbag.Write(PROP_QNAMEBASE, ref val5);


                        m_middlemanRecovery = (LANDETRO.ML.MiddleMan.IMiddleManRxRecovery)Activator.CreateInstance(Type.GetType("MiddleMan.StandIn.MiddleManRxRecovery, MiddleMan.StandIn", true));
                        m_middlemanRecovery.Init(pbag);

                       _log.Info("Initializializing MiddleManRecovery... OK");
                    }

                    // Reached only when every COM call above returned without throwing.
                    bRet = true;

                }
                catch (COMException ex)
                {
                    _log.ErrorFormat("InitMiddleMan:: COMException: {0}", ex.Message);
                    bRet = false;
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("InitMiddleMan:: Exception: {0}", ex.Message);
                    bRet = false;
                }

                return bRet;
        }       

        /// <summary>
        /// Blocks in StartWaitOnQueue until a message arrives or StopWaitOnQueue makes it return
        /// null. Any exception ends the thread for good, and nothing restarts it.
        /// </summary>
        private void ProcessMQItemsThreadProc()
        {
            _log.Info("Starting ProcessMQItems Thread Proc");

            if (m_StopEvent != null)
            {
                while (m_StopEvent.WaitOne(0, false) == false)
                {
                    LANDETRO.ML.MiddleMan.IMiddleManRxMessage msg = null;
                    try
                    {
                         // Each message is processed on a pool thread, so messages can finish in
                         // any order and several can run at once.
                         msg = m_middleman.StartWaitOnQueue();

                         if (msg == null)
                         {
                             _log.Info("ProcessMQItemsThreadProc:: StopWaitOnQueue detected, returning");
                             break;
                         }

                        //the following code is implemented using deffered procedure calls (since there is no callback mechanism as inside MiddleMan MT)
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessRcvMessage), msg);

                    }
                    catch (COMException ex)
                    {
                        _log.ErrorFormat("ProcessMQItemsThreadProc:: COMException: {0}", ex.Message);
                        break;
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("ProcessMQItemsThreadProc:: Exception: {0}", ex.Message);
                        break;
                    }
                }
            }

            _log.Info("ProcessMQItemsThreadProc terminated");
        }

        /// <summary>
        /// Runs once per Start: Reset, then GetNext until it returns null, a stop is signalled or
        /// an exception occurs. Items arriving in the recovery queue afterwards are not seen until
        /// the next Start.
        /// </summary>
        protected void ProcessMQFailedItems(object state)
        {
            _log.Info("Processing Message Queue Failed Items");

            //Processes MMRecovery Queue And Gets all the removed messages back
            //NOTE this is a tricky part.
            //because if the MC is stopped and started again, we want ALL the pending items to be reevealuated again, even if we have tried to resend them already!
            //Even though the implementation calls "GetNext()" it actually resets to the first item.
            //NOTE: 
            //the IMiddleManRxRecovery::xxx_Next() background implementation will properly collapse messages that failed when recovery is enabled instead!
            //therefore the result of m_middlemanRecovery.GetNext() can be NULL because all the messages have been acknowledge or moved again to the main queue
            
            if (m_StopEvent != null)
            {
                try
                {

                    _log.Info("Resetting the recovery queue retriever");
                    //WARNING Reset must be called to restart the retrieving of items from the recovery queue
                    //It appears that this interface class tries consumes all the queue items by default until it is properyl reset
                    //WARNING 2: Recovery interface reset must be reprogrammed everytime we reach MC exhaustion to check if anything is there!
                    m_middlemanRecovery.Reset();

                    // Each message is processed inline on this thread, one at a time, unlike the
                    // main queue.
                    while (m_StopEvent.WaitOne(0, false) == false)
                    {
                        try
                        {
                            //the way GetNext is actually implemented means that messages that failed are automatically going to be re-added to the main local queue
                            //this why, every iteration needs to stop after we get nulls, because the GetNext does not work as a TRUE blocking queue.

                            LANDETRO.ML.MiddleMan.IMiddleManRxMessage msg = m_middlemanRecovery.GetNext();

                            if (msg == null)
                            {
                                _log.Info("ProcessMQFailedItems: No more items inside the recovery queue exiting...");
                                break;
                            }


                            _log.Info("ProcessMQFailedItems: Processing Message");
                            ProcessRcvMessage(msg);
                            _log.Info("ProcessMQFailedItems: Processing Message... DONE" );
                        }
                        catch (COMException ex)
                        {
                            _log.ErrorFormat("ProcessMQFailedItems COMException: {0}", ex.Message);
                            break;
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormat("ProcessMQFailedItems Exception: {0}", ex.Message);
                            break;
                        }
                
                    }
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("ProcessMQFailedItems General Exception: {0}", ex.Message);
                }
            }

          
        }

        //This is called after we get the main thread token
        private void ProcessRcvMessage(object msg)
        {

           
              //update the ongoing threads count down event
            if (!m_CountDownWorkerThreads.TryAddCount())
            {
                // TryAddCount fails once the count has reached zero, which happens after Stop's
                // Signal, so late messages are dropped here without any transaction call.
                _log.Error("ProcessRcvMessage failed adding sync count down event!");
                return;
            }

            try
            {
                _log.InfoFormat("ProcessRcvMessage on Thread {0}", Thread.CurrentThread.ManagedThreadId);

                // A stop seen here returns before ReceiveTransBegin, so neither commit nor abort
                // is called for this message.
                if (m_StopEvent.WaitOne(0, false))
                {
                    _log.Info("ProcessRcvMessage: stop signaled, exiting");
                    return;

                }


                LANDETRO.ML.MiddleMan.IMiddleManRxMessage messageprocssed = msg as LANDETRO.ML.MiddleMan.IMiddleManRxMessage;
                if (messageprocssed == null)
                {
                    _log.Error("Message is Null");
                    return;
                }

                try
                {
                    //Will always call this, what it does is start the COM Transaction, in case anything fails we need to abort the transaction to put the 
                    //message back in the inbox.
                    //if we got here the transaction was initialized ok
                    messageprocssed.ReceiveTransBegin();

                    //get an interface to the Property Bag
                    LANDETRO.ML.MiddleMan.IMiddleManPropertyBagEnum enumPropertyBag = messageprocssed as LANDETRO.ML.MiddleMan.IMiddleManPropertyBagEnum;

                    //reset the property bag content enumeration
                    enumPropertyBag.Reset();

                    // Keys are lowercased, so subclasses must match lowercase names. A repeated
                    // name makes Add throw, which sends the message into the exception path below.
                    Dictionary<string, object> receiveditems = new Dictionary<string, object>();

                    //start iterating all the items
                    while (m_StopEvent.WaitOne(0, false) == false)
                    {
                        string name = string.Empty;
                        object value;
                        
                        enumPropertyBag.Next(out name, out value);

                        //empty item finishes enumeration
                        if (name == string.Empty || name.Trim().Length == 0)
                            break;

                        //add the item to the items received dictionary
                        name = name.ToLowerInvariant();
                        receiveditems.Add(name, value);

                    }

                   
                    
                    
                    // A stop during enumeration aborts the transaction so the message is kept
                    // rather than half processed.
                    if (m_StopEvent.WaitOne(0, false))
                    {
                        _log.Info("ProcessRcvMessage: stop signaled, aborting message and terminating");
                        messageprocssed.ReceiveTransAbort(1);
                        return;

                    }


                    // A failed message is committed and so discarded when recovery is off, and
                    // aborted (kept) only when recovery is on. The exception path below follows
                    // the same rule.
                    if (!processReceivedPropertyBagMsg(receiveditems) && m_recoveryenabled)
                    {
                        //we must abort the transaction to make sure the message is not removed from the queue
                        messageprocssed.ReceiveTransAbort(1);
                        _log.Info("ProcessRcvMessage: Transaction aborted");
                    }
                    else
                    {
                        messageprocssed.ReceiveTransCommit();
                    }

                   
                }
                catch (Exception ex)
                {
                    //failed processing message, dont dispose of it but put on the recovery queue
                    _log.ErrorFormat("ProcessRcvMessage exception: {0}", ex.Message);


                    if (m_recoveryenabled)
                    {
                        try
                        {
                            _log.Info("ProcessRcvMessage: aborting MSMQ Transaction...");
                            messageprocssed.ReceiveTransAbort(1);
                            _log.Info("ProcessRcvMessage: aborting MSMQ Transaction... OK"); 
                        }
                        catch (Exception ex1)
                        {
                            _log.ErrorFormat("Aborting Transaction failed exception: {0}", ex1.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            messageprocssed.ReceiveTransCommit();
                        }
                        catch (Exception ex1)
                        {
                            _log.ErrorFormat("Committing Transaction failed exception: {0}", ex1.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            { 
                 _log.ErrorFormat("ProcessRcvMessage general exception: {0}", ex.Message);
            }
            finally
            {
                m_CountDownWorkerThreads.Signal();
            }
        }

        
        /// <summary>
        /// Splits on ';' and trims each entry; empty entries are kept, so "a; ;b" gives "a", "",
        /// "b". A null argument throws.
        /// </summary>
        protected string[] parseRecipients(string RecipientsString)
        {
            string[] arrRecipients = RecipientsString.Split(';');
            string[] recipientslist = (from sValue in arrRecipients select sValue.Trim()).ToArray();
            return recipientslist;
        }
      
    }
}
