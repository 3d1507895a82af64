// Stand-in for the MBNCSUtil library: reads a Battle.net icon file (.bni): a header, one entry per
// icon (flags, size, product codes) and one Targa image holding the icons stacked top to bottom.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace MBNCSUtil.Data
{
    public class BniIcon
    {
        public BniIcon(Image image, int userFlags, string[] softwareProductCodes)
        {
            Image = image;
            UserFlags = userFlags;
            SoftwareProductCodes = softwareProductCodes;
        }

        public Image Image { get; private set; }
        public int UserFlags { get; private set; }
        public string[] SoftwareProductCodes { get; private set; }
    }

    public class BniFileParser
    {
        public BniFileParser(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.ReadUInt32(); // header size
                reader.ReadUInt16(); // version
                reader.ReadUInt16();
                int count = reader.ReadInt32();
                uint imageOffset = reader.ReadUInt32();

                var flags = new int[count];
                var sizes = new Size[count];
                var codes = new string[count][];
                for (int i = 0; i < count; i++)
                {
                    flags[i] = reader.ReadInt32();
                    sizes[i] = new Size(reader.ReadInt32(), reader.ReadInt32());
                    var list = new List<string>();
                    // Only icons without flags carry a zero-terminated list of product codes.
                    if (flags[i] == 0)
                    {
                        for (uint code = reader.ReadUInt32(); code != 0; code = reader.ReadUInt32())
                        {
                            byte[] b = BitConverter.GetBytes(code);
                            Array.Reverse(b);
                            list.Add(System.Text.Encoding.ASCII.GetString(b));
                        }
                    }
                    codes[i] = list.ToArray();
                }

                reader.BaseStream.Position = imageOffset;
                Bitmap whole = ReadTarga(reader);
                AllIcons = new BniIcon[count];
                int top = 0;
                for (int i = 0; i < count; i++)
                {
                    var icon = whole.Clone(new Rectangle(new Point(0, top), sizes[i]), whole.PixelFormat);
                    top += sizes[i].Height;
                    AllIcons[i] = new BniIcon(icon, flags[i], codes[i]);
                }
            }
        }

        public BniIcon[] AllIcons { get; private set; }

        /// <summary>
        /// Reads a 24 or 32 bit true-colour Targa image, plain (type 2) or run-length encoded (type 10).
        /// </summary>
        private static Bitmap ReadTarga(BinaryReader reader)
        {
            byte idLength = reader.ReadByte();
            reader.ReadByte(); // colour map type
            byte type = reader.ReadByte();
            reader.ReadBytes(9); // colour map spec and origin
            int width = reader.ReadUInt16();
            int height = reader.ReadUInt16();
            int bytesPerPixel = reader.ReadByte() / 8;
            bool topDown = (reader.ReadByte() & 0x20) != 0;
            reader.ReadBytes(idLength);

            var pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length;)
            {
                int run = 1;
                bool repeat = false;
                if (type == 10)
                {
                    byte head = reader.ReadByte();
                    run = (head & 0x7f) + 1;
                    repeat = (head & 0x80) != 0;
                }
                Color c = Color.Empty;
                for (int j = 0; j < run && i < pixels.Length; j++, i++)
                {
                    if (j == 0 || !repeat)
                    {
                        byte[] p = reader.ReadBytes(bytesPerPixel);
                        c = Color.FromArgb(bytesPerPixel == 4 ? p[3] : 255, p[2], p[1], p[0]);
                    }
                    pixels[i] = c;
                }
            }

            var bitmap = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, topDown ? y : height - 1 - y, pixels[y * width + x]);
            return bitmap;
        }
    }
}
