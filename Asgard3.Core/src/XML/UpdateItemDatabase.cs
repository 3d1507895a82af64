using System.Collections.Generic;
using System.Xml.Serialization;

namespace Asgard3.Core.XML
{
    // Storage class for UpdateData Eg UpdateItems.
    public class UpdateItemDatabase
    {
        object locklist = new object();

        #region UpdateItems
        [XmlArray("Files")]
        [XmlArrayItem("File")]
        // The saved list
        public List<UpdateItem> Items 
        {
            get
            {
                return itemlist;
            }
            set
            {
                // The lock covers only the swap of the list reference.
                lock (locklist)
                    itemlist = value;
            }
        }

        // Temporary list in memory.
        List<UpdateItem> itemlist = new List<UpdateItem>();
        #endregion
    }
}
