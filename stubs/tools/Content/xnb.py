#!/usr/bin/python3
# Stands in for the XNA content pipeline's texture build: writes every Texture2D the game loads as a placeholder .xnb
# (uncompressed, platform 'd', version 5, Texture2DReader, SurfaceFormat.Color) of one flat colour, and each level's
# background (Content/Levels/<name>.xnb) from its <name>.xml with the zones drawn and named.
# Run once from anywhere: /usr/bin/python3 xnb.py   (needs Debian's python3-pil and fonts-dejavu-core)
import hashlib, colorsys, os, struct, xml.etree.ElementTree as ET
from PIL import Image, ImageDraw, ImageFont

CONTENT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "../../../001_iPad635/Content")
READER = b"Microsoft.Xna.Framework.Content.Texture2DReader, Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553"
FONT = "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf"
BOX = (36, 44, 64)  # HUD boxes are tinted by the game's light bkgColour and carry light text

def colour(name):
    h = hashlib.md5(name.encode()).digest()
    return tuple(int(c * 255) for c in colorsys.hsv_to_rgb(h[0] / 255, 0.55, 0.55 + h[1] / 255 * 0.4))

def write(name, img):
    img = img.convert("RGBA")
    data = img.tobytes()
    body = bytes([1, len(READER) & 127 | 128, len(READER) >> 7]) + READER + struct.pack("<i", 0) + bytes([0, 1])
    body += struct.pack("<iIIII", 0, img.width, img.height, 1, len(data)) + data
    path = os.path.join(CONTENT, name.replace("\\", "/") + ".xnb")
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(b"XNBd" + bytes([5, 0]) + struct.pack("<I", 10 + len(body)) + body)

