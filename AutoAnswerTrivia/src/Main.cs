/*
 * Watches chat from chosen trivia-host users and replies to their questions from a saved question
 * list, learning new question and answer pairs when a host reveals the answer. Main is the plugin
 * entry point: Initialize loads the list from a per-profile XML file, hooks chat events and
 * registers three commands, and AddTrivia creates a TriviaBot keyed by the upper-cased user name.
 * Talk and Emote events go through Process to that user's TriviaBot, whose HandleChat runs the
 * handler of the first matching regex. Question either sends a known answer or marks the question
 * pending, and Answer then stores the revealed answer and saves the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;       // This gives us the ability to change colors
namespace AutoAnswerTrivia
{
    /// <summary>
    /// Holds the state for one trivia host. HasQuestion and CurrentQuestion are shared between
    /// Question and Answer, so an answer line is only learned when the preceding question line
    /// found no stored answer.
    /// </summary>
    public class TriviaBot
    {
        public string Username { get; set; }
        public bool HasQuestion { get; set; }
        public string CurrentQuestion { get; set; }
        public string CurrentFile { get; set; }
        public Main Plugin { get; set; }
        /// <summary>
        /// Forwards to the owning Main, so Plugin must be set before this is read, and setting it
        /// replaces the host held by that Main.
        /// </summary>
        public Asgard3.Core.Plugin.IHost Bot { get { return Plugin.Bot; } set { Plugin.Bot = value; } }
        public delegate void ParseRegex(string text, System.Text.RegularExpressions.Regex reg);
        /// <summary>
        /// Keyed by the Regex instance itself, while Regs keeps the registration order that
        /// HandleChat relies on.
        /// </summary>
        public Dictionary<System.Text.RegularExpressions.Regex, ParseRegex> RegHandler { get; set; }

        public List<System.Text.RegularExpressions.Regex> Regs { get; set; }
        public TriviaBot(Main main, string user)
        {
            Username = user;
            Plugin = main;
            Regs = new List<System.Text.RegularExpressions.Regex>();
            RegHandler = new Dictionary<System.Text.RegularExpressions.Regex, ParseRegex>();
            // Group 1 is everything after the price-like token, e.g. "(ab.cd) $1.50: What is two
            // plus two?" gives "What is two plus two?".
            AddRegex(new System.Text.RegularExpressions.Regex(@"\([a-zA-Z]+\.[a-zA-Z]+\) \$[0-9]+\.[0-9]+: (.*)"), new ParseRegex(Question));
            // Same capture for the variant with a bracketed number, two spaces and a slash between
            // the words.
            AddRegex(new System.Text.RegularExpressions.Regex(@"\[[0-9]+\]  \([a-zA-Z]+\/[a-zA-Z]+\) \$[0-9]+\.[0-9]+: (.*)"), new ParseRegex(Question));
            // Group 1 is the revealed answer, e.g. "The answer(s): four" gives "four".
            AddRegex(new System.Text.RegularExpressions.Regex(@"The answer\(s\): (.*)"), new ParseRegex(Answer));
            // The greedy capture runs to the last ")" before "Well done", e.g. "(four)Well done"
            // gives "four".
            AddRegex(new System.Text.RegularExpressions.Regex(@"\((.*)\)Well done"), new ParseRegex(Answer));
        }


        /// <summary>
        /// Registering the same Regex instance twice makes Dictionary.Add throw.
        /// </summary>
        public void AddRegex(System.Text.RegularExpressions.Regex reg, ParseRegex parse)
        {
            Regs.Add(reg);
            RegHandler.Add(reg, parse);
        }

        /// <summary>
        /// Tries patterns in registration order and stops at the first match that has a handler, so
        /// the question patterns win over the answer patterns when a line matches both; lines
        /// matching nothing are ignored.
        /// </summary>
        public void HandleChat(string text)
        {
            foreach (System.Text.RegularExpressions.Regex reg in Regs)
            {
                if (reg.IsMatch(text))
                {
                    if (RegHandler.ContainsKey(reg))
                    {
                        RegHandler[reg](text, reg);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses group 1 of the first match as the question. A stored question gets its answer sent;
        /// an unknown one, or an empty capture, which FindQuestion treats as not found, leaves the
        /// question pending for Answer.
        /// </summary>
        public void Question(string text, System.Text.RegularExpressions.Regex reg)
        {
            System.Text.RegularExpressions.MatchCollection mc = reg.Matches(text);
            CurrentQuestion = mc[0].Groups[1].Value;
            QuestionItem q = Plugin.Questions.FindQuestion(CurrentQuestion);
            if (q != null)
            {
                // The answer goes out as a plain channel message through the client's queue.
                Bot.Client.EnqueueMessage(q.Answer);
                HasQuestion = false;
            }
            else
            {
                HasQuestion = true;
            }
        }
        /// <summary>
        /// Ignored unless a question is pending. The pair is recorded under this host's name, and
        /// the list is written to disk after each learned answer.
        /// </summary>
        public void Answer(string text, System.Text.RegularExpressions.Regex reg)
        {
            if (!HasQuestion)
            {
                return;
            }
            System.Text.RegularExpressions.MatchCollection mc = reg.Matches(text);
            Plugin.Questions.AddQuestion(Username, CurrentQuestion, mc[0].Groups[1].Value);
            // Cleared so that a second answer line for the same question is not recorded again.
            HasQuestion = false;
            Plugin.SaveQuestions();
        }

    }
    public class Main : Asgard3.Core.Plugin.IPlugin
    {
        /// <summary>
        /// Set by LoadQuestions and never left null by it.
        /// </summary>
        public QuestionList Questions;
        string Asgard3.Core.Plugin.IPlugin.Author { get { return "Sam"; } }
        string Asgard3.Core.Plugin.IPlugin.Name { get { return "Auto Answer Trivia Plugin"; } }
        string Asgard3.Core.Plugin.IPlugin.Description { get { return "Auto Answers Trivia!"; } }
        string Asgard3.Core.Plugin.IPlugin.Filename { get { return "AutoAnswerTrivia.dll"; } }
        string Asgard3.Core.Plugin.IPlugin.URL { get { return "http://www.plugins.example/downloads/asgard3/plugins/AutoAnswerTrivia.dll"; } }
        public Asgard3.Core.Plugin.IHost Bot { get; set; }
        public System.Text.RegularExpressions.Regex RegQuestion { get; set; }
        public System.Text.RegularExpressions.Regex RegAnswerTimeout { get; set; }
        public System.Text.RegularExpressions.Regex RegAnswer { get; set; }
        /// <summary>
        /// Keys are upper-cased in both HandleAdd and Process, so host names match without regard
        /// to case.
        /// </summary>
        public Dictionary<string, TriviaBot> TriviaBots { get; set; }
        public System.Xml.Serialization.XmlSerializer TriviaSerializer { get; set; }
        void Asgard3.Core.Plugin.IPlugin.Initialize(Asgard3.Core.Plugin.IHost host)
        {
            Bot = host;
            // Created before LoadQuestions, which needs it to read the file.
            TriviaSerializer = new System.Xml.Serialization.XmlSerializer(typeof(QuestionList));
            // Makes sure the plugin folder exists before any load or save uses it.
            System.IO.Directory.CreateDirectory(Asgard3.Core.BattleNetClient.ConnectionFunctions.FormatDirectory(System.Environment.CurrentDirectory + "\\Plugins\\AutoAnswerTrivia\\"));
            LoadQuestions();
            // Both collections exist before the chat hook and AddCommand run, because AddCommand
            // appends to LocalCommands and the chat handler reads TriviaBots.
            LocalCommands = new List<string>();
            TriviaBots = new Dictionary<string, TriviaBot>();
            Bot.Client.HandleBattleNetChatEvents += ClientHandleBattleNetChatEvents;
            // Add and remove need QUAFlag; the count command needs Admin.
            AddCommand("AddTrivia", Asgard3.Core.Database.DbFlags.QUAFlag, HandleAdd);
            AddCommand("RemoveTrivia", Asgard3.Core.Database.DbFlags.QUAFlag, HandleRemove);
            AddCommand("TriviaQuestions", Asgard3.Core.Database.DbFlags.Admin, HandleCount);
        }

        private List<string> LocalCommands { get; set; }

        /// <summary>
        /// Remembers each registered name so Unload can remove the same commands.
        /// </summary>
        private void AddCommand(string Command, Asgard3.Core.Database.DbFlags flags, Asgard3.Core.Plugin.ParseCommand CommandCallback)
        {
            Bot.AddCommand(Command, flags, CommandCallback);
            LocalCommands.Add(Command);
        }

        /// <summary>
        /// Commands from InBot or Telnet are always allowed. Other sources need a database user
        /// with one of the flags, or, when the name is not in the database, a wildcard database
        /// entry holding one of the flags that matches the name.
        /// </summary>
        private bool CanDoCommand(Asgard3.Core.BattleNetClient.UserItem u, Asgard3.Core.Database.DbFlags flags, Asgard3.Core.Plugin.CommandLocation CL)
        {
            if (CL == Asgard3.Core.Plugin.CommandLocation.InBot || CL == Asgard3.Core.Plugin.CommandLocation.Telnet)
            {
                return true;
            }
            else
            {
                Asgard3.Core.Database.DbUser User = Bot.UserDatabase.FindUser(u.User.Name);
                if (User == null)
                {
                    // Splits the flag value's text, e.g. "Admin, QUAFlag" becomes "Admin" and
                    // "QUAFlag", gathers users holding each flag, keeps those whose stored name
                    // contains "*", and tests each as a wildcard pattern against the speaker's
                    // name.
                    if ((from flag in flags.ToString().Replace(" ", "").Split(',')
                         from user in Bot.UserDatabase.FindUsersByFlag(Bot.UserDatabase.StringToFlags(flag))
                         select new { flag, user }).Where(o => o.user.Username.Contains("*"))
                         .Select(o => o.user)
                         .Any(user => WildCardCheck(user.Username, u.User.Name)))
                    {
                        return true;
                    }
                }
                // A user found by name passes with any one of the command's flags.
                return User != null ? User.HasFlag(flags) : false;
            }
        }

        /// <summary>
        /// Lower-cases the name, strips the listed realm suffixes and every "*", and turns "%" into
        /// a space, so "BobSmith#USEast" becomes "bobsmith".
        /// </summary>
        public string FormatForTagCheck(string data)
        {
            return data.ToLower().Replace("#uswest", "").Replace("#useast", "").Replace("#asia", "").Replace("#europe", "").Replace("#lordaeron", "").Replace("#azeroth", "").Replace("#northrend", "").Replace("#kalimdor", "").Replace("#custom", "").Replace("#custom3", "").Replace("*", "").Replace("%", " ");
        }

        /// <summary>
        /// A pattern with "*" at both ends matches by containment, a leading "*" by suffix and a
        /// trailing "*" by prefix; a pattern with no edge "*" never matches. Every "*" is removed
        /// before comparing, e.g. "Bob*" against "BobSmith#USEast" compares "bob" with "bobsmith"
        /// and returns true.
        /// </summary>
        public bool WildCardCheck(string tag, string data)
        {
            string stringToMatch = tag.ToLower();
            string stringToCheck = FormatForTagCheck(data);
            if (stringToMatch.StartsWith("*") && stringToMatch.EndsWith("*"))
            {
                stringToMatch = stringToMatch.Replace("*", "");
                if (stringToCheck.Contains(stringToMatch))
                    return true;
            }
            else if (tag.StartsWith("*"))
            {
                stringToMatch = stringToMatch.Replace("*", "");
                if (stringToCheck.EndsWith(stringToMatch))
                    return true;
            }
            else if (tag.EndsWith("*"))
            {
                stringToMatch = stringToMatch.Replace("*", "");
                if (stringToCheck.StartsWith(stringToMatch))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Bot.CommandFlags[Command] yields the flags given to AddCommand in Initialize.
        /// </summary>
        private void HandleCount(string Command, Asgard3.Core.BattleNetClient.UserItem u, string message, Asgard3.Core.Plugin.CommandLocation From)
        {
            if (CanDoCommand(u, Bot.CommandFlags[Command], From))
            {
                Respond(u, string.Format("Current known questions: {0}.", Questions.Questions.Count), From);
            }
        }

        /// <summary>
        /// The message text is the host's name. Adding a name that is already present makes
        /// Dictionary.Add throw instead of replacing the entry.
        /// </summary>
        private void HandleAdd(string Command, Asgard3.Core.BattleNetClient.UserItem u, string message, Asgard3.Core.Plugin.CommandLocation From)
        {
            if (CanDoCommand(u, Bot.CommandFlags[Command], From))
            {
                TriviaBots.Add(message.ToUpper(), new TriviaBot(this, message.ToUpper()));
                Respond(u, "Trivia bot added for " + message.ToUpper(), From);
            }
        }

        /// <summary>
        /// Removing a name that has no entry does nothing and sends no reply.
        /// </summary>
        private void HandleRemove(string Command, Asgard3.Core.BattleNetClient.UserItem u, string message, Asgard3.Core.Plugin.CommandLocation From)
        {
            if (CanDoCommand(u, Bot.CommandFlags[Command], From))
            {
                if (TriviaBots.ContainsKey(message.ToUpper()))
                {
                    TriviaBots.Remove(message.ToUpper());
                    Respond(u, "Trivia bot removed for " + message.ToUpper(), From);
                }
            }
        }

        /// <summary>
        /// For Talk and Emote events the first argument is the speaker and the second the text; all
        /// other events are ignored.
        /// </summary>
        private void ClientHandleBattleNetChatEvents(Asgard3.Core.BattleNetClient.BattleNetChatEventID evt, params object[] o)
        {
            if (evt == Asgard3.Core.BattleNetClient.BattleNetChatEventID.Talk || evt == Asgard3.Core.BattleNetClient.BattleNetChatEventID.Emote)
            {
                Process((Asgard3.Core.BattleNetClient.UserItem)o[0], (string)o[1]);
            }
        }

        /// <summary>
        /// This is a wrapper for responding with string.format, otherwise the overload will call this
        /// instead of the string only method.
        /// </summary>
        internal void Respond(Asgard3.Core.BattleNetClient.UserItem u, Asgard3.Core.Plugin.CommandLocation From, string format, params object[] objs)
        {
            //This will call the only string method down below
            Respond(u, string.Format(format, objs), From);
        }

        /// <summary>
        /// This is our method to handle outputting the data from our plugin into the channel, a whisper, Telnet, or Bot.
        /// </summary>
        /// <param name="u"> The user the command was issued by </param>
        /// <param name="message"> The message to be outputed</param>
        /// <param name="From"> The command source</param>
        internal void Respond(Asgard3.Core.BattleNetClient.UserItem u, string message, Asgard3.Core.Plugin.CommandLocation From)
        {
            //If the command is sent from the home, Bot, class.
            if (From == Asgard3.Core.Plugin.CommandLocation.InBot)
            {
                // Bot-side commands are shown only in the local chat window, in gold with the
                // plugin prefix, and nothing is sent to the server.
                Bot.AddChat(Color.Gold, "[AutoAnswerTrivia Plugin] " + message);
                return;
            }

            //If the command is sent from the main chat, Channel.
            if (From == Asgard3.Core.Plugin.CommandLocation.Channel)
            {
                Bot.Client.EnqueueMessage(message);
                return;
            }

            //If the command is sent from Whispers.
            if (From == Asgard3.Core.Plugin.CommandLocation.Whisper)
            {
                //This will spit out information to the user from where the command was called, but only that user.
                Bot.Client.EnqueueMessage("/w " + Bot.UserDatabase.FormatUserName(u.User.Name) + " " + message);
                return;
            }

            //If the command is sent from Telnet.
            if (From == Asgard3.Core.Plugin.CommandLocation.Telnet)
            {
                //This will just output the information to the main chat.
                Bot.Client.EnqueueMessage(message);
            }
        }

        /// <summary>
        /// Chat from anyone without an entry is ignored.
        /// </summary>
        private void Process(Asgard3.Core.BattleNetClient.UserItem user, string text)
        {
            if (TriviaBots.ContainsKey(user.User.Name.ToUpper()))
            {
                TriviaBots[user.User.Name.ToUpper()].HandleChat(text);
            }
        }

        /// <summary>
        /// Writes to a file named after the current profile, so each profile keeps its own list.
        /// Any exception is swallowed, so a failed save is not reported.
        /// </summary>
        public void SaveQuestions()
        {
            try
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(Asgard3.Core.BattleNetClient.ConnectionFunctions.FormatDirectory(System.Environment.CurrentDirectory + "\\Plugins\\AutoAnswerTrivia\\" + Bot.GetProfileFilename() + "-Questions.xml")))
                {
                    TriviaSerializer.Serialize(writer, Questions);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// A missing or unreadable file, or a null result, leaves an empty list. DTD processing is
        /// prohibited and no resolver is set, so the reader fetches no external entities.
        /// </summary>
        private void LoadQuestions()
        {
            try
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(Asgard3.Core.BattleNetClient.ConnectionFunctions.FormatDirectory(System.Environment.CurrentDirectory + "\\Plugins\\AutoAnswerTrivia\\" + Bot.GetProfileFilename() + "-Questions.xml")))
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(reader, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    Questions = (QuestionList)TriviaSerializer.Deserialize(xmlReader);
                }
            }
            catch
            {
                Questions = new QuestionList();
            }

            if (Questions == null)
            {
                Questions = new QuestionList();
            }
        }



        /// <summary>
        /// Saves first, then unhooks chat so no more lines reach the hosts, then clears them and
        /// removes the registered commands before asking the host to unload.
        /// </summary>
        void Asgard3.Core.Plugin.IPlugin.Unload()
        {
            //This will run when the plugin is unloaded, we unhook the chat events and remove our commands.
            SaveQuestions();
            Bot.Client.HandleBattleNetChatEvents -= ClientHandleBattleNetChatEvents;
            TriviaBots.Clear();
            foreach (string s in LocalCommands)
            {
                Bot.RemoveCommand(s);
            }
            Bot.UnloadPlugin();
        }



    }

    /// <summary>
    /// One learned pair; TriviaBot holds the upper-cased name of the host it was learned from.
    /// </summary>
    public class QuestionItem
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        public string TriviaBot { get; set; }
    }

    /// <summary>
    /// Serialized as a TriviaAutoAnswer root with a Questions element holding one Question element
    /// per item.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("TriviaAutoAnswer")]
    public class QuestionList
    {
        /// <summary>
        /// Taken only by the Questions setter; reads, finds and adds do not take this lock.
        /// </summary>
        private object _objLockThis = new object();
        private List<QuestionItem> _questions = new List<QuestionItem>();

        [System.Xml.Serialization.XmlArray("Questions")]
        [System.Xml.Serialization.XmlArrayItem("Question")]
        public List<QuestionItem> Questions
        {
            get { return _questions; }

            set
            {
                lock (_objLockThis)
                {
                    _questions = value;
                }
            }
        }
        /// <summary>
        /// Returns the first item whose text is exactly equal, case included; null or empty input
        /// returns null.
        /// </summary>
        public QuestionItem FindQuestion(string question)
        {
            if (string.IsNullOrEmpty(question))
            {
                return null;
            }
            return Questions.Find(u => u.Question == question);
        }
        /// <summary>
        /// Keeps the first answer for a question: an existing entry is left unchanged and false is
        /// returned, a value Answer does not check.
        /// </summary>
        public bool AddQuestion(string bot, string question, string answer)
        {
            QuestionItem qu = FindQuestion(question);
            if (qu == null)
            {
                qu = new QuestionItem() { TriviaBot = bot, Question = question, Answer = answer };
                Questions.Add(qu);
                return true;
            }
            return false;
        }
    }

}
