#!/usr/bin/python3
# Stands in for the XACT tool: writes placeholder Content/Audio/GameAudio.xgs (one category, the cue variable MusicPitch),
# "Wave Bank.xwb" (two silent 16-bit mono PCM waves), "Streaming Bank.xwb" (no waves: MonoGame DesktopGL cannot stream
# XACT, so the songs are in the in-memory bank) and "Sound Bank.xsb" (one simple cue per name the game plays).
# Run once from anywhere: /usr/bin/python3 xact.py
import os, struct

AUDIO = os.path.join(os.path.dirname(os.path.abspath(__file__)), "../../../001_iPad635/Content/Audio")
SONGS = ["Trance song", "Bach fugue", "Funky club song", "Multiplayer"]
EFFECTS = ["Countdown", "Countdown-final", "Pulse Ring", "Echo Spawn", "Collect Crystal", "Saw", "Echo Explosion",
           "Scream", "Death"]
RATE = 22050

def save(name, data):
    os.makedirs(AUDIO, exist_ok=True)
    with open(os.path.join(AUDIO, name), "wb") as f:
        f.write(data)

def head(magic, version):  # magic, tool and format version, crc, last modified, platform
    return magic + struct.pack("<HHHIIB", 46, version, 0, 0, 0, 1)

# Settings: 1 category "Global" (no instance limit, 0 dB), 1 public cue-instance variable MusicPitch 0..100.
cats, names, var = 77, 100, 87
xgs = head(b"XGSF", 42) + struct.pack("<7H11I", 1, 1, 0, 0, 0, 0, 0, cats, var, 0, 0, 0, 0, names, names + 7, 0, 0, 0)
xgs += struct.pack("<BHHBHBB", 255, 0, 0, 0, 0, 180, 0) + struct.pack("<Bfff", 5, 0, 0, 100) + b"Global\0MusicPitch\0"
save("GameAudio.xgs", xgs)

def wavebank(name, waves):
    meta, play = 148, 2048
    xwb = b"WBND" + struct.pack("<ii", 46, 44) + struct.pack("<10i", 52, 96, meta, 24 * len(waves), 0, 0, 0, 0, play,
                                                             sum(map(len, waves)))
    xwb += struct.pack("<ii64siii", 0, len(waves), name.encode(), 24, 64, 2048).ljust(96, b"\0")
    offset = 0
    for w in waves:  # PCM, 1 channel, RATE, block align 2, 16 bits
        xwb += struct.pack("<iIiiii", 0, 1 << 2 | RATE << 5 | 2 << 23 | 1 << 31, offset, len(w), 0, 0)
        offset += len(w)
    save(name + ".xwb", xwb.ljust(play, b"\0") + b"".join(waves))

wavebank("Wave Bank", [bytes(RATE // 5), bytes(RATE * 2)])  # 0.1 s for effects, 1 s for songs
wavebank("Streaming Bank", [])

cues = EFFECTS + SONGS
table = b"\0".join(c.encode() for c in cues) + b"\0"
sounds, simple, names = 138, 138 + 12 * len(cues), 138 + 17 * len(cues)
xsb = head(b"SDBK", 43) + struct.pack("<HHHHBHHH10I", len(cues), 0, 0, len(cues), 1, len(cues), len(table), 0,
                                      simple, 0, names, 0, 0, 0, 74, 0, 0, 0)
xsb += b"Wave Bank".ljust(64, b"\0")
for i, c in enumerate(cues):  # simple sound: category 0, 0 dB, no pitch, one track of wave bank 0
    xsb += struct.pack("<BHBhBHHB", 0, 0, 180, 0, 0, 12, int(c in SONGS), 0)
for i in range(len(cues)):
    xsb += struct.pack("<BI", 0, sounds + 12 * i)
save("Sound Bank.xsb", xsb + table)
