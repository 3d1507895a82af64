/*
 * Describes one file for the updater: its local path, download address, type, stored CRC-32 value
 * and creation time, all saved as XML properties.
 */
using System;
using System.Xml.Serialization;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Core.XML
{
    public class UpdateItem
    {
        #region Props
        string path = "Asgard3.Core.dll";
        string url = "http://updates.example/downloads/asgard3/Asgard3.Core.dll";
        /// <summary>
        /// Zero until assigned.
        /// </summary>
        uint crc32;
        /// <summary>
        /// Defaults to the moment of construction; a loaded item gets the saved value instead.
        /// </summary>
        DateTime created = DateTime.Now;
        UpdateType utype;
        #endregion

        #region  Properties
        public string FilePath
        {
            get
            {
                return path;
            }
            set
            {
                // The path is normalised by FormatDirectory on every assignment, including during
                // XML load, but the initial default is not passed through it.
                path = ConnectionFunctions.FormatDirectory(value);
            }
        }

        public string FileURL
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        public UpdateType Type
        {
            get
            {
                return utype;
            }
            set
            {
                utype = value;
            }
        }

        public uint Crc32
        {
            get
            {
                return crc32;
            }
            set
            {
                crc32 = value;
            }
        }

        public DateTime Created
        {
            get
            {
                return created;
            }
            set
            {
                created = value;
            }
        }
        #endregion
    }
}
