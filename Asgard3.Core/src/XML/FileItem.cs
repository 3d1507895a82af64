using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Core.XML
{
    /// <summary>
    /// Base item for FileManager's queue. The base Save does nothing.
    /// </summary>
    public class FileItem
    {
        public FileItem()
        {
        }

        public virtual void Save()
        {
        }
    }

    public static class FileManager
    {
        public static Queue<FileItem> Files = new Queue<FileItem>();
        public static bool IsProcessing { get; set; }

        /// <summary>
        /// A worker is started only when none is running. A running worker picks up items added
        /// later. IsProcessing is set as the worker is queued, so a caller waiting on it (the main
        /// window's Exit) waits for this item even before the worker starts.
        /// </summary>
        public static void Enqueue(FileItem item)
        {
            lock (Files)
            {
                Files.Enqueue(item);
                if (!IsProcessing)
                {
                    IsProcessing = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Process));
                }
            }
        }

        /// <summary>
        /// Saves one item per call and recurses until the queue is empty, then clears IsProcessing.
        /// </summary>
        public static void Process(Object arg)
        {
            FileItem fi;
            lock (Files)
            {
                if (Files.Count == 0)
                {
                    IsProcessing = false;
                    return;
                }
                IsProcessing = true;
                fi = Files.Dequeue();
            }
            fi.Save();
            Process(null);
        }
    }
}
