#!/usr/bin/env python3
"""Makes the blank placeholder content in ../Content: flat-colour textures, a DejaVu Sans
SpriteFont, two silent songs and a tiny XACT project (settings, sound bank, wave bank).

Everything is written in the binary formats that MonoGame 3.8.1's own readers parse
(uncompressed XNB v5 for platform 'd', XACT3 XGS/SDBK/WBND); the content pipeline is not used.
Needs Python 3, ImageMagick's convert, the DejaVu fonts (fonts-dejavu-core) and oggenc (vorbis-tools).
Run it from anywhere: python3 stubs/make_content.py
"""
import colorsys
import os
import re
import struct
import subprocess

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'Content')
FONT = '/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf'
XNA = 'Microsoft.Xna.Framework.Content.'


def write(rel, data):
    path = os.path.join(OUT, rel)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


def uleb(n):  # .NET 7-bit encoded int
    out = b''
    while True:
        b, n = n & 0x7F, n >> 7
        out += bytes([b | (0x80 if n else 0)])
        if not n:
            return out


def xstring(s):
    b = s.encode('utf-8')
    return uleb(len(b)) + b


def xnb(asset, readers, body):
    """Uncompressed XNB: header, type reader list, no shared resources, then the root object."""
    data = uleb(len(readers)) + b''.join(xstring(r) + struct.pack('<i', 0) for r in readers)
    data += uleb(0) + body
    write(asset + '.xnb', b'XNBd' + bytes([5, 0]) + struct.pack('<I', 10 + len(data)) + data)


def texture_body(w, h, rgba):  # SurfaceFormat.Color = 0, one mip level
    return struct.pack('<iiiii', 0, w, h, 1, len(rgba)) + rgba


def flat(asset, w, h, rgb, alpha=1.0):
    px = bytes(round(c * alpha) for c in rgb) + bytes([round(255 * alpha)])  # premultiplied
    xnb(asset, [XNA + 'Texture2DReader'], uleb(1) + texture_body(w, h, px * (w * h)))


def hue(i, n, s, v):
    return tuple(round(255 * c) for c in colorsys.hsv_to_rgb(i / n, s, v))


def textures():
    for asset, w, h, rgb, a in [
        ('Screens/Backgrounds/splashlogo', 400, 200, (40, 90, 200), 1),
        ('RC91137FB', 400, 200, (60, 120, 220), 1),      # storage screen logo
        ('RC9113093', 64, 64, (240, 200, 40), 1),        # press-button prompt
        ('RC9113774', 1280, 720, (20, 20, 60), 0.25),    # menu overlay
        ('RC911375F', 1280, 720, (225, 230, 240), 1),    # menu background
        ('RC9113347', 600, 300, (70, 150, 90), 1),       # title / purchase picture
        ('RC9113596', 150, 150, (120, 120, 160), 0.5),
        ('RC91135F7', 64, 32, (250, 140, 30), 1),        # arrow
        ('RC911368B', 150, 150, (90, 90, 110), 1),       # slot
        ('RC91136EE', 150, 150, (255, 255, 255), 0.2),   # frame
        ('RC9113542', 256, 256, (255, 230, 0), 0.4),     # highlight / cursor
        ('RC91136C4', 150, 150, (40, 40, 40), 0.6),      # lock
        ('RC9113907', 200, 100, (255, 215, 0), 1),       # star
        ('RC911393F', 600, 300, (40, 160, 60), 1),       # solved panel
        ('RC911391D', 600, 300, (170, 50, 50), 1),       # give-up panel
        ('RC9113967', 16, 16, (30, 30, 30), 1),          # grid corner
        ('RC9113944', 1, 16, (60, 60, 60), 1),           # grid edge
        ('RC91135A0', 74, 74, (150, 110, 70), 1),        # tray slot
        ('RC9113559', 74, 74, (230, 170, 60), 1),        # selected tray slot
        ('RC91135D3', 340, 640, (60, 40, 20), 0.5),      # tray container
        ('Screens/Spinner', 128, 128, (0, 180, 200), 1),
        ('Screens/Badge', 160, 160, (200, 60, 160), 1),
        ('Screens/Frame', 420, 420, (100, 70, 40), 1),
        ('Screens/MenuEntry', 420, 64, (255, 255, 255), 0.5),
        ('Buttons/ButtonA', 40, 40, (40, 180, 40), 1),
        ('Buttons/ButtonB', 40, 40, (200, 30, 30), 1),
        ('Buttons/ButtonX', 40, 40, (30, 80, 220), 1),
        ('RC9113837Sky', 512, 512, (110, 170, 235), 1),  # puzzle 04 layers
        ('RC9113837Sun', 128, 128, (255, 200, 30), 1),
        ('RC9113837Cloud', 256, 128, (255, 255, 255), 0.8),
    ]:
        flat(asset, w, h, rgb, a)
    for n in range(1, 21):
        if n != 4:
            w, h = {1: (256, 256), 3: (512, 256)}.get(n, (512, 512))
            flat('RC9113837Puzzle%02d' % n, w, h, hue(n, 20, 0.45, 0.65))
        flat('Puzzles/Puzzle%02d/Puzzle%02d' % (n, n), 128, 128, hue(n, 20, 0.8, 0.95))


