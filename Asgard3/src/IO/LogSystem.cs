namespace Asgard3.IO {
    #region usings

    using System.Collections.Generic;
    using System.IO;
    using System.Timers;

    using Asgard3.Classes;
    using Asgard3.Core.BattleNetClient;

    #endregion

    /// <summary>
    ///     Queues bot log items and processes them on a timer.
    /// </summary>
    public sealed class LogSystem : System.IDisposable {
        public static string LogDirectory;

        /// <summary>
        /// The same per-bot LogItem is queued once for each entry, so one item can appear in the
        /// queue many times.
        /// </summary>
        private static readonly Queue<LogItem> Queue = new Queue<LogItem>();
        /// <summary>
        /// Keys are config file names. Debug items use a "Debug_" prefix, so a bot can have a
        /// normal item and a debug item.
        /// </summary>
        private static readonly Dictionary<string, LogItem> LogItems = new Dictionary<string, LogItem>();
        private static Timer _logTimer = new Timer();
        private static bool _isDisposed;

        ~LogSystem() {
            this.Dispose(false);
        }

        private LogSystem() {
        }

        /// <summary>
        ///     Initialize LogSystem
        /// </summary>
        public static void Init() {
            // Logs go under the current working directory, not the executable's directory.
            LogDirectory = ConnectionFunctions.FormatDirectory(System.Environment.CurrentDirectory + "\\Logs");

            if(!Directory.Exists(LogDirectory)) {
                Directory.CreateDirectory(ConnectionFunctions.FormatDirectory(LogDirectory));
            }

            // A timer of an earlier Init stops, so no two passes write the same log file at once.
            _logTimer.Dispose();
            _logTimer = new Timer();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so Process runs off the
            // threads that call AddLog.
            _logTimer.Elapsed += LogTimerElapsed;
            _logTimer.Interval = 1000;
            _logTimer.Enabled = true;
            _logTimer.Start();
        }

        /// <summary>
        ///     Processes queued log items when the timer elapses.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private static void LogTimerElapsed(object sender, ElapsedEventArgs e) {
            Process();
        }

        /// <summary>
        ///     Queues a log entry for a bot.
        /// </summary>
        /// <param name="bot">
        ///     The bot.
        /// </param>
        /// <param name="args">
        ///     The args.
        /// </param>
        public static void AddLog(Bot bot, params object[] args) {
            // Bot threads add and the timer's thread writes under the lock on Queue, which also
            // covers the items and each item's own queue.
            lock(Queue) {
                if(!LogItems.ContainsKey(bot.Pro.ConfigFile)) {
                    var newItem = new LogItemBot(bot);
                    LogItems.Add(bot.Pro.ConfigFile, newItem);
                }

                LogItem workingLog = LogItems[bot.Pro.ConfigFile];
                workingLog.Enqueue(args);
                // Each call queues another reference to the item, and each dequeue makes one Process
                // call on it.
                Queue.Enqueue(workingLog);
            }
        }

        /// <summary>
        ///     Queues a debug log entry for a bot.
        /// </summary>
        /// <param name="bot">
        ///     The bot.
        /// </param>
        /// <param name="args">
        ///     The args.
        /// </param>
        public static void AddDebugLog(Bot bot, params object[] args) {
            string key = "Debug_" + bot.Pro.ConfigFile;

            lock(Queue) {
                if(!LogItems.ContainsKey(key)) {
                    var newItem = new LogItemDebug(bot);
                    LogItems.Add(key, newItem);
                }

                LogItem workingLog = LogItems[key];
                workingLog.Enqueue(args);
                Queue.Enqueue(workingLog);
            }
        }

        /// <summary>
        ///     Process bot log items.
        /// </summary>
        private static void Process() {
            if(Queue.Count <= 0) {
                return;
            }

            // The timer is stopped while the queue drains, so no second Elapsed starts another
            // pass at the same time.
            _logTimer.Stop();

            // The queue drains in a loop, each entry taken and written under the lock AddLog adds
            // under. The timer restarts only once the queue is empty.
            while(Queue.Count > 0) {
                lock(Queue) {
                    LogItem item = Queue.Dequeue();

                    if(item == null) {
                        return;
                    }

                    item.Process();
                }
            }

            _logTimer.Start();
        }

        void System.IDisposable.Dispose() {
            this.Dispose(true);
        }

        /// <summary>
        /// _isDisposed is static, so it applies to the class, not to one instance. The finalizer
        /// path only sets the flag.
        /// </summary>
        private void Dispose(bool disposing) {
            if(!_isDisposed) {
                if(disposing) {
                    _logTimer.Stop();
                    _logTimer.Elapsed -= LogTimerElapsed;
                }
            }

            _isDisposed = true;
        }
    }
}
