/*
 * Runs an update check on a thread-pool thread. For Hashes and Bot checks it downloads the
 * matching list, calls LoadUpdate, then walks Core.Functions.UpdateFiles.Items. Missing files are
 * downloaded, existing optional ones go straight to BotCore.CheckForUpdate, and the rest are
 * hashed with CRC32 and compared with the listed value. BotCore.IsDownloading is raised around the
 * work, BotCore.CancelUpdate is polled for each item, and progress goes to the update text box.
 */
using System.IO;
using System.Threading;

namespace Asgard3.Classes
{
    public class CheckFiles
    {
        private readonly Core.XML.FileCheckType _check;

        public CheckFiles(Core.XML.FileCheckType check)
        {
            _check = check;
            // Work starts as soon as the object is built, so callers need nothing else; OSInfo
            // goes to DoOS and every other type goes to DoWork.
            ThreadPool.QueueUserWorkItem(check != Core.XML.FileCheckType.OSInfo ? DoWork : (WaitCallback)DoOS);
        }

        /// <summary>
        /// Empty, so an OSInfo check ends at once without touching the update flags.
        /// </summary>
        private static void DoOS(object o)
        {

        }

        /// <summary>
        /// Makes two separate attempts: one cuts the path at its last backslash and the other uses
        /// Path.GetDirectoryName. Each attempt swallows its own exceptions, so a bad path never
        /// stops the file loop in DoWork.
        /// </summary>
        private static void CreateDirectories(Core.XML.UpdateItem i)
        {
            try
            {
                // Only paths containing a backslash have a folder part: "plugins\a.dll" splits
                // into two parts and gives the folder "plugins".
                if (i.FilePath.Split('\\').Length > 1)
                {
                    var folder = Core.BattleNetClient.ConnectionFunctions.FormatDirectory(i.FilePath.Substring(0, i.FilePath.LastIndexOf("\\", System.StringComparison.Ordinal)));

                    if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
            }
            catch
            {
            }

            try
            {
                var folder = Core.BattleNetClient.ConnectionFunctions.FormatDirectory(Path.GetDirectoryName(i.FilePath));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch
            {
            }
        }

        private void DoWork(object o)
        {
            BotCore.IsDownloading = true;
            if (_check == Core.XML.FileCheckType.Hashes)
            {
                // The list is fetched before LoadUpdate is called for the same check type.
                BotCore.DownloadFile(new Core.XML.UpdateItem
                {
                    Type = Core.XML.UpdateType.Other,
                    FilePath = @"updatehashes.xml",
                    FileURL = @"http://www.jalrorex.example/downloads/asgard3/updatehashes.xml"
                });

                Core.Functions.LoadUpdate(_check);
                BotCore.Main.AddText(BotCore.Main.UpdateRTF, System.Drawing.Color.Green, "Starting hash check.");
            }
            if (_check == Core.XML.FileCheckType.Bot)
            {
                BotCore.DownloadFile(new Core.XML.UpdateItem
                {
                    Type = Core.XML.UpdateType.Other,
                    FilePath = @"updatefiles.xml",
                    FileURL = @"http://www.jalrorex.example/downloads/asgard3/updatefiles.xml"
                });
                Core.Functions.LoadUpdate(_check);
                BotCore.Main.AddText(BotCore.Main.UpdateRTF, System.Drawing.Color.Green, "Starting file check.");

                // Added after loading as an Other item, so it is checked like any listed file and
                // survives the Critical filter below.
                Core.Functions.UpdateFiles.Items.Add(new Core.XML.UpdateItem
                {
                    FilePath = "Asgard3Launcher.exe",
                    FileURL = "http://www.jalrorex.example/downloads/asgard3/Asgard3Launcher.exe",
                    Type = Core.XML.UpdateType.Other
                });
            }

            if (_check == Core.XML.FileCheckType.Bot)
            {
                // Bot checks drop every Critical entry, while Hashes checks keep them.
                Core.Functions.UpdateFiles.Items.RemoveAll(i => i.Type == Core.XML.UpdateType.Critical);
            }

            var files = Core.Functions.UpdateFiles.Items;
            foreach (var file in files)
            {
                // Polled once per item; cancelling returns here, before the completion message is
                // written.
                if (BotCore.CancelUpdate) return;
                if (file.Type == Core.XML.UpdateType.Manual) continue;

                CreateDirectories(file);

                // A missing file is downloaded whatever its type, and no checksum is computed for
                // it.
                if (!File.Exists(file.FilePath))
                {
                    CreateDirectories(file);
                    BotCore.DownloadFile(file);
                    continue;
                }

                if (file.Type == Core.XML.UpdateType.Optional)
                {
                    BotCore.CheckForUpdate(file);
                    continue;
                }

                // True when the local copy was last written before the item's Created time; it is
                // only used for Patch items below.
                var isOutdated = File.GetLastWriteTimeUtc(file.FilePath) < file.Created;

                var crc = new Core.Crc32();
                using (var fs = File.OpenRead(file.FilePath))
                {
                    crc.ComputeHash(fs);
                }

                // With a listed Crc32 of 0 the comparison is skipped and CheckForUpdate always
                // runs. Otherwise, a mismatch triggers it, and so does an outdated Patch even when
                // its checksum matches.
                if (file.Crc32 != 0)
                {
                    if (file.Crc32 != crc.CrcValue || (isOutdated && file.Type == Core.XML.UpdateType.Patch))
                    {
                        BotCore.CheckForUpdate(file);
                    }
                }
                else
                {
                    BotCore.CheckForUpdate(file);
                }
            }
            BotCore.IsDownloading = false;

            if (_check == Core.XML.FileCheckType.Hashes)
                BotCore.Main.AddText(BotCore.Main.UpdateRTF, System.Drawing.Color.Green, "Hash check complete!");
            if (_check == Core.XML.FileCheckType.Bot)
                BotCore.Main.AddText(BotCore.Main.UpdateRTF, System.Drawing.Color.Green, "File check complete!");
        }
    }
}
