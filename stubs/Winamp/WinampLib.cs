// Stand-in for the Winamp player and the WinampLib layer that drives it (the real one sends window
// messages to the running player, a Windows program this machine lacks). This player keeps its
// state in the calling program: a playlist read from Winamp.m3u in the working directory (the
// programs' bin/; #EXTINF titles, else the file name without its extension), a position, and
// playing, paused or stopped. The title shows the state as Winamp's window title does.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Winamp
{
    public static class WinampLib
    {
        public const string PlaylistFile = "Winamp.m3u";
        static int position;
        static string state = "Stopped";

        /// <summary>
        /// The playlist's titles, read from the file on each call so edits show at once.
        /// </summary>
        static List<string> Titles()
        {
            var titles = new List<string>();
            string title = null;
            foreach (string line in File.Exists(PlaylistFile) ? File.ReadAllLines(PlaylistFile) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("#EXTINF:") && text.Contains(","))
                    title = text.Substring(text.IndexOf(',') + 1);
                else if (text.Length > 0 && !text.StartsWith("#"))
                {
                    titles.Add(title ?? Path.GetFileNameWithoutExtension(text.Replace('\\', '/')));
                    title = null;
                }
            }
            return titles;
        }

        public static void Play()
        {
            state = "Playing";
        }

        public static void Stop()
        {
            state = "Stopped";
        }

        /// <summary>
        /// Pauses while playing and resumes while paused, as Winamp's pause button does.
        /// </summary>
        public static void Pause()
        {
            if (state != "Stopped")
                state = state == "Paused" ? "Playing" : "Paused";
        }

        public static void NextTrack()
        {
            int count = GetTrackCount();
            position = count == 0 ? 0 : (position + 1) % count;
        }

        public static void PrevTrack()
        {
            int count = GetTrackCount();
            position = count == 0 ? 0 : (position + count - 1) % count;
        }

        /// <summary>
        /// The 0-based position in the playlist.
        /// </summary>
        public static int GetPlaylistPosition()
        {
            return position;
        }

        public static int GetTrackCount()
        {
            return Titles().Count;
        }

        public static void SetPlaylistPosition(int index)
        {
            position = index;
        }

        public static string GetCurrentSongTitle()
        {
            string title = Titles().ElementAtOrDefault(position) ?? "";
            return state == "Playing" ? title : title + " [" + state + "]";
        }
    }
}
