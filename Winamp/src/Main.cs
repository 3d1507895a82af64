/*
 * Registers a "winamp" chat command with the host and turns its text into WinampLib calls,
 * answering the user with the current track. Initialize stores the host and registers the handler,
 * and Unload removes it, so Initialize must run first. WinampCommand checks permission and then
 * picks an overload: a one-word message goes to the string overload, and anything with a space is
 * split and goes to the array overload.
 */
using System;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;

namespace Winamp
{
    public class Main : IPlugin
    {
        private IHost _host;

        public string Author
        {
            get { return "Jordan & Taylor"; }
        }

        public string Name
        {
            get { return "Winamp Plugin 0.0.1"; }
        }

        public string Description
        {
            get { return "A winamp plugin"; }
        }

        public string Filename
        {
            get { return "Winamp.dll"; }
        }

        public string URL
        {
            get { return "http://downloads.example/downloads/asgard3/plugins/Winamp.dll"; }
        }

        public void Initialize(IHost host)
        {
            _host = host;
            // The command is registered with DbFlags.Helper, and WinampCommand later reads back
            // the flags stored under the command name.
            _host.AddCommand("winamp", DbFlags.Helper, WinampCommand);
        }

        private void WinampCommand(string command, UserItem u, string message, CommandLocation from)
        {
            if (_host.CanDoCommand(u.User.Name, _host.CommandFlags[command], from))
            {
                if (!string.IsNullOrEmpty(message))
                {
                    // Any space sends the message to the array overload, which only handles "play
                    // N". So "next " with a trailing space does nothing.
                    if (message.Contains(" "))
                    {
                        string[] parameters = message.Split(' ');
                        WinampHandle(parameters, u, from);
                    }
                    else
                        WinampHandle(message, u, from);
                }
            }
        }

        private void WinampHandle(string command, UserItem u, CommandLocation from)
        {
            // Matching ignores case, and unknown words are dropped with no reply.
            switch (command.ToLower())
            {
                case "play":
                    WinampLib.Play();
                    SendWinampMessage(u, from);
                    break;
                case "stop":
                    WinampLib.Stop();
                    SendWinampMessage(u, from);
                    break;
                case "pause":
                    WinampLib.Pause();
                    SendWinampMessage(u, from);
                    break;
                case "next":
                    WinampLib.NextTrack();
                    SendWinampMessage(u, from);
                    break;
                case "prev":
                    WinampLib.PrevTrack();
                    SendWinampMessage(u, from);
                    break;
                case "song":
                case "track":
                case "mp3":
                    SendWinampMessage(u, from);
                    break;
            }
        }

        private void SendWinampMessage(UserItem u, CommandLocation from)
        {
            // The playlist position is zero-based, so 1 is added to show a one-based position.
            _host.Respond(u, from, "Winamp - ({0}/{1}) - {2}", (WinampLib.GetPlaylistPosition() + 1), WinampLib.GetTrackCount(), WinampLib.GetCurrentSongTitle());
        }

        private void WinampHandle(string[] parameters, UserItem u, CommandLocation from)
        {
            int trackNumber = 0;
            // "play " with nothing after the space leaves parameters[1] empty, so nothing happens.
            if (!string.IsNullOrEmpty(parameters[0]) && parameters[0].ToLower() == "play")
                if (parameters.Length > 1 && !string.IsNullOrEmpty(parameters[1]))
                {
                    // With 10 tracks, "play 3" becomes position 2, and "play 15" becomes 14, which
                    // wraps to 0. "play -5" is clamped to 0. "play abc" fails to parse, so the
                    // position is kept and only Play runs.
                    bool success = int.TryParse(parameters[1], out trackNumber);
                    if (trackNumber > 0)
                        trackNumber--;
                    if (trackNumber >= WinampLib.GetTrackCount())
                        trackNumber = 0;
                    if (trackNumber < 0)
                        trackNumber = 0;
                    if (success)
                        WinampLib.SetPlaylistPosition(trackNumber);
                    WinampLib.Play();
                    SendWinampMessage(u, from);
                }
        }

        public void Unload()
        {
            _host.RemoveCommand("winamp");
        }
    }
}
