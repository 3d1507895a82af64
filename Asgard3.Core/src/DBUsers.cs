/*
 * Holds the user list that XmlSerializer writes and reads under a DatabaseClass root, as a Users
 * element containing one User element per entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Asgard3.Core.Database;

namespace Asgard3.Core {
    [XmlRoot("DatabaseClass")]
    public class DBUsers {

        private object lockdb = new object();

        private List<DbUser> _users = new List<DbUser>();

        [XmlArray("Users"), XmlArrayItem("User")]
        public List<DbUser> users {
            get { return _users; }
            set {
                // The lock guards only replacement of the whole list, such as a deserializer
                // assigning it.
                lock(lockdb) {
                    _users = value;
                }
            }
        }
    }
}
