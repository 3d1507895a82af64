/*
 * Keeps one process-wide set of chat icons, loaded from an icon file through MBNCSUtil's
 * BniFileParser. Each icon is held twice: as an IconItem with its flag and product-code rules, and
 * as an image in a shared ImageList. ProcessIcons routes to SetIcons, which loads only when
 * nothing is loaded yet, or to UpdateIcons, which always reloads. A load runs on the main form's
 * thread, clears both collections, fills them in file order, sets IsLoaded and raises
 * IconsUpdated. GetIcon then maps a product code and user flags to an icon index, with 0 as the
 * fallback.
 */
using System;
using System.Collections.Generic;
using MBNCSUtil.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Asgard3.Core.BattleNetClient
{
    public static class Icons
    {
        public static bool IsLoaded { get; set; }
        public static List<IconItem> MyIcons = new List<IconItem>();
        public static ImageList MyImages = new ImageList();

        public enum ProcessType
        {
            Set = 0,
            Update = 1
        }

        public static void ProcessIcons(ProcessType t, object objIcon)
        {
            if (t == ProcessType.Set)
                SetIcons(objIcon);
            if (t == ProcessType.Update)
                UpdateIcons(objIcon);
        }

        public static void SetIcons(object objIcons)
        {
            // Both collections being non-empty means an earlier load succeeded, so a Set request
            // does not read the file again.
            if (MyImages.Images.Count > 0 && MyIcons.Count > 0)
                return;
            UpdateIcons(objIcons);
        }

        public delegate void DelIconsUpdated();
        public static event DelIconsUpdated IconsUpdated;


        public static void UpdateIcons(object objIcons)
        {
            // Nothing is loaded in command-line mode or before the main form exists, and both
            // collections stay as they were.
            if (ConnectionFunctions.IsCLI)
                return;

            if (ConnectionFunctions.Main == null)
                return;

            // ImageList belongs to the UI, so a call from another thread is re-run on the form's
            // thread; Invoke waits for that load, and this call then returns.
            if (ConnectionFunctions.Main.InvokeRequired)
            {
                ConnectionFunctions.EmptyDelegate d = delegate
                {
                    UpdateIcons(objIcons);
                };
                ConnectionFunctions.Main.Invoke(d);
                return;
            }


            var parser = new BniFileParser((string)objIcons);
            MyImages.Images.Clear();
            MyIcons.Clear();
            // Every image is sized from the first icon, so the file must hold at least one icon;
            // an empty list throws here, after both collections were already cleared.
            MyImages.ImageSize = parser.AllIcons[0].Image.Size;
            int index = 0;
            foreach (BniIcon icon in parser.AllIcons)
            {
                // IconItem.Index counts from 0 while the image key is taken after the increment,
                // so the first icon has Index 0 and key "1".
                MyIcons.Add(new IconItem(index++, icon.Image, icon.UserFlags, icon.SoftwareProductCodes));
                MyImages.Images.Add(index.ToString(), icon.Image);
            }

            IsLoaded = true;
            try
            {
                // Raising an event with no subscribers throws NullReferenceException; the empty
                // catch swallows that and any exception from a handler.
                IconsUpdated();
            }
            catch
            {
            }
        }

        public static int GetIcon(string ProductID, int Flags)
        {
            if (MyImages.Images.Count == 0 && MyIcons.Count == 0)
                return 0;

            foreach (IconItem i in MyIcons)
            {
                // An empty product code forces Flags to 32, so the flag test below runs even when
                // the caller passed 0 or 16.
                if (string.IsNullOrEmpty(ProductID))
                    Flags = 32;

                switch (Flags)
                {
                    // Flags 0 and 16 skip the flag test, so for those values only the product code
                    // list decides.
                    case 0:
                    case 16:
                        break;
                    default:
                        // Matches when every bit of the icon's UserFlags is also set in Flags:
                        // Flags 0x0A matches an icon with 0x02 but not one with 0x04, and an icon
                        // with UserFlags 0 matches any value that reaches this test.
                        if ((i.UserFlags & Flags) == i.UserFlags)
                            return i.Index;
                        break;
                }

                // Icons are checked in file order, and the first match by flags or by product code
                // wins.
                for (int j = 0; j != i.SoftwareProductCodes.Length; j++)
                {
                    if (i.SoftwareProductCodes[j] == ProductID)
                        return i.Index;
                }
            }
            return 0;
        }
    }

    public class IconItem
    {
        public int Index { get; set; }
        public Image Image { get; set; }
        public int UserFlags { get; set; }
        public string[] SoftwareProductCodes { get; set; }

        public IconItem(int index, Image iconImage, int userflags, string[] productcode)
        {
            Index = index;
            Image = iconImage;
            UserFlags = userflags;
            SoftwareProductCodes = productcode;
        }
    }
}