def flat(name, w, h, rgb=None, label=None):
    img = Image.new("RGB", (w, h), rgb or colour(name))
    if label:
        d = ImageDraw.Draw(img)
        font = ImageFont.truetype(FONT, max(10, min(h // 3, w * 3 // (2 * len(label) + 2))))
        d.text((w // 2, h // 2), label, fill=(255, 255, 255), font=font, anchor="mm")
    write(name, img)

def level(xml):
    root = ET.parse(xml).getroot()
    img = Image.new("RGB", (800, 600), colour(os.path.basename(xml)))
    d = ImageDraw.Draw(img)
    font = ImageFont.truetype(FONT, 15)
    for z in root.iter("ZoneMarker"):
        x, y = float(z.findtext("Position/X")), float(z.findtext("Position/Y"))
        r = float(z.findtext("Radius", "32"))
        kind, name, num = z.findtext("Type"), z.findtext("Name", ""), z.findtext("Number", "1")
        label = {"PlayerNumZone": ["", "More games", "Tell a friend"][int(num) % 3], "SafeZone": "", "AchievementZone": z.findtext("Achievement"),
                 "MultiplayerModeZone": z.findtext("MultiplayerMode")}.get(kind, name or "Quit")
        if z.findtext("Mode") in ("Deathwish", "ShadowStalker", "Cooperative"):
            label = z.findtext("Mode") + ": " + label
        d.ellipse((x - r, y - r, x + r, y + r), fill=(230, 230, 210), outline=(255, 255, 255), width=3)
        label = {"AreaMap": "Arcade", "NumPlayersMap": "Multiplayer", "AchievementMap": "Trophies"}.get(label, label)
        d.text((x, y + r + 10), label.replace("Map", ""), fill=(255, 255, 255), font=font, anchor="mm")
    for lg in root.iter("LineGroup"):
        pts = [(float(p.get("x")), float(p.get("y"))) for p in lg.iter("Point")]
        d.line(pts + ([pts[0]] if lg.get("ColType") != "Boundary" else []), fill=(20, 20, 20), width=3)
    write(os.path.splitext(xml[len(CONTENT) + 1:])[0], img)

T = "Textures\\"
flat("Levels\\Splash", 800, 600, (40, 30, 70), "ECHOES")
flat(T + "Title", 800, 600, (40, 30, 70), "ECHOES")
flat(T + "black", 16, 16, (0, 0, 0))
for n in ["HBF_Blastoff", "HBF_Thrusts", "HBF_Zombies", "Raskulls01", "Raskulls02", "LeafSell", "ShipSell", "CheeseSell"]:
    flat(T + "Marketing\\" + n, 400, 300, None, n)  # drawn scaled to the screen width
for n, w, h in [("HUD_Spacebar", 760, 72), ("HUD_Spacebar_Large", 900, 90), ("HUD_Corner_Others", 300, 72),
                ("HUD_Corner_TopLeft", 540, 72), ("HUD_Corner_Time", 300, 72), ("HUD_HelpBox_Med", 1080, 630),
                ("HUD_HelpBox_Opt", 900, 630), ("HUD_PopUpBox", 720, 180)]:
    flat(T + n, w, h, BOX)  # TextBox draws these at 0.5556 of their size
for n in ["TL", "L1", "BL", "T1", "C1", "B1", "TR", "R1", "BR"]:
    flat(T + "Box" + n, 12, 12, BOX)
sizes = {"HUD_Highscore_Bar": (600, 8), "HUD_Arrow": (64, 32), "HUD_Replay": (96, 96), "Life": (40, 40),
         "GameOver": (512, 128), "Complete": (512, 128), "Rope": (400, 24), "Tracker": (24, 24),
         "TutorialTrail": (32, 32), "FreshTrail": (32, 32), "Trail": (32, 32), "Crack": (64, 64),
         "Pain": (16, 16), "crystal": (32, 32), "player": (32, 32), "SafeZone": (64, 64)}
for n in ["JewellTrophy", "GoldTrophy", "SilverTrophy", "BronzeTrophy", "EchoTrophy", "Swirl", "Blades", "HatGlow",
          "Swirl_Yellow", "Swirl_Red", "Swirl_Green", "Swirl_Purple"]:
    sizes[n] = (96, 96)
for n in ["UITime", "UICrystal", "UIJackpot", "UISurvival", "UIClockwork", "PU_TimeFreeze", "PU_PlayerGhost",
          "PU_Extralife", "PU_PulseRing", "PU_Shrink", "PU_Secret", "PU_CrystalMagnet", "PU_Last"]:
    sizes[n] = (48, 48)
for n in ["Suck", "Blow"]:
    sizes[n] = (128, 128)
for n in ["Ring", "RingExtents", "RingWhite", "RingExtentsWhite"]:
    sizes[n] = (110, 110)  # Pulse.MAX_RADIUS 104 = 3.4 * 0.5556 * width / 2
for n in ["Lock", "TrialLock", "Tick"]:
    sizes[n] = (64, 64)
for i in range(7):
    sizes["Crystal%d" % i] = (54, 54)  # Crystal radius 15 at scale 0.5556
for n in ["Normal", "Time", "Blades", "ExtraLife", "PulseRing", "Shrink", "Magnet", "Secret", "Last"]:
    sizes["Crystal_" + n] = (54, 54)
for i in range(15):
    sizes["Shoes%d" % i] = (72, 72)  # the hat is drawn about the shoes' centre: same size
for n in ["PlayerHat", "PlayerHatInvincible", "EchoHat"]:
    sizes[n] = (72, 72)
for s, r in [("Sml", 48), ("Med", 64), ("Lrg", 80)]:
    sizes["SafeZone_" + s] = sizes["SafeZone_%s_a" % s] = (r * 18 // 5, r * 18 // 5)  # TEXTURE_RADIUS at scale 0.5556
for t in ["Coolcat", "Speeddemon", "Daredevil", "Secretcredits", "Echocenturim", "Ghosthunter", "Pulseking",
          "Jackpot", "Veterean", "Champion"]:
    for r in "EBSGJ":
        sizes[r + "_" + t] = (64, 64)
for n, (w, h) in sizes.items():
    flat(T + n, w, h, (255, 255, 255) if n in ("Pain", "RingWhite", "RingExtentsWhite", "HatGlow") else None)
for n, rgb in [("Yellow", (240, 220, 40)), ("Red", (220, 50, 50)), ("Green", (60, 200, 60)), ("Purple", (150, 70, 210))]:
    flat(T + "PlayerHat" + n, 72, 72, rgb)
for i in (1, 2, 3):
    flat(T + "Countdown_%d" % i, 128, 128, None, str(i))
for p, n in [("A", 32), ("J", 8), ("S", 8), ("C", 8), ("M", 8)]:
    for i in range(1, n + 1):
        flat(T + "Minis\\Mini%s%d" % (p, i), 96, 72, None, "%s%d" % (p, i))
for n in ["Puff", "Spark", "Dust", "Flash", "Drop", "Juice"]:
    flat("Particles\\" + n, 32, 32, (255, 255, 255))  # tinted by each particle system's colour
for f in sorted(os.listdir(os.path.join(CONTENT, "Levels"))):
    if f.endswith(".xml"):
        level(os.path.join(CONTENT, "Levels", f))