def glyph(text):
    """Rasterise text with ImageMagick; returns (width, height, 8-bit coverage)."""
    label = 'label:' + text.replace('\\', '\\\\').replace('%', '%%')
    pgm = subprocess.run(['/usr/bin/convert', '-background', 'black', '-fill', 'white', '-font', FONT,
                          '-pointsize', '32', label, '-depth', '8', 'pgm:-'],
                         check=True, capture_output=True).stdout
    m = re.match(rb'P5\s+(\d+)\s+(\d+)\s+255\s', pgm)
    w, h = int(m.group(1)), int(m.group(2))
    return w, h, pgm[m.end():m.end() + w * h]


def font():
    chars = [chr(c) for c in range(32, 127)]
    bars = glyph('||')[0]
    advances = [glyph('|%s|' % c)[0] - bars for c in chars]  # true advance widths
    glyphs = [glyph(c) for c in chars[1:]]  # label: cannot render a lone space, so it is blank
    glyphs.insert(0, (advances[0], glyphs[0][1], bytes(advances[0] * glyphs[0][1])))
    line = max(g[1] for g in glyphs)
    tw, x, y, rects = 512, 0, 0, []
    for w, h, _ in glyphs:  # pack left to right in rows, 1 px apart
        if x + w > tw:
            x, y = 0, y + line + 1
        rects.append((x, y, w, h))
        x += w + 1
    th = y + line
    px = bytearray(tw * th * 4)
    for (gx, gy, w, h), (_, _, cov) in zip(rects, glyphs):
        for r in range(h):
            for c in range(w):
                v = cov[r * w + c]
                i = ((gy + r) * tw + gx + c) * 4
                px[i:i + 4] = bytes((v, v, v, v))  # white, premultiplied by coverage
    readers = [XNA + 'SpriteFontReader, Microsoft.Xna.Framework.Graphics',
               XNA + 'Texture2DReader, Microsoft.Xna.Framework.Graphics',
               XNA + 'ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]',
               XNA + 'RectangleReader',
               XNA + 'ListReader`1[[System.Char, mscorlib]]',
               XNA + 'CharReader',
               XNA + 'ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]]',
               XNA + 'Vector3Reader']
    body = uleb(1) + uleb(2) + texture_body(tw, th, bytes(px))
    body += uleb(3) + struct.pack('<i', len(rects)) + b''.join(struct.pack('<4i', *r) for r in rects)
    body += uleb(3) + struct.pack('<i', len(rects)) + b''.join(
        struct.pack('<4i', 0, 0, w, h) for w, h, _ in glyphs)  # cropping: glyph cell drawn as is
    body += uleb(5) + struct.pack('<i', len(chars)) + ''.join(chars).encode('ascii')
    body += struct.pack('<if', line, 0.0)  # line spacing, spacing
    # kerning per char = (left bearing, width, right bearing); width + right bearing = advance
    body += uleb(7) + struct.pack('<i', len(rects)) + b''.join(
        struct.pack('<3f', 0, g[0], a - g[0]) for g, a in zip(glyphs, advances))
    body += b'\x01?'  # default character
    xnb('Fonts/MenuFont', readers, body)


