/*
 * Declares enums naming the file-check and update categories.
 */
using System.Windows.Forms;

namespace Asgard3.Core.XML
{
     public enum FileCheckType
     {
         Hashes = 0x01,
         Bot = 0x02,
         OSInfo = 0x03,
         Style = 0x04
     }

     /// <summary>
     /// Only Core is set explicitly; the rest count up from it, so Patch is 10.
     /// </summary>
     public enum UpdateType
     {
         Core = 0x00,
         Bot,
         Hashes,
         Plugin,
         Style,
         Debug,
         Other,
         Critical,
         Manual,
         Optional,
         Patch
     }

}
