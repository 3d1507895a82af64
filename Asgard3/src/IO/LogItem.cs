using System;
using System.Collections.Generic;

namespace Asgard3.IO
{
    /// <summary>
    /// Class in charge of logging a cached item
    /// </summary>
    public class LogItem
    {
        #region Overridable Methods

        /// <summary>
        /// Method in charge of adding an item to the _queue
        /// </summary>
        /// <param name="args"></param>
        public virtual void Enqueue(params object[] args)
        {
        }

        /// <summary>
        /// Method in charge of processing the queue item itself
        /// </summary>
        public virtual void Process()
        {
        }

        #endregion
    }

    /// <summary>
    /// Class in charge of logging a debug item. This is used to read bnls client request items or
    /// other debuggable things
    /// </summary>
    public class LogItemDebug : LogItem
    {
        #region Constructors

        /// <summary>
        /// Constructor in charge of making a debug item
        /// </summary>
        /// <param name="bot"></param>
        public LogItemDebug(Classes.Bot bot)
        {
            Instance = bot;
            // The directory name includes the bot's config file, so each profile writes its debug
            // log to a folder of its own.
            _logDirectory = Core.BattleNetClient.ConnectionFunctions.FormatDirectory(LogSystem.LogDirectory + "\\Debug_" + Instance.Pro.ConfigFile);
            if (!System.IO.Directory.Exists(_logDirectory))
                System.IO.Directory.CreateDirectory(_logDirectory);
        }

        #endregion

        #region Main Methods

        /// <summary>
        /// Override of the main method called in another thread
        /// </summary>
        public override void Process()
        {
            // Each call writes at most one queued entry; an empty queue returns before any file is
            // opened.
            if (_queue.Count == 0)
                return;
            // Slashes in the short date are replaced because they would otherwise split the name
            // into folders, so one file is written per day.
            string file = Core.BattleNetClient.ConnectionFunctions.FormatDirectory(
                _logDirectory + "\\" + DateTime.Now.ToShortDateString().Replace("/", "-") + ".txt");
            try
            {
                using (var sw = System.IO.File.AppendText(file))
                {
                    // The entry is dequeued only after the file opened, so an open that throws
                    // leaves it queued for the next call.
                    var logitem = _queue.Dequeue();
                    if (logitem == null)
                        return;
                    sw.Write(
                        string.Format(Instance.Pro.BotSettings.TimeStampFormat, DateTime.Now.ToLongTimeString())); //time
                    // Entries are read as pairs and only the odd slot of each pair is written. For
                    // five args (0..4), slots 1 and 3 are written with no line break, and slot 5
                    // would be out of range.
                    for (var i = 0; i <= logitem.Length - 1; i += 2)
                    {
                        // The line break is written only when the count is even, on the final
                        // pair. An odd count never reaches this branch.
                        if (i + 2 == logitem.Length)
                            sw.WriteLine(logitem[i + 1] + "");
                        else
                            sw.Write(logitem[i + 1] + "");
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// The main bot who's owns this debug item
        /// Pass this through the constructor
        /// </summary>
        private Classes.Bot Instance { get; set; }

        /// <summary>
        /// Queue object stores events
        /// </summary>
        private readonly Queue<object[]> _queue = new Queue<object[]>();

        /// <summary>
        /// directory string which represents the debug directory to write in
        /// </summary>
        private readonly string _logDirectory;

        /// <summary>
        /// Enqueue override just to add an object item
        /// </summary>
        /// <param name="args"></param>
        public override void Enqueue(params object[] args)
        {
            // Null and empty calls are dropped here, so Process never sees an entry with no pairs.
            if (args == null)
                return;
            if (args.Length == 0)
                return;
            _queue.Enqueue(args);
        }
    }

    /// <summary>
    /// Class in charge of logging item to the bot log
    /// </summary>
    public class LogItemBot : LogItem
    {
        #region Constructors

        /// <summary>
        /// Constructor for this item
        /// </summary>
        /// <param name="bot"></param>
        public LogItemBot(Classes.Bot bot)
        {
            Instance = bot;
            // Unlike the debug log, this folder is named by the config file alone, directly under
            // the log root.
            _logDirectory = Core.BattleNetClient.ConnectionFunctions.FormatDirectory(LogSystem.LogDirectory + "\\" + Instance.Pro.ConfigFile);
            if (!System.IO.Directory.Exists(_logDirectory))
                System.IO.Directory.CreateDirectory(_logDirectory);
        }

        #endregion

        #region Main Methods

        /// <summary>
        /// Override of the main method called in another thread
        /// </summary>
        public override void Process()
        {
            // One entry per call, as in the debug log; the date based file name rolls the log over
            // daily.
            if (_queue.Count == 0)
                return;
            string file = Core.BattleNetClient.ConnectionFunctions.FormatDirectory(
                _logDirectory + "\\" + DateTime.Now.ToShortDateString().Replace("/", "-") + ".txt");
            try
            {
                using (var sw = System.IO.File.AppendText(file))
                {
                    var logitem = _queue.Dequeue();
                    if (logitem == null)
                        return;
                    sw.Write(
                        string.Format(Instance.Pro.BotSettings.TimeStampFormat, DateTime.Now.ToLongTimeString())); //time
                    // Same pair layout as the debug log: even slots are skipped and the odd slot
                    // values are written in order.
                    for (var i = 0; i <= logitem.Length - 1; i += 2)
                    {
                        if (i + 2 == logitem.Length)
                            sw.WriteLine(logitem[i + 1] + "");
                        else
                            sw.Write(logitem[i + 1] + "");
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Bot who's instance we'll be stuck with
        /// </summary>
        private Classes.Bot Instance { get; set; }

        /// <summary>
        /// Queue item
        /// </summary>
        private readonly Queue<object[]> _queue = new Queue<object[]>();

        /// <summary>
        /// String containing our log directory path
        /// </summary>
        private readonly string _logDirectory;

        /// <summary>
        /// Add an object to the bot logitem queue
        /// </summary>
        /// <param name="args"></param>
        public override void Enqueue(params object[] args)
        {
            // Empty argument lists are rejected so the pair loop always has at least one slot to
            // read.
            if (args == null)
                return;
            if (args.Length == 0)
                return;
            _queue.Enqueue(args);
        }
    }
}
