#!/usr/bin/env python3
"""Writes the placeholder images the program's resources name: tab-state squares (16x16, in the
colour each is named for), blank clan-rank icons (45x34) and a blank window icon (16x16)."""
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
for name, rgba in [("red", (255, 0, 0, 255)), ("green", (0, 160, 0, 255)), ("blue", (0, 0, 255, 255)),
                   ("yellow", (255, 215, 0, 255)), ("black", (0, 0, 0, 255))]:
    png(os.path.join(here, name + ".png"), 16, 16, rgba)
for i in range(5):
    png(os.path.join(here, "Clan%d.png" % i), 45, 34, (0, 0, 0, 0))
ico(os.path.join(here, "Asgard3.ico"))
