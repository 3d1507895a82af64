using Asgard3.Core.Database;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;

namespace Asgard3.HttpQueue
{
    /// <summary>
    /// Http queue which handles separating command and reports
    /// </summary>
    public static class HttpQueue
    {
        #region Http Queue Main Items
        /// <summary>
        /// The queue object itself
        /// </summary>
        public static Queue<HttpItem> Q = new Queue<HttpItem>();
        /// <summary>
        /// Boolean which determines if this Http queue is processing or not
        /// </summary>
        public static bool IsProcessing;
        /// <summary>
        /// Boolean which determines if this Http queue is currently Requesting or not
        /// </summary>
        public static bool IsRequesting;
        /// <summary>
        /// Main call back for Http items
        /// </summary>
        public static AsyncCallback HttpResponse;
        #endregion

        /// <summary>
        /// Main process method to add an HttpItem into the queue - there are overriden methods
        /// which will load a special HttpItem into the queue
        /// </summary>
        /// <param name="item"></param>
        public static void Process(HttpItem item)
        {
            // The callback is set on first use and kept for every later request.
            if (HttpResponse == null)
                HttpResponse = Response;
            // Error reports go straight to the thread pool and leave IsProcessing and IsRequesting
            // unchanged.
            if (item.ErrorReport)
                ThreadPool.QueueUserWorkItem(Handle, item);
            else
            {
                // Q and the two flags are read and changed under the lock on Q, as the pool and
                // timer threads that finish a request change them too.
                lock (Q)
                    if (IsProcessing)
                        Q.Enqueue(item);
                    else
                    {
                        // The flag is set before work is scheduled so a second call in between only
                        // adds to the queue.
                        IsProcessing = true;
                        Q.Enqueue(item);
                        ThreadPool.QueueUserWorkItem(Handle);
                    }
            }
        }

        /// <summary>
        /// Our timeout timer to handle Http request timeouts
        /// </summary>
        public static Timer TimerTimeout { get; set; }

        /// <summary>
        /// Force the timeout of the current http item so we can continue processing through the queue.
        /// </summary>
        /// <param name="obj"></param>
        private static void ForceTimeout(object obj)
        {
            lock (Q)
            {
                if (TimerTimeout == null)
                    return;
                // The timer is disposed on its first tick, so a request gets one 5000 ms window.
                TimerTimeout.Dispose();
                TimerTimeout = null;
                // The hung request is dropped without waiting for its response, and the next queued
                // item is started.
                IsRequesting = false;
                if (Q.Count > 0)
                    Handle(null);
                else
                    IsProcessing = false;
            }
        }

        /// <summary>
        /// Our handle method to begin our async callback calls for the next item in the queue
        /// </summary>
        /// <param name="sender"></param>
        private static void Handle(object sender)
        {
            if (sender != null && sender is HttpItemErrorReport)
            {
                var errreport = (HttpItemErrorReport) sender;
                errreport.Request.BeginGetResponse(HttpResponse, errreport);
            }
            else
            {

                lock (Q)
                    if (IsRequesting == false)
                    {
                        // Only one queued request runs at a time; the timeout or the response starts
                        // the next one.
                        IsRequesting = true;
                        var item = Q.Dequeue();
                        if (item == null)
                            return;
                        var request = item.Request;
                        // A new timeout timer is started for each request; this assignment replaces
                        // any earlier one.
                        TimerTimeout = new Timer(ForceTimeout, item, 5000, 5000);
                        if (item.UseHttpQueue && item.Request != null)
                            request.BeginGetResponse(HttpResponse, item);
                        else
                        {
                            // Items that skip the queue or have no request run right away, then the
                            // queue moves on.
                            item.Process();
                            if (Q.Count > 0)
                                Handle(null);
                            else
                                IsProcessing = false;
                        }
                    }
            }
        }

        /// <summary>
        /// Our overall - processed item and valuation method.
        /// </summary>
        /// <param name="result"></param>
        private static void Response(IAsyncResult result)
        {
            var item = (HttpItem)result.AsyncState;
            // The item is processed before IsRequesting is cleared, so the next item does not
            // start until this one finishes.
            item.Process();
            lock (Q)
            {
                // The answered request's timeout timer is stopped, so it cannot end a later one.
                TimerTimeout?.Dispose();
                TimerTimeout = null;
                IsRequesting = false;
                if (Q.Count > 0)
                    Handle(null);
                else
                    IsProcessing = false;
            }
        }
    }
}
