/*
 * Checks update files in the background and fetches them through BotCore. Execute queues the work
 * on the thread pool. The OSInfo check type does nothing; the other types first download and load
 * an update manifest, then go through its items. For each item, a missing file is downloaded, and
 * an existing one goes to BotCore.CheckForUpdate when its CRC or age suggests a change.
 * BotCore.IsDownloading is raised for as long as the work runs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.XML;

namespace Asgard3_CLI {
    public class CheckFiles {
        private readonly FileCheckType _check;

        public void Execute() {
            // Method groups have no type of their own, so one branch is wrapped in a WaitCallback
            // to give the conditional expression a type.
            ThreadPool.QueueUserWorkItem(_check == FileCheckType.OSInfo ? new WaitCallback(DoOS) : DoWork);
        }

        public CheckFiles(FileCheckType check) {
            _check = check;
        }

        private static void DoOS(object o) {
            // Ignored
        }

        private static bool IsInsideBaseFolder(string path) {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path)) return false;
            var baseDir = Path.GetFullPath(".").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Takes everything before the last separator as the folder. For example,
        /// "Hashes/WAR3/x.mpq" gives "Hashes/WAR3", while a single-segment name gives null and
        /// nothing is created.
        /// </summary>
        private static void CreateDirectories(UpdateItem i) {
            //Just incase all the folders do not exist.
            if (!IsInsideBaseFolder(i.FilePath)) return;
            // FilePath already carries this system's separator (UpdateItem formats it).
            var directoryName = i.FilePath.Split(Path.DirectorySeparatorChar).Length > 1 ? i.FilePath.Substring(0, i.FilePath.LastIndexOf(Path.DirectorySeparatorChar)) : null;
            if (!string.IsNullOrEmpty(directoryName)) {
                if (!Directory.Exists(directoryName)) Directory.CreateDirectory(ConnectionFunctions.FormatDirectory(directoryName));
            }
        }

        private void DoWork(object o) {
            BotCore.IsDownloading = true;
            if (_check == FileCheckType.Hashes) {
                BotCore.DownloadFile(new UpdateItem { Type = UpdateType.Other, FilePath = "updatehashes.xml", FileURL = @"http://updates.example/downloads/asgard3/updatehashes.xml" });
                Functions.LoadUpdate(_check);
                Console.WriteLine(Resources.CheckingHashes);
            }
            if (_check == FileCheckType.Bot) {
                BotCore.DownloadFile(new UpdateItem { Type = UpdateType.Other, FilePath = "updatefiles.xml", FileURL = @"http://updates.example/downloads/asgard3/updatefiles.xml" });
                Functions.LoadUpdate(_check);
            }
            // A Bot check drops plugin entries from the manifest, so plugins are not fetched by
            // it.
            if (_check == FileCheckType.Bot) Functions.UpdateFiles.Items.RemoveAll(i => i.Type == UpdateType.Plugin);
            foreach (var file in Functions.UpdateFiles.Items) {
                // Manual items are never touched.
                if (file.Type != UpdateType.Manual) {
                    if (!File.Exists(file.FilePath ?? "")) {
                        CreateDirectories(file);
                        BotCore.DownloadFile(file);
                    } else {
                        // CheckForUpdate returns before downloading Optional items, so an existing
                        // optional file is kept.
                        if (file.Type == UpdateType.Optional) {
                            BotCore.CheckForUpdate(file);
                            continue;
                        }
                        // The file counts as old when it was last written before the manifest
                        // entry's Created time. This only matters for Patch items.
                        var fileChanged = File.GetLastWriteTimeUtc(file.FilePath) < file.Created;
                        var crc32 = new Crc32();
                        using (var fs = File.OpenRead(file.FilePath)) crc32.ComputeHash(fs);
                        // A CRC of 0 in the manifest means there is nothing to compare, so the
                        // server is always asked. Otherwise the server is asked only on a CRC
                        // mismatch or an old Patch file.
                        if (file.Crc32 != 0) {
                            if (file.Crc32 != crc32.CrcValue || (fileChanged && file.Type == UpdateType.Patch))
                                BotCore.CheckForUpdate(file);
                        } else {
                            BotCore.CheckForUpdate(file);
                        }
                    }
                }
            }
            BotCore.IsDownloading = false;
        }
    }
}
