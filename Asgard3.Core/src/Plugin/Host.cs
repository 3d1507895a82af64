/*
 * Defines the contract between the bot and its plugins: IPlugin is what a plugin exposes, and
 * IHost, handed to IPlugin.Initialize, is what the plugin calls back into, from registering chat
 * commands with their DbFlags to reading settings, writing chat and replying to users. The
 * delegates give the shapes of the command, chat and parse callbacks, and CommandLocation travels
 * with each command callback and each reply.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using MBNCSUtil;
using Asgard3.Core.Database;
using Asgard3.Core.XML;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Core.Plugin
{
    public delegate void ParseCallback(DataReader dr);

    /// <summary>
    /// AddCommand registers a handler of this shape under a command name.
    /// </summary>
    public delegate void ParseCommand(string command, UserItem u, string message, CommandLocation commandLocation);
    public delegate void PluginAddChat(IPlugin plug, Color color, string text);
    public delegate void ChatCallback(string username, byte[] data, int ping, int flags);

    /// <summary>
    /// Values are single bits, but the enum lacks [Flags]: Channel | Whisper still works and equals
    /// 0x06, yet ToString prints "6" instead of member names.
    /// </summary>
    public enum CommandLocation
    { 
        InBot = 0x01,
        Channel = 0x02,
        Whisper = 0x04,
        DoNotWhisper = 0x08,
        Force = 0x10,
        Botnet = 0x20,
        Telnet = 0x40,
    }

    public enum FormatUserNameType
    {
        Show_Realm_Always,
        Show_Realm_Normal,
        Hide_Realm_Always,
        StrippedContains
    }

    public interface IHost
    {
        void AddCommand( string commandName, DbFlags flags, ParseCommand commandCallBack);
        void RemoveCommand(string commandName);

        event PluginAddChat EventPluginAddChat;

        string FormatUsername(string username, FormatUserNameType typ);

        void ShowForm(object frm);

        void SaveSetting(string variablename, object variable);
        object GetSetting(string variablename);

        void UnloadProfile();

        void SetPluginMenu(ToolStripMenuItem menu);
        void RemovePluginMenu(ToolStripMenuItem menu);

        BattleNetClient.BattleNetClient Client { get; set; }
        UserDatabaseList UserDatabase { get; set; }

        /// <summary>
        /// These two dictionaries expose, keyed by command name, the same callback and DbFlags
        /// types that AddCommand takes.
        /// </summary>
        Dictionary<string, ParseCommand> CommandDictionary { get; }
        Dictionary<string, DbFlags> CommandFlags { get; }

        void AddChat(Color chatColor, string msg);

        void ShowProfileConfigWindow();

        TabPage AddListView(string name, ucListView lstView);
        void RemoveListView(TabPage tp);

        string GetProfileFilename();

        ProfileDatabase GetEntireProfile();
        void SaveProfile(ProfileDatabase pd);

        void Respond(UserItem u, string message, CommandLocation commandLocation);
        /// <summary>
        /// This overload takes a format string and its arguments instead of a finished message.
        /// </summary>
        void Respond(UserItem u, CommandLocation commandLocation, string format, params object[] objs );

        bool CanDoCommand(string username, DbFlags flags, CommandLocation commandLocation);
        void UnloadPlugin();
    }

    public interface IPlugin
    {
        string Author { get; }

        string Name { get; }
        string Description { get; }
        string Filename { get; }
        string URL { get; }
        void Initialize(IHost host);

        void Unload();
    }
}
