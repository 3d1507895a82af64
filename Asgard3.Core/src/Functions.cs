/*
 * Holds process-wide state in static fields: version strings, the global settings, the update list
 * and the loaded bot profiles. Settings, profiles and update lists are XML files read and written
 * through three shared XmlSerializer instances, and loading a missing global.xml or update list
 * writes a default one. Profiles are found by listing the XML files in the Profiles folder,
 * deserializing each one and appending it to Profiles, which FindProfile then searches by file
 * name. The static Instance initializer runs the constructor, which fills the static version
 * strings.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Management;
using System.Reflection;
using System.Xml.Serialization;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.XML;

#endregion

namespace Asgard3.Core
{
    public sealed class Functions
    {
        #region Variables

        #region Configuration Variables
        /// <summary>
        /// Built during type initialization, so BotVersion, BotVersionShort and BotVersionMini are
        /// set before any static field of Functions is read.
        /// </summary>
        public static Functions Instance = new Functions();

        /// <summary>
        /// Stays null until LoadGlobalConfig runs. SaveGlobalConfig and ServerDatabase.AddServer
        /// use it directly.
        /// </summary>
        public static GlobalConfigSettings GlobalConfig;
        public static string BotVersionShort;
        public static string BotVersionMini;
        public static object LockHashes = new object();

        private const string Edition = "Release Edition";
        #endregion

        #region Misc Variables
        public static string BotVersion;
        /// <summary>
        /// Set once, when the type is initialized.
        /// </summary>
        public static DateTime BotUptime = DateTime.Now;
        public static UpdateItemDatabase UpdateFiles = new UpdateItemDatabase();
        #endregion

        #region Serializers
        /// <summary>
        /// Each serializer is built once and reused for every load and save of its type.
        /// </summary>
        public static XmlSerializer XmlGlobalConfig = new XmlSerializer(typeof (GlobalConfigSettings));
        public static XmlSerializer XmlBotProfile = new XmlSerializer(typeof (ProfileDatabase));
        public static XmlSerializer XmlUpdateDb = new XmlSerializer(typeof (UpdateItemDatabase));
        #endregion
        #endregion

        public Functions()
        {
            BotVersion = string.Format("{0} Build: {1} ({2}) ({3}) (C) 2009-{4}", 
                ConnectionFunctions.IsCLI ? "Asgard3-CLI" : "Asgard3-GUI",
                Assembly.GetExecutingAssembly().GetName().Version.Revision, ConnectionFunctions.IsLinux() ? "Linux" : "Windows", Edition, DateTime.Now.Year);

            BotVersionShort = string.Format("{0} {1} Build: {2}",ConnectionFunctions.IsCLI ? "Asgard3-CLI" : "Asgard3-GUI",
                    ConnectionFunctions.IsLinux() ? "Linux" : "Windows", Assembly.GetExecutingAssembly().GetName().Version.Revision);

            // Edition begins with "R", so "(Dev)" is not added. The parts are joined with ":L" or
            // ":W" for the platform, followed by the build revision.
            BotVersionMini = string.Format(("Asgard3" + (ConnectionFunctions.IsCLI ? "-CLI" : "-GUI") +
                                            (Edition.StartsWith("D") ? "(Dev)" : "") +
                                            (ConnectionFunctions.IsLinux() ? ":L" : ":W")) + ":" +
                                           Assembly.GetExecutingAssembly().GetName().Version.Revision + ":By Selterio");
        }

        /// <summary>
        /// An empty string returns true because the loop never runs. The first digit, space or
        /// punctuation mark returns false.
        /// </summary>
        public static bool IsLettersOnly(string text)
        {
            foreach (var c in text.ToCharArray())
            {
                if (!char.IsLetter(c))
                    return false;
            }
            return true;
        }



        #region File Reading / Creating
        /// <summary>
        /// Appends each profile found to the shared Profiles list and returns that same list, not a
        /// new one.
        /// </summary>
        public static List<ProfileDatabase> LoadProfiles()
        {
            var names = GetProfilesFromDirectory();

            // Returns null when there are no profile files, not an empty list.
            if (names == null)
                return null;

            if (names.Count == 0)
                return null;
            foreach (var name in names)
            {
                ProfileDatabase p;
                // A file that cannot be read or parsed throws out of the loop, and the profiles
                // before it stay added.
                using (TextReader filestream = new StreamReader(ConnectionFunctions.FormatDirectory("Profiles\\" + name + ".xml")))
                {
                    p = (ProfileDatabase) XmlBotProfile.Deserialize(filestream);
                }
                // ConfigFile is set from the file name, replacing any value from the XML, so
                // FindProfile and SaveProfile work with the name on disk.
                p.ConfigFile = name;
                Profiles.Add(p);
            }
            return Profiles;
        }


        /// <summary>
        /// Builds text from whole days, hours and minutes only; seconds are dropped. For example, 1
        /// day, 0 hours and 5 minutes gives "1 day and 5 minutes", and 2 days, 3 hours and 0
        /// minutes gives "2 days, 3 hours".
        /// </summary>
        public static string FormatTime(TimeSpan duration)
        {
           
            string text = null;

            if (duration.Days > 0)
            {
                if (duration.Hours == 0)
                {
                    if (duration.Days == 1)
                        text = string.Format("{0}{1} day and ", text, duration.Days);
                    else
                        text = string.Format("{0}{1} days and ", text, duration.Days);
                }
                else
                {
                    if (duration.Days == 1)
                        text = string.Format("{0}{1} day, ", text, duration.Days);
                    else
                        text = string.Format("{0}{1} days, ", text, duration.Days);
                }
            }

            if (duration.Hours > 0)
            {
                if (duration.Minutes == 0)
                {
                    if (duration.Hours == 1)
                        text = string.Format("{0}{1} hour", text, duration.Hours);
                    else
                        text = string.Format("{0}{1} hours", text, duration.Hours);
                }
                else
                {
                    if (duration.Hours == 1)
                        text = string.Format("{0}{1} hour and ", text, duration.Hours);
                    else
                        text = string.Format("{0}{1} hours and ", text, duration.Hours);
                }
            }

            if (duration.Minutes > 0)
            {
                if (duration.Minutes == 1)
                    text = string.Format("{0}{1} minute", text, duration.Minutes);
                else
                    text = string.Format("{0}{1} minutes", text, duration.Minutes);
            }
            // Returns null when the duration has no whole minute, hour or day.
            return text;
        }

        public static List<string> GetProfilesFromDirectory()
        {
            // Lists only the top level of the Profiles folder.
            var files = Directory.GetFiles(ConnectionFunctions.FormatDirectory("Profiles\\"));
            var retVal = new List<string>();

            for (var i = 0; i != files.Length; i++)
            {
                // The path is split on the separator characters FormatDirectory returns, so the
                // last part is the bare file name.
                var parts = files[i].Split(ConnectionFunctions.FormatDirectory("\\").ToCharArray());
                if (files[i].ToLower().EndsWith(".xml"))
                {
                    // Drops the last four characters, the ".xml" extension, so "main.xml" becomes
                    // "main". A file named only ".xml" gives an empty name and is skipped.
                    var name = parts[parts.Length - 1].Substring(0,
                        parts[parts.Length - 1].Length - 4);
                    if (!string.IsNullOrEmpty(name))
                    {
                        retVal.Add(name);
                    }
                }
            }
            return retVal;
        }


        public static void CreateFolderIfNotExist(string path)
        {
            try
            {
                path = ConnectionFunctions.FormatDirectory(path);
                if (!Directory.Exists(ConnectionFunctions.FormatDirectory(path)))
                    Directory.CreateDirectory(ConnectionFunctions.FormatDirectory(path));
            }
            catch
            {
                // Any failure is rethrown as a plain Exception naming the formatted path.
                throw new Exception("ERROR: CreateFolderIfNotExist, Information: " + path);
            }
        }

        public static ProfileDatabase FindProfile(string configname)
        {
            // An empty list returns null, the same result as a failed search.
            if (Profiles.Count == 0)
                return null;

            // Compares names ignoring case and returns the first match or null.
            return Profiles.Find(p => p.ConfigFile.ToLower() == configname.ToLower());
        }


        public static List<string> RelocatedLockdown()
        {
            var files = Directory.GetFiles(Environment.CurrentDirectory);
            var retVal = new List<string>();

            for (var i = 0; i != files.Length; i++)
            {
                var parts = files[i].Split(ConnectionFunctions.FormatDirectory("\\").ToCharArray());
                // Matches file names in the working folder that begin with "lockdown-ix86",
                // ignoring case, and returns the bare names.
                if (parts[parts.Length - 1].ToLower().StartsWith("lockdown-ix86"))
                {
                    var name = parts[parts.Length - 1];
                    retVal.Add(name);
                }
            }
            return retVal;
        }

        public static List<string> RelocatedPlugins()
        {
            var files = Directory.GetFiles(Environment.CurrentDirectory);
            var retVal = new List<string>();

            for (var i = 0; i != files.Length; i++)
            {
                // These names are matched as lowercase substrings of the full path, so a name such
                // as "myzlib.dll" is also skipped.
                if (files[i].ToLower().Contains("wardenhandler.dll") || files[i].ToLower().Contains("zlib.dll") ||
                    files[i].ToLower().Contains("asgard3.core.dll") || files[i].ToLower().Contains("rtflib.dll") ||
                    files[i].ToLower().Contains("htmlagilitypack.dll") || files[i].ToLower().Contains("mbncsutil.dll") ||
                    files[i].ToLower().Contains("mbncsutil.dll") || files[i].ToLower().Contains("system.json.dll"))
                    continue;
                
                var parts = files[i].Split(ConnectionFunctions.FormatDirectory("\\").ToCharArray());
                if (files[i].ToLower().EndsWith(".dll"))
                {
                    var name = parts[parts.Length - 1];
                    retVal.Add(name);
                }
            }
            return retVal;
        }

        public static void SaveProfile(ProfileDatabase p)
        {
            // Writes the profile to the file named by ConfigFile, replacing that file if it
            // exists.
            using (var filestream = new StreamWriter(string.Format(ConnectionFunctions.FormatDirectory("Profiles\\{0}.xml"), p.ConfigFile)))
            {
                XmlBotProfile.Serialize(filestream, p);
            }
        }

        public static void SaveUpdate(string filename, UpdateItemDatabase db)
        {
            using (StreamWriter streamWriter = new StreamWriter(filename))
            {
                XmlUpdateDb.Serialize(streamWriter, db);
            }
        }

        /// <summary>
        /// Resets GlobalConfig to defaults first, so a missing file leaves default settings in
        /// place. A parse error in global.xml throws to the caller.
        /// </summary>
        public static void LoadGlobalConfig()
        {
            GlobalConfig = new GlobalConfigSettings();

            if (File.Exists("global.xml"))
            {
                using (TextReader filestream = new StreamReader("global.xml"))
                {
                    GlobalConfig = (GlobalConfigSettings) XmlGlobalConfig.Deserialize(filestream);
                }
            }
            else
            {
                // A missing file is created from the defaults, so the next load finds it.
                SaveGlobalConfig();
            }
        }

        public static void SaveGlobalConfig()
        {
            using (var streamWriter = new StreamWriter("global.xml"))
            {
                XmlGlobalConfig.Serialize(streamWriter, GlobalConfig);
            }
        }

        /// <summary>
        /// Bot reads updatefiles.xml; any other type reads updatehashes.xml. Both fill the same
        /// UpdateFiles field.
        /// </summary>
        public static void LoadUpdate(FileCheckType t)
        {
            if (t == FileCheckType.Bot)
            {
                UpdateFiles = new UpdateItemDatabase();

                if (File.Exists("updatefiles.xml"))
                {
                    using (TextReader filestream = new StreamReader("updatefiles.xml"))
                    {
                        UpdateFiles = (UpdateItemDatabase) XmlUpdateDb.Deserialize(filestream);
                    }
                }
                else
                {
                    // A new list gets one empty UpdateItem before it is written.
                    UpdateFiles.Items.Add(new UpdateItem());
                    SaveUpdate("updatefiles.xml", UpdateFiles);
                }
            }
            else
            {
                UpdateFiles = new UpdateItemDatabase();

                if (File.Exists("updatehashes.xml"))
                {
                    using (TextReader filestream = new StreamReader("updatehashes.xml"))
                    {
                        UpdateFiles = (UpdateItemDatabase) XmlUpdateDb.Deserialize(filestream);
                    }
                }
                else
                {
                    UpdateFiles.Items.Add(new UpdateItem());
                    SaveUpdate("updatehashes.xml", UpdateFiles);
                }
            }
        }
        #endregion


        public static int RandomNumber(int lowerBound, int upperBound)
        {
            // The upper bound is exclusive, so RandomNumber(1, 7) returns 1 to 6. Each call seeds
            // a new generator from the clock's tick count.
            return new Random((int)DateTime.Now.Ticks).Next(lowerBound, upperBound);
        }

        public static void SetDoubleBuffered(System.Windows.Forms.Control control)
        {
            // DoubleBuffered is a protected property of Control, so it is set through reflection
            // with NonPublic and Instance binding.
            typeof(System.Windows.Forms.Control).InvokeMember("DoubleBuffered",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null,
                control, new object[] { true });
        }

        /// <summary>
        /// Filled by LoadProfiles and searched by FindProfile.
        /// </summary>
        public static List<ProfileDatabase> Profiles = new List<ProfileDatabase>();
    }
}
