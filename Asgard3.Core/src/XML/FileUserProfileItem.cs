/*
 * FileManager's background worker runs Save after Enqueue, writing the profile to disk as XML.
 */
using System.IO;
using System.Xml.Serialization;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Core.XML
{
    /// <summary>
    /// A queued save of one profile to Profiles\&lt;ConfigFile&gt;.xml.
    /// </summary>
    public class FileUserProfileItem : FileItem
    {
        public ProfileDatabase ProfileDatabase { get; set; }

        public FileUserProfileItem(ProfileDatabase profileDatabase)
        {
            this.ProfileDatabase = profileDatabase;
        }

        public override void Save()
        {
            // Any failure, such as a missing Profiles folder or a locked file, is swallowed, so
            // the worker still goes on to the next queued item.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ProfileDatabase));
                using (TextWriter writer = new StreamWriter(ConnectionFunctions.FormatDirectory("Profiles\\") + this.ProfileDatabase.ConfigFile + ".xml"))
                {
                    serializer.Serialize(writer, this.ProfileDatabase);
                }
            }
            catch { }
        }
    }
}
