using System;
using System.Collections.Generic;
using System.IO;
using LANDETRO.DorneNix.Utilities;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{

    class Collector : ICollector
    {
        bool _processingCollected = false;
        string _watchedDirectory;
        int _counter;
        IScheduler _fileTimer;
        #region Events
        public event FileDetected OnFileDetected;
        public event SimpleCB OnReconnection;
        #endregion Events

        #region Timer
        public IScheduler GetSechduler()
        {
            return _fileTimer;
        }
        #endregion Timer
        public Collector(string watchedDirectory, IScheduler timer)
        {
            _fileTimer = timer;
            if (!Directory.Exists(watchedDirectory))
            {
                Other.Logger.Instance.Info("Collector: caching directory does not exist, creating it.");
                Directory.CreateDirectory(watchedDirectory);
            }
            Other.Logger.Instance.InfoFormat("Collector: watched directory [{0}].", watchedDirectory);
            // A trailing backslash is added so the folder path can be given to the file searches.
            this._watchedDirectory = watchedDirectory + "\\";
            this.GetSechduler().Alarm += this.CollectorEvent;
        }
        /// <summary>
        /// start also picks up *.processing files left behind by an earlier run, and failed picks
        /// up *.failed ones for retry. New *.xml files are always collected. The lock keeps timer
        /// ticks from handling the same files at the same time.
        /// </summary>
        void EnumerateDirectory(bool start, bool failed)
        {
            lock (this)
            {
                try
                {
                    List<string> files = new List<string>();
                    if (start)
                    {
                        var pickUpFiles = Directory.GetFiles(this._watchedDirectory, "*.xml.processing", SearchOption.TopDirectoryOnly);
                        if (pickUpFiles != null) files.AddRange(pickUpFiles);
                    }
                    if (failed)
                    {
                        var failedFiles = Directory.GetFiles(this._watchedDirectory, "*.xml.failed", SearchOption.TopDirectoryOnly);
                        if (failedFiles != null) files.AddRange(failedFiles);
                    }
                    var pickFiles = Directory.GetFiles(this._watchedDirectory, "*.xml", SearchOption.TopDirectoryOnly);
                    if (pickFiles != null) files.AddRange(pickFiles);

                    if (files != null)
                    {
                        foreach (var file in files)
                        {
                            string extension = Path.GetExtension(file);
                            string renamed = file;

                            try
                            {
                                if (extension.ToLowerInvariant() == ".failed")
                                {
                                    // Replace swaps every ".failed" in the path, not just the
                                    // ending; a folder name holding that text would be changed
                                    // too.
                                    renamed = file.Replace(extension, ".processing");
                                }
                                else if (extension.ToLowerInvariant() == ".xml")
                                {
                                    renamed += ".processing";
                                }
                                // Renaming first claims the file, so a later pass will not pick
                                // the same *.xml again. A failed rename skips the file until a
                                // later pass.
                                if (!RedundantFileOperations.Move(file, renamed, 100, 10))
                                {
                                    throw new Exception();
                                }
                            }
                            catch (Exception)
                            {
                                Other.Logger.Instance.ErrorFormat("Collector::EnumerateDirectory::Exception: failed rename pick-up file. [file: {0}], skipping.", file);
                                continue;
                            }

                            RaiseEvent(renamed);
                        }
                    }
                }
                catch (Exception e)
                {
                    LANDETRO.DorneNix.AS.Plugins.Archiver.Other.Logger.Instance.Error("Collector::EnumerateDirectory::Exception: ", e);
                }
            }
        }
        void RaiseEvent(string fullPath)
        {
            if (fullPath != null && File.Exists(fullPath))
            {
                if (Path.GetExtension(fullPath).ToLower() == ".processing")
                {
                    bool failed = true;
                    Other.Logger.Instance.InfoFormat("Collector: picked up: {0}", Path.GetFileName(fullPath));
                    try
                    {
                        if (this.OnFileDetected != null)
                        {
                            this.OnFileDetected(fullPath);
                            failed = false;
                        }
                        else
                        {
                            Other.Logger.Instance.Warn("Collector::RaiseEvent: event invalid,  notification missed.");
                        }
                    }
                    catch (Exception e)
                    {
                        LANDETRO.DorneNix.AS.Plugins.Archiver.Other.Logger.Instance.Fatal("Collector::RaiseEvent::Exception: fatal error.", e);
                    }
                    // A file goes to *.failed if the handler throws or if nothing is subscribed.
                    // It is then retried only when failed files are next collected.
                    if (failed) FailedFile(fullPath);
                }
                else
                {
                    Other.Logger.Instance.WarnFormat("Collector::RaiseEvent: invalid file picked up [{0}]", Path.GetFileName(fullPath));
                }
            }
            else
            {
                Other.Logger.Instance.Error("Collector::RaiseEvent: invalid file path.");
            }
        }
        void CollectorEvent()
        {
            try
            {
                bool reconnect = false;
                this._counter++;
                // Every 500th tick fires a reconnect and retries failed files. With the 5000 ms
                // scheduler set up in the plugin factory, that is about every 41.7 minutes.
                // OnReconnection must have a subscriber, or this throws and the tick's collection
                // is skipped.
                if (this._counter == 500)
                {
                    this._counter = 0;
                    reconnect = true;
                    LANDETRO.DorneNix.AS.Plugins.Archiver.Other.Logger.Instance.InfoFormat("CollectorEvent <Collecting failed items>");
                    this.OnReconnection();
                }
                if (this._processingCollected)
                {
                    EnumerateDirectory(false, reconnect);
                }
                else
                {
                    // The first tick also picks up leftover *.processing and *.failed files. Later
                    // ticks take new *.xml files, plus failed ones on reconnect ticks.
                    this._processingCollected = true;
                    EnumerateDirectory(true, true);
                }
            }
            catch (Exception e)
            {
                LANDETRO.DorneNix.AS.Plugins.Archiver.Other.Logger.Instance.Error("CollectorEvent::Exception: ", e);
            }
        }
        void FailedFile(string file)
        {
            if (file == null) return;
            // Replace changes every ".processing" in the path, not only the extension.
            if (!RedundantFileOperations.Move(file, file.Replace(".processing", ".failed"), 100, 10))
            {
                Other.Logger.Instance.ErrorFormat("Processor::FailedFile[{0}]: failed to rename file from *.processing to *.failed.", file);
            }
        }
        public void Dispose()
        {
            Other.Logger.Instance.Info("Collector::Dispose >> ");
            this.GetSechduler().Stop();
            Other.Logger.Instance.Info("Collector::Dispose << ");
        }
    }
}