def songs():
    for name in ('RC91132E0RC911338F', 'RC91132E0RC91133FA'):
        subprocess.run(['oggenc', '-Q', '-r', '-B', '16', '-C', '1', '-R', '44100', '-s', '1',
                        '-o', os.path.join(OUT, name + '.ogg'), '-'],
                       input=bytes(2 * 44100 * 2), check=True)
        # SongReader: file name relative to the xnb, then the duration (ms) as an Int32 object
        xnb(name, [XNA + 'SongReader', XNA + 'Int32Reader'],
            uleb(1) + xstring(name + '.ogg') + uleb(2) + struct.pack('<i', 2000))


def cstrings(names):
    return b''.join(n.encode('ascii') + b'\0' for n in names)


def xact():
    # Settings (XGSF, format 42): categories, variables, no RPC curves, no DSP presets.
    cats = ['Global', 'Default', 'Music']
    cat_data = b''.join(struct.pack('<BHHBHBB', 255, 0, 0, 0, 0xFFFF if i == 0 else 0, 180, 2)
                        for i in range(len(cats)))  # max instances, fades, parent, 0 dB, public
    # (name, flags, init, min, max); flags: 1 public, 4 per-cue (else global), 8 reserved
    vars_ = [('RC9113661', 1, 1.0, 0.0, 1.0), ('RC9113653', 1, 1.0, 0.0, 1.0),
             ('Distance', 13, 0.0, 0.0, 3.4e38), ('OrientationAngle', 13, 0.0, 0.0, 180.0)]
    var_data = b''.join(struct.pack('<Bfff', *v[1:]) for v in vars_)
    cat_names, var_names = cstrings(cats), cstrings(v[0] for v in vars_)
    o_cat = 77
    o_var, o_catn = o_cat + len(cat_data), o_cat + len(cat_data) + len(var_data)
    o_varn = o_catn + len(cat_names)
    head = struct.pack('<IHHHIIBHHHHHHHIIIIIIIIIII', 0x46534758, 46, 42, 0, 0, 0, 1,
                       len(cats), len(vars_), 0, 0, 0, 0, 0,
                       o_cat, o_var, 0, 0, 0, 0, o_catn, o_varn, 0, 0, 0)
    write('Audio/Sounds.xgs', head + cat_data + var_data + cat_names + var_names)

    # Wave bank (WBND, format 46): one in-memory entry, 0.1 s of 16-bit mono 44.1 kHz silence.
    bank = 'RC9113643SFXRC91136A3'  # internal name the sound bank refers to
    wave = bytes(4410 * 2)
    fmt = 0 | (1 << 2) | (44100 << 5) | (2 << 23) | (1 << 31)  # PCM, 1 ch, rate, block align, 16 bit
    bank_data = struct.pack('<ii64siiiiq', 0, 1, bank.encode(), 24, 64, 4, 0, 0)
    meta = struct.pack('<iIiiii', 4410 << 4, fmt, 0, len(wave), 0, 0)
    o_meta = 52 + len(bank_data)
    o_wave = o_meta + len(meta)
    head = struct.pack('<4sii10i', b'WBND', 46, 44, 52, len(bank_data), o_meta, len(meta),
                       0, 0, 0, 0, o_wave, len(wave))
    write('Audio/RC9113643SFXRC91136A3', head + bank_data + meta + wave)

    # Sound bank (SDBK, format 43): simple cues, all playing one simple sound (track 0, bank 0).
    cues = ['RC91134FF', 'RC91134DB', 'RC91134CD', 'RC9113638', 'RC911362B', 'RC9113627', 'RC911367C']
    names = cstrings(cues)
    o_wbn = 74
    o_names = o_wbn + 64
    o_cues = o_names + len(names)
    o_sound = o_cues + 5 * len(cues)
    sound = struct.pack('<BHBhBHHB', 0, 1, 180, 0, 0, 12, 0, 0)  # category Default, 0 dB
    cue_data = b''.join(struct.pack('<BI', 0, o_sound) for _ in cues)
    head = struct.pack('<IHHHIIBHHHHBHHHIIIIIIIIII', 0x4B424453, 46, 43, 0, 0, 0, 1,
                       len(cues), 0, 0, len(cues), 1, 1, len(names), 0,
                       o_cues, 0, o_names, 0, 0, 0, o_wbn, 0, 0, o_sound)
    write('Audio/RC9113643SFXRC91136B6',
          head + struct.pack('<64s', bank.encode()) + names + cue_data + sound)


if __name__ == '__main__':
    textures()
    font()
    songs()
    xact()
