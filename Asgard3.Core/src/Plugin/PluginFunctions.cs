/*
 * Static helpers shared by plugins and the UI: double buffering for any control, a drive space
 * report, shortcuts for building menu items, and two folder scanners for plugin DLLs. Both
 * scanners read each DLL into memory, pick public classes that implement an interface, and create
 * them with no arguments. GetPlugins returns the created objects. UpdatePlugins turns each IPlugin
 * into an update entry and then clears the shared m_first flag.
 */
namespace Asgard3.Core.Plugin
{
    using Asgard3.Core.BattleNetClient;

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Asgard3.Core.XML;
    using System.Linq;

    public static class PluginFunctions
    {
        /// <summary>
        /// Being an extension method, it is called as control.SetDoubleBuffered(). Because the
        /// property is not public, it has to be set through InvokeMember.
        /// </summary>
        public static void SetDoubleBuffered(this Control control)
        {
            typeof(Control).InvokeMember("DoubleBuffered",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null,
                control, new object[] { true });
        }

        /// <summary>
        /// Lists fixed and removable ready drives in whole gigabytes, rounded down, and ends with a
        /// totals line.
        /// </summary>
        public static List<string> DriveInformation()
        {
            DriveInfo[] Drives = DriveInfo.GetDrives();
            List<string> lines = new List<string>();

            long FreeWindowsSpace = 0;
            long TotalWindowsSpace = 0;
            // DriveCount is also the index shown next to each drive name. It goes up only after
            // that drive's line is added, so the first listed drive shows "(0)".
            int DriveCount = 0;

            lines.Add("Drive Information");

            foreach (DriveInfo drive in Drives)
            {
                // Gives Drive Information
                if (drive.IsReady == false)
                    continue;
                // Only fixed and removable drives count, so network, optical and RAM drives are
                // left out of both the lines and the totals.
                if (!drive.DriveType.Equals(DriveType.Fixed) && !drive.DriveType.Equals(DriveType.Removable))
                    continue;

                // Integer division, e.g. 1.9 GB of free space is reported as 1GB.
                long tFreeWindowsSpace = drive.AvailableFreeSpace / 1024 / 1024 / 1024;
                // Used is worked out from two values that were each rounded down, so it can be
                // off. For example, 10.2 GB total becomes 10 and 1.9 GB free becomes 1, which
                // gives 9GB used even though the real figure is 8.3.
                long tTotalWindowsSpace = drive.TotalSize / 1024 / 1024 / 1024;

                lines.Add(String.Format("Drive: {0}({1}), Total: {2}GB, Free: {3}GB, Used: {4}GB", 
                    drive.Name, DriveCount, tTotalWindowsSpace, tFreeWindowsSpace, tTotalWindowsSpace - tFreeWindowsSpace));

                // The totals add up values that were already rounded, so each drive can lose up to
                // nearly a gigabyte in them.
                FreeWindowsSpace += tFreeWindowsSpace;
                TotalWindowsSpace += tTotalWindowsSpace;
                DriveCount += 1;                
            }

            // The placeholders are out of order on purpose so that the drive count leads the text.
            lines.Add(String.Format("Drives: {3} | (Total: {0}GB, Free: {1}GB, Used: {2}GB)", TotalWindowsSpace, FreeWindowsSpace, TotalWindowsSpace - FreeWindowsSpace, DriveCount));

            return lines;
        }

        /// <summary>
        /// Every overload sets Name and Text and attaches the handler to Click. The other overloads
        /// also set an image, shortcut keys or the checked state.
        /// </summary>
        public static ToolStripMenuItem NewToolMenu(string name, string text, EventHandler e)
        {
            var retVal = new ToolStripMenuItem
            {
                Name = name,
                Text = text
            };

            retVal.Click += e;

            return retVal;
        }

        public static ToolStripMenuItem NewToolMenu(string name, string text, EventHandler e, Image Image)
        {
            var retVal = new ToolStripMenuItem
            {
                Name = name,
                Image = Image,
                Text = text
            };
            retVal.Click += e;
            return retVal;
        }

        public static ToolStripMenuItem NewToolMenu(string name, string text, Keys key, EventHandler e)
        {
            var retVal = new ToolStripMenuItem
            {
                Name = name,
                Text = text,
                ShortcutKeys = key
            };
            retVal.Click += e;
            return retVal;
        }

        public static ToolStripMenuItem NewToolMenu(string name, string text, EventHandler e, bool ischecked)
        {
            var retVal = new ToolStripMenuItem
            {
                Name = name,
                Text = text
            };
            retVal.Click += e;
            retVal.Checked = ischecked;
            return retVal;
        }

        /// <summary>
        /// Loads each DLL from its bytes, so the file is not locked, and creates every public class
        /// implementing T. It needs a parameterless constructor.
        /// </summary>
        public static List<T> GetPlugins<T>(string folder)
        {
            var files = Directory.GetFiles(ConnectionFunctions.FormatDirectory(folder), "*.dll");
            var retVal = new List<T>();

            foreach (var file in files)
            {
                // If any step fails for a file, the catch skips the rest of that file. Types from
                // the same file that were already created stay in the list.
                try
                {
                    if (!Directory.Exists("Temp"))
                        Directory.CreateDirectory("Temp");

                    // An assembly loaded from bytes has no file location, so plugin code cannot
                    // find its own DLL through the assembly.
                    var assembly = Assembly.Load(File.ReadAllBytes(file));

                    foreach (
                    
                        var type in assembly.GetTypes().Where(type => type.IsClass && !type.IsNotPublic && type.GetInterfaces().Contains(typeof (T))))
                    {
                        retVal.Add((T) Activator.CreateInstance(type));
                    }
                }
                catch
                { }
            }
            return retVal;
        }

        public static bool m_first = true;


        /// <summary>
        /// Builds one update entry per plugin type, placing the file under Plugins with the
        /// plugin's own file name and URL.
        /// </summary>
        public static List<UpdateItem> UpdatePlugins(string folder)
        {
            var files = Directory.GetFiles(ConnectionFunctions.FormatDirectory(folder) ?? "", "*.dll");
            var retVal = new List<UpdateItem>();

            foreach (var file in files)
            {
                try
                {
                    var assembly = Assembly.Load(File.ReadAllBytes(ConnectionFunctions.FormatDirectory(file)));

                    foreach (
                        var type in assembly.GetTypes().Where(type => type.IsClass && !type.IsNotPublic && type.GetInterfaces().Contains(typeof (IPlugin))))
                    {
                        // Each plugin is created only to read its Filename and URL. Its
                        // constructor still runs, so a constructor that throws leaves that file
                        // out of the update list.
                        var plugin = (IPlugin) Activator.CreateInstance(type);
                        retVal.Add(new UpdateItem()
                        {
                            FilePath = ConnectionFunctions.FormatDirectory("Plugins\\" + plugin.Filename),
                            FileURL = plugin.URL,
                            Type = UpdateType.Plugin
                        });
                    }
                }
                catch
                { }
            }
            // The flag is cleared after every scan, even one that found no DLLs or no plugins.
            m_first = false;
            return retVal;
        }
    }
}
