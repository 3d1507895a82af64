#!/usr/bin/env python3
"""Writes the blank placeholder images the program's resources name: tab-state images (16x16),
clan-rank icons (45x34), a window icon (16x16) and an icon file for the user lists (icons.bni: one
blank 28x14 icon per user flag and per product)."""
import struct, zlib, os

def png(path, w, h, rgba):
    row = b"\0" + bytes(rgba) * w
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d) & 0xffffffff)
    data = b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
    data += chunk(b"IDAT", zlib.compress(row * h)) + chunk(b"IEND", b"")
    open(path, "wb").write(data)

def ico(path, size=16):
    pixels = b"\0\0\0\0" * size * size
    mask = b"\0\0\0\0" * size
    dib = struct.pack("<IiiHHIIiiII", 40, size, size * 2, 1, 32, 0, len(pixels) + len(mask), 0, 0, 0, 0) + pixels + mask
    open(path, "wb").write(struct.pack("<HHH", 0, 1, 1) + struct.pack("<BBBBHHII", size, size, 0, 0, 1, 32, len(dib), 22) + dib)

here = os.path.dirname(os.path.abspath(__file__))
for name in ["red", "green", "blue", "yellow", "black"]:
    png(os.path.join(here, name + ".png"), 16, 16, (0, 0, 0, 0))
for i in range(5):
    png(os.path.join(here, "Clan%d.png" % i), 45, 34, (0, 0, 0, 0))
ico(os.path.join(here, "Asgard3.ico"))

def bni(path, icons):
    """icons: (flags, [product codes]); the blank images are stacked top-down in one run-length
    encoded Targa, one run per row."""
    w, h = 28, 14
    entries = b""
    for flags, codes in icons:
        entries += struct.pack("<Iii", flags, w, h)
        if flags == 0:
            entries += b"".join(c[::-1].encode() for c in codes) + struct.pack("<I", 0)
    offset = 16 + len(entries)
    tga = struct.pack("<BBBHHBHHHHBB", 0, 0, 10, 0, 0, 0, 0, 0, w, h * len(icons), 32, 0x28)
    tga += bytes((0x80 | (w - 1), 0, 0, 0, 0)) * h * len(icons)
    open(path, "wb").write(struct.pack("<IHHiI", 16, 1, 0, len(icons), offset) + entries + tga)

bni(os.path.join(here, "icons.bni"), [(0x01, []), (0x08, []), (0x02, []), (0x04, []), (0x40, []), (0x20, []),
    (0, ["STAR"]), (0, ["SEXP"]), (0, ["W2BN"]), (0, ["D2DV"]), (0, ["D2XP"]), (0, ["WAR3"]), (0, ["W3XP"]), (0, ["CHAT"])])
