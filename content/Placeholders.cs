// Writes the game's placeholder content: blank art as MonoGame XNB textures (one flat colour per
// image, sheets cut into the cells the code reads), the Kooten SpriteFont, and XACT engine
// settings, wave bank and sound bank with short tones for every cue the code plays.
// Usage: Placeholders <repository folder> <output Content folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Blockhead.Placeholders
{
    /// <summary>
    /// Main scans the game sources for texture names, then paints and packs each texture before
    /// writing the font and the three XACT sound files; every output goes through write_if_changed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Music cue names; write_sound gives each one a long tone in category 1, Music.
        /// </summary>
        static readonly string[] music = { "Title", "Title 2", "Black Pepper", "Trash", "Jungle Madness", "Dishwasher FM", "Moon" };

        public static int Main(string[] args)
        {
            // Both arguments are required: the repository root that holds 001_Blockhead and
            // 002_Blockhead, and the Content folder to fill. CreateDirectory also makes the images
            // folder above 1120.
            string repo = args[0];
            string output = args[1];
            Directory.CreateDirectory(Path.Combine(output, "images", "1120"));

            // Every texture name the code loads, read from the sources themselves.
            var names = new SortedSet<string>();
            foreach (string file in Directory.GetFiles(Path.Combine(repo, "001_Blockhead", "src"), "*.cs")
                .Concat(Directory.GetFiles(Path.Combine(repo, "002_Blockhead", "src"), "*.cs")))
            {
                // Matches only literal calls shaped like Content.Load<Texture2D>("images/..."),
                // with whitespace allowed between the tokens, so a name built at run time is not
                // found. Group 1 is the asset path without extension.
                foreach (Match m in Regex.Matches(File.ReadAllText(file), "Content\\.Load\\s*<\\s*Texture2D\\s*>\\s*\\(\\s*\"(images/[^\"]+)\"\\s*\\)"))
                {
                    // The SortedSet drops names that both programs load, so each file is painted
                    // once and in a fixed order.
                    names.Add(m.Groups[1].Value);
                }
            }
            foreach (string name in names)
            {
                // Names under images/1120/ get scale 2 and all others scale 1; images/1120/Walls
                // gives a 162x81 sheet, while images/Walls gives 82x41.
                bool hd = name.StartsWith("images/1120/");
                // Only the last path segment picks the size and colour, so the same key paints the
                // same layout at either scale.
                string key = name.Substring(name.LastIndexOf('/') + 1);
                write_if_changed(Path.Combine(output, name + ".xnb"), texture_xnb(key, hd ? 2 : 1));
            }
            write_if_changed(Path.Combine(output, "Kooten.xnb"), font_xnb());
            write_sound(output);
            return 0;
        }

        /// <summary>
        /// An existing file of the same length is left alone, so a rerun does not rewrite outputs
        /// whose size has not changed; any other file is written in full.
        /// </summary>
        static void write_if_changed(string path, byte[] data)
        {
            if (File.Exists(path) && new FileInfo(path).Length == data.Length)
            {
                return;
            }
            File.WriteAllBytes(path, data);
        }

        /* ----------------------------------------------------------------------------- */
        /* TEXTURES */
        /* ----------------------------------------------------------------------------- */

        // Colours of the block rows, in the order of the colour codes R O Y G B P M K, then white.
        static readonly uint[] block_colors = { 0xff2020e0, 0xff2080f0, 0xff20e0f0, 0xff30c030, 0xffe04020, 0xffc030a0, 0xff909090, 0xff202020, 0xffffffff };

        /// <summary>
        /// A w by h canvas of 32-bit pixels in row-major order; new pixels are 0, which
        /// texture_body writes out as fully transparent.
        /// </summary>
        class Image
        {
            public int w, h;
            public uint[] px;

            public Image(int w, int h)
            {
                this.w = w;
                this.h = h;
                px = new uint[w * h];
            }

            /// <summary>
            /// Clips the rectangle to the canvas: rows outside 0..h-1 are skipped and each row is
            /// cut to 0..w-1. On a 10-wide image, fill(-2, 0, 5, 1, c) colours x 0 to 2.
            /// </summary>
            public void fill(int x, int y, int fw, int fh, uint c)
            {
                for (int j = Math.Max(0, y); j < Math.Min(h, y + fh); j++)
                {
                    Array.Fill(px, c, j * w + Math.Max(0, x), Math.Min(w, x + fw) - Math.Max(0, x));
                }
            }

            // Transparent inside a thin outline, for frames and overlays drawn over other images.
            public void outline(uint c, int t)
            {
                fill(0, 0, w, t, c);
                fill(0, h - t, w, t, c);
                fill(0, 0, t, h, c);
                fill(w - t, 0, t, h, c);
            }
        }

        /// <summary>
        /// Picks one colour for a key. A suffix naming a block colour takes that entry of
        /// block_colors, _smoke takes a fixed colour, and any other key takes a hash of its name.
        /// </summary>
        static uint named_color(string key)
        {
            string[] colors = { "red", "orange", "yellow", "green", "blue", "purple", "grey", "black", "white" };
            for (int i = 0; i < colors.Length; i++)
            {
                // Index i of colors pairs with index i of block_colors, so particle_blue takes
                // block_colors[4] and _white takes the ninth entry.
                if (key.EndsWith("_" + colors[i]))
                {
                    return block_colors[i];
                }
            }
            if (key.EndsWith("_smoke"))
            {
                return 0xffc0c0c0;
            }
            // Any other image: an opaque colour of its own, picked from its name.
            uint hash = 2166136261;
            // This is FNV-1a over the key's UTF-16 chars, so an image keeps the same colour from
            // run to run.
            foreach (char ch in key)
            {
                hash = (hash ^ ch) * 16777619;
            }
            // Alpha stays at ff and each colour byte is kept within 0x30..0xbf, so no hashed image
            // is fully dark or fully saturated.
            return 0xff000000 | (hash & 0x00bfbfbf) | 0x00303030;
        }

        // Size in the 560 set; the 1120 set doubles it unless the sheet says otherwise.
        static (int, int) size(string key, int hd)
        {
            // d equals hd; sizes given in units of the 560 layout are multiplied by it.
            int d = hd;
            if (key.StartsWith("solid_") || key == "instructions1" || key == "instructions2" || key == "instructions_blur")
            {
                // Full-screen images take the two back buffer sizes exactly, 950x560 and
                // 1850x1120, instead of doubling.
                return hd == 2 ? (1850, 1120) : (950, 560);
            }
            if (key.StartsWith("particle_"))
            {
                return key == "particle_smoke" ? (24 * d, 24 * d) : (6 * d, 6 * d);
            }
            if (key.StartsWith("timer_"))
            {
                return (40 * d, 40 * d);
            }
            if (key.StartsWith("counter_"))
            {
                return (35 * d, 40 * d);
            }
            if (key.StartsWith("title_") && key != "title_trans")
            {
                return (700 * d, 700 * d);
            }
            if (key.StartsWith("menu_"))
            {
                return (220 * d, 50 * d);
            }
            if (key.StartsWith("options_"))
            {
                return key == "options_prompt" ? (160 * d, 20 * d) : (200 * d, 40 * d);
            }
            // Only box_ followed by digits or by on, on2, off or off2 is 30x20; named boxes such
            // as box_newgame fall through to the switch.
            if (Regex.IsMatch(key, "^box_([0-9]+|on2?|off2?)$"))
            {
                return (30 * d, 20 * d);
            }
            switch (key)
            {
                case "Blocks": return (400 * d, 360 * d);
                case "Rainbow": return (960 * d, 80 * d);
                case "bigpurple": return (160 * d, 80 * d);
                // Sheets with one-pixel gutters have exact sizes at both scales, because the
                // gutters stay one pixel wide while the cells double. Walls, for example, is
                // 1+40+1+40 = 82 by 41, and 1+80+1+80 = 162 by 81 at scale 2.
                case "Chart2": return hd == 2 ? (82, 369) : (42, 189);
                case "Walls": return hd == 2 ? (162, 81) : (82, 41);
                case "Conveyor": return hd == 2 ? (262, 164) : (132, 84);
                case "Lightning": return hd == 2 ? (420, 293) : (212, 149);
                case "Grabber": return hd == 2 ? (210, 97) : (106, 49);
                case "border3": return hd == 2 ? (1880, 1130) : (950, 580);
                case "bg1c": case "bg2": case "bg3": case "bg4": case "bg5": case "bg6":
                case "credits7": case "title_trans": case "splash2":
                    return (560 * d, 560 * d);
                case "lightning1a": case "lightning2": case "lightning3": return (600 * d, 560 * d);
                case "hypno3": return (800 * d, 800 * d);
                case "Frame3": return (40 * d, 40 * d);
                case "Chart1": return (130 * d, 110 * d);
                case "Box3": return (200 * d, 220 * d);
                case "box_newgame": return (100 * d, 20 * d);
                case "box_sound": return (70 * d, 20 * d);
                case "box_music": return (60 * d, 20 * d);
                case "box_difficulty": return (90 * d, 20 * d);
                case "box_height": return (80 * d, 20 * d);
                case "box_timer": return (85 * d, 20 * d);
                case "box_menu": case "box_exit": return (80 * d, 20 * d);
                case "ng": case "credits_sprite2": return (120 * d, 40 * d);
                case "blocksleft3": return (100 * d, 20 * d);
                case "blockhead3": case "youwin": case "youlose": return (300 * d, 100 * d);
                case "trial": return (560 * d, 40 * d);
            }
            // Loaded but never drawn (instructions_blur1, instructions_blur2).
            return (16, 16);
        }

        /// <summary>
        /// Paints the key's placeholder at the size from size(). Cells of sprite sheets go where
        /// paint places them, and any other image is one flat fill of its colour.
        /// </summary>
        static Image paint(string key, int hd)
        {
            (int w, int h) = size(key, hd);
            Image img = new Image(w, h);
            uint c = named_color(key);
            switch (key)
            {
                case "Blocks":
                    // Cell (frame, colour row): rows 0-7 the block colours, row 8 the pulse overlay.
                    for (int row = 0; row < 9; row++)
                    {
                        // Each row is 40 units high across the full width, so at scale 1 the
                        // 400x360 sheet holds ten 40x40 frames in each of nine rows, with
                        // block_colors[8] as the last row.
                        img.fill(0, row * 40 * hd, w, 40 * hd, block_colors[row]);
                    }
                    break;
                case "Rainbow":
                    // The top row holds 24 frames of 40 units that cycle through the first six
                    // block colours; six white cells fill the row below.
                    for (int f = 0; f < 24; f++)
                    {
                        img.fill(f * 40 * hd, 0, 40 * hd, 40 * hd, block_colors[f % 6]);
                    }
                    img.fill(0, 40 * hd, 6 * 40 * hd, 40 * hd, 0xffffffff);
                    break;
                case "Chart2":
                    // Cells at x 1 and 22 (42 in HD), y 1 + 21k (41k in HD), k 0-8.
                    for (int k = 0; k < 9; k++)
                    {
                        // The y offset works out to 1 + 21k at scale 1 and 1 + 41k at scale 2, so
                        // the one-pixel gap never doubles. Cell k 8 starts at 169 or 329 and ends
                        // at 189 or 369, the sheet's two heights.
                        img.fill(1, 1 + 21 * hd * k - (hd - 1) * k, 20 * hd, 20 * hd, block_colors[k]);
                        img.fill(2 + 20 * hd, 1 + 21 * hd * k - (hd - 1) * k, 20 * hd, 20 * hd, block_colors[k]);
                    }
                    break;
                case "Walls":
                    // Two cells side by side with one-pixel gutters; the second starts at x 42 at
                    // scale 1 and at x 82 at scale 2.
                    img.fill(1, 1, 40 * hd, 40 * hd, 0xff606060);
                    img.fill(2 + 40 * hd, 1, 40 * hd, 40 * hd, 0xff808080);
                    break;
                case "Conveyor":
                    for (int f = 0; f < 4; f++)
                    {
                        // Four rows, each holding a 66-unit cell and a 64-unit cell; every row
                        // sits 20 units plus one gutter pixel below the previous one.
                        img.fill(1, 1 + (20 * hd + 1) * f, 66 * hd, 20 * hd, c);
                        img.fill(2 + 66 * hd, 1 + (20 * hd + 1) * f, 64 * hd, 20 * hd, c);
                    }
                    break;
                case "Lightning":
                    for (int f = 0; f < 4; f++)
                    {
                        // A top strip of four 52x16 cells sits above four stacked 104x32 cells,
                        // all separated by single pixels; at scale 1 the last cell ends at y
                        // 2+16+99+32 = 149.
                        img.fill(1 + (52 * hd + 1) * f, 1, 52 * hd, 16 * hd, c);
                        img.fill(1, 2 + 16 * hd + (32 * hd + 1) * f, 104 * hd, 32 * hd, c);
                    }
                    break;
                case "Grabber":
                    img.fill(1, 1, 52 * hd, 48 * hd, c);
                    // The second cell starts at x 2 + 52 units and takes a fixed colour instead of
                    // the key's.
                    img.fill(2 + 52 * hd, 1, 52 * hd, 48 * hd, 0xff808080);
                    break;
                case "bigpurple":
                    img.fill(0, 0, w, h, block_colors[5]);
                    break;
                case "border3": case "title_trans": case "credits7": case "instructions1": case "instructions2": case "Frame3":
                    // These keys get only a border 2 units thick.
                    img.outline(c, 2 * hd);
                    break;
                default:
                    img.fill(0, 0, w, h, c);
                    break;
            }
            return img;
        }

        /// <summary>
        /// Wraps a body in an XNB container. The payload lists the type readers, each with version
        /// 0, then a zero count of shared resources, then the body. The payload is compressed and
        /// written after the file header.
        /// </summary>
        static void xnb(BinaryWriter w, string[] readers, Action<BinaryWriter> body)
        {
            var payload = new MemoryStream();
            var p = new BinaryWriter(payload);
            p.Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                p.Write(reader);
                p.Write(0);
            }
            p.Write7BitEncodedInt(0); // shared resources
            // The body begins with its own reader index; indices count from 1 into the list above,
            // and 0 stands for null.
            body(p);
            p.Flush();
            // LZ4-compressed (flag 0x40), since most of a flat image repeats its first pixel.
            byte[] packed = lz4(payload.ToArray());
            // Header: magic with platform byte d, format version 5, the flags, the total file
            // size, then the size of the uncompressed payload. The 14 covers the 10 header bytes
            // plus this 4-byte size, so a 300-byte packed payload makes a 314-byte file.
            w.Write(Encoding.ASCII.GetBytes("XNBd"));
            w.Write((byte)5);
            w.Write((byte)0x40);
            w.Write(14 + packed.Length);
            w.Write((int)payload.Length);
            w.Write(packed);
        }

        // LZ4 sequences that only match the bytes four back: runs of one pixel shrink to a few
        // bytes, anything else stays literal.
        static byte[] lz4(byte[] src)
        {
            // Greedy scan: at each position it counts bytes equal to the byte four earlier. A run
            // of four or more becomes a match at offset 4; otherwise the position stays in the
            // pending literals.
            var o = new MemoryStream();
            int anchor = 0;
            // Starts at 4 because the first comparison looks four bytes back.
            int i = 4;
            // The last five bytes never join a match and end up as literals, as the LZ4 block
            // format requires; for a short source the loop does not run and everything becomes one
            // literal sequence.
            int limit = src.Length - 5;
            while (i < limit)
            {
                int len = 0;
                // A match may overlap the bytes it copies, so repeated 4-byte pixels form one long
                // match; 41 equal pixels well before the end give 4 literal bytes and one 160-byte
                // match.
                while (i + len < limit && src[i + len] == src[i + len - 4])
                {
                    len++;
                }
                if (len >= 4)
                {
                    lz4_sequence(o, src, anchor, i - anchor, len);
                    i += len;
                    anchor = i;
                }
                else
                {
                    i++;
                }
            }
            // Closes with the remaining bytes as a literal-only sequence with no offset, which the
            // format requires of the last sequence.
            lz4_sequence(o, src, anchor, src.Length - anchor, 0);
            return o.ToArray();
        }

        static void lz4_sequence(MemoryStream o, byte[] src, int start, int literals, int match)
        {
            // Token byte: the literal count goes in the high nibble and the match length minus 4
            // in the low nibble, each capped at 15, with any excess sent by lz4_length.
            o.WriteByte((byte)((Math.Min(literals, 15) << 4) | (match > 0 ? Math.Min(match - 4, 15) : 0)));
            lz4_length(o, literals);
            o.Write(src, start, literals);
            if (match > 0)
            {
                // Offset 4, written as two little-endian bytes.
                o.WriteByte(4);
                o.WriteByte(0);
                lz4_length(o, match - 4);
            }
        }

        /// <summary>
        /// LZ4 length extension: nothing is written below 15; otherwise n - 15 is written as
        /// 255-bytes ended by a byte below 255. 300 writes 255 then 30, and exactly 15 writes a
        /// single 0.
        /// </summary>
        static void lz4_length(MemoryStream o, int n)
        {
            if (n < 15)
            {
                return;
            }
            for (n -= 15; n >= 255; n -= 255)
            {
                o.WriteByte(255);
            }
            o.WriteByte((byte)n);
        }

        const string texture_reader = "Microsoft.Xna.Framework.Content.Texture2DReader";

        static void texture_body(BinaryWriter p, Image img)
        {
            p.Write(0); // SurfaceFormat.Color
            p.Write(img.w);
            p.Write(img.h);
            // One mip level, followed by its byte count at 4 bytes per pixel.
            p.Write(1);
            p.Write(img.w * img.h * 4);
            byte[] bytes = new byte[img.px.Length * 4];
            // Copies the uint pixels in memory order, so on a little-endian machine each pixel's
            // low byte comes first.
            Buffer.BlockCopy(img.px, 0, bytes, 0, bytes.Length);
            p.Write(bytes);
        }

        static byte[] texture_xnb(string key, int hd)
        {
            Image img = paint(key, hd);
            var stream = new MemoryStream();
            xnb(new BinaryWriter(stream), new[] { texture_reader }, p =>
            {
                // Index 1 selects Texture2DReader, the only reader listed, for the root object.
                p.Write7BitEncodedInt(1);
                texture_body(p, img);
            });
            return stream.ToArray();
        }

        /// <summary>
        /// Builds a minimal SpriteFont whose nested objects are tagged with their 1-based index
        /// into this reader list.
        /// </summary>
        static byte[] font_xnb()
        {
            string[] readers =
            {
                "Microsoft.Xna.Framework.Content.SpriteFontReader",
                texture_reader,
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]",
                "Microsoft.Xna.Framework.Content.RectangleReader",
                "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, mscorlib]]",
                "Microsoft.Xna.Framework.Content.CharReader",
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]]",
                "Microsoft.Xna.Framework.Content.Vector3Reader",
            };
            // Two blank 4x8 glyphs, space and '?', on one white 8x8 texture.
            Image img = new Image(8, 8);
            img.fill(0, 0, 8, 8, 0xffffffff);
            var stream = new MemoryStream();
            xnb(new BinaryWriter(stream), readers, p =>
            {
                // The root object uses reader 1, SpriteFontReader, and the texture inside it is
                // tagged 2.
                p.Write7BitEncodedInt(1);
                p.Write7BitEncodedInt(2);
                texture_body(p, img);
                // Two Rectangle lists, each with reader 3: glyph bounds at x 0 and x 4 of the
                // texture, then cropping rectangles all at x 0, every one 4x8.
                for (int list = 0; list < 2; list++)
                {
                    p.Write7BitEncodedInt(3);
                    p.Write(2);
                    foreach (int x in new[] { 0, 4 })
                    {
                        p.Write(list == 0 ? x : 0);
                        p.Write(0);
                        p.Write(4);
                        p.Write(8);
                    }
                }
                // Character list with reader 5, in the same order as the rectangles, so space
                // takes the first rectangle and '?' the second.
                p.Write7BitEncodedInt(5);
                p.Write(2);
                p.Write(' ');
                p.Write('?');
                p.Write(8);      // line spacing
                p.Write(0f);     // spacing
                // Kerning list with reader 7: one Vector3 per character, with the middle value 4
                // equal to the glyph width.
                p.Write7BitEncodedInt(7);
                p.Write(2);
                for (int i = 0; i < 2; i++)
                {
                    p.Write(0f);
                    p.Write(4f);
                    p.Write(0f);
                }
                // A default character exists, and it is '?'.
                p.Write(true);
                p.Write('?');
            });
            return stream.ToArray();
        }

        /* ----------------------------------------------------------------------------- */
        /* XACT SOUND */
        /* ----------------------------------------------------------------------------- */

        const int rate = 22050;
        const int music_rate = 8000;
        const byte unit_volume = 180; // 0 dB in XACT's volume byte

        /// <summary>
        /// Effect cue names: eight fixed names, then numbered families such as pop1 to pop21, 67 in
        /// all; all of them go in category 0.
        /// </summary>
        static List<string> effects()
        {
            var list = new List<string> { "Gong", "thunder1", "youwin1b", "youwin2a", "youwin3a", "youlose2a", "youlose3a", "youlose5a" };
            for (int i = 1; i <= 4; i++) list.Add("blockhead" + i + "a");
            for (int i = 1; i <= 10; i++) list.Add("clok" + i);
            for (int i = 1; i <= 10; i++) list.Add("p" + i);
            for (int i = 1; i <= 21; i++) list.Add("pop" + i);
            for (int i = 1; i <= 14; i++) list.Add("wah" + i);
            return list;
        }

        /// <summary>
        /// 16-bit little-endian mono PCM: n = rate × seconds samples of a sine at amplitude 3000,
        /// two bytes each. 0.15 s at 22050 Hz gives 3307 samples, or 6614 bytes.
        /// </summary>
        static byte[] tone(double seconds, double frequency, int rate)
        {
            int n = (int)(rate * seconds);
            byte[] data = new byte[n * 2];
            for (int i = 0; i < n; i++)
            {
                // A linear ramp in and out over 10 ms; at 22050 Hz full level is reached 220.5
                // samples from each end.
                double envelope = Math.Min(1.0, Math.Min(i, n - i) / (rate * 0.01));
                short s = (short)(3000 * envelope * Math.Sin(2 * Math.PI * frequency * i / rate));
                data[2 * i] = (byte)s;
                data[2 * i + 1] = (byte)(s >> 8);
            }
            return data;
        }

        /// <summary>
        /// Everything is built from one cue list so the wave bank and the sound bank share its
        /// order: cue i plays sound i, and sound i plays wave i.
        /// </summary>
        static void write_sound(string output)
        {
            var cues = new List<(string name, int category, byte[] wave)>();
            for (int i = 0; i < music.Length; i++)
            {
                // Music tones last 15 s at 8000 Hz, each at its own pitch 30 Hz apart starting
                // from 220 Hz.
                cues.Add((music[i], 1, tone(15.0, 220 + 30 * i, music_rate)));
            }
            List<string> fx = effects();
            for (int i = 0; i < fx.Count; i++)
            {
                // Effects sit 10 Hz apart starting from 400 Hz and use the full rate.
                cues.Add((fx[i], 0, tone(0.15, 400 + 10 * i, rate)));
            }
            write_if_changed(Path.Combine(output, "blockhead_sound.xgs"), engine_settings());
            // Each wave's rate is picked by its category, which matches the rate its tone was
            // generated at.
            write_if_changed(Path.Combine(output, "Wave Bank.xwb"), wave_bank(cues.Select(c => (c.wave, c.category == 1 ? music_rate : rate)).ToList()));
            write_if_changed(Path.Combine(output, "Sound Bank.xsb"), sound_bank(cues.Select(c => (c.name, c.category)).ToList()));
        }

        /// <summary>
        /// A fixed 64-byte name field: the ASCII name, padded with zeros.
        /// </summary>
        static void name64(BinaryWriter w, string name)
        {
            byte[] bytes = new byte[64];
            Encoding.ASCII.GetBytes(name).CopyTo(bytes, 0);
            w.Write(bytes);
        }

        // Magic, tool and format versions, CRC, build time and platform, as both files begin.
        static void xact_header(BinaryWriter w, string magic, ushort format)
        {
            w.Write(Encoding.ASCII.GetBytes(magic));
            w.Write((ushort)46);
            w.Write(format);
            w.Write((ushort)0);
            w.Write(0u);
            w.Write(0u);
            w.Write((byte)1);
        }

        // Engine settings: the categories Default (0) and Music (1), no variables, curves or DSP.
        static byte[] engine_settings()
        {
            string[] categories = { "Default", "Music" };
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // 77 bytes: the 19-byte shared header, seven counts and eleven offsets. Two 10-byte
            // category records follow at 77 and the names at 97, so end = 97 + 8 + 6 = 111, where
            // the empty tables point.
            const int header = 77;
            int names_offset = header + 10 * categories.Length;
            int end = names_offset + categories.Sum(c => c.Length + 1);
            xact_header(w, "XGSF", 42);
            w.Write((ushort)categories.Length);
            w.Write((ushort)0);          // variables
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)0);          // RPC curves
            w.Write((ushort)0);          // DSP presets
            w.Write((ushort)0);          // DSP parameters
            w.Write((uint)header);       // categories
            w.Write((uint)end);          // variables
            for (int i = 0; i < 4; i++) w.Write(0u);
            w.Write((uint)names_offset); // category names
            w.Write((uint)end);          // variable names
            w.Write((uint)end);          // RPC curves
            w.Write(0u);
            w.Write((uint)end);          // DSP parameters
            // Each record is 10 bytes, matching the 10 per category counted in names_offset.
            for (int i = 0; i < categories.Length; i++)
            {
                w.Write((byte)255);      // no instance limit
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write((byte)0);
                w.Write((ushort)0xffff); // no parent
                w.Write(unit_volume);
                w.Write((byte)(i == 1 ? 3 : 2));
            }
            foreach (string c in categories)
            {
                // Names are NUL-terminated ASCII, back to back, in the same order as the records.
                w.Write(Encoding.ASCII.GetBytes(c + "\0"));
            }
            return stream.ToArray();
        }

        // In-memory wave bank "Wave Bank": 16-bit mono PCM entries.
        static byte[] wave_bank(List<(byte[] data, int rate)> waves)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // A 52-byte header holds the magic, two versions and five offset/length pairs; the 84
            // bytes of bank data hold flags, count, the 64-byte name, entry size, name size and
            // alignment.
            const int header = 52;
            const int bank_data = 84;
            int entries_offset = header + bank_data;
            // Entries start at 136 and take 24 bytes each, and the wave data follows them
            // directly: with write_sound's 74 cues it starts at 136 + 1776 = 1912.
            int data_offset = entries_offset + 24 * waves.Count;
            int data_length = waves.Sum(x => x.data.Length);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);
            w.Write(44);
            // Offset/length pairs for the bank data, the entries, three empty segments, then the
            // wave data.
            int[] segments = { header, bank_data, entries_offset, 24 * waves.Count, 0, 0, 0, 0, data_offset, data_length };
            foreach (int s in segments) w.Write(s);
            w.Write(0);                  // flags
            w.Write(waves.Count);
            name64(w, "Wave Bank");
            w.Write(24);                 // entry size
            w.Write(0);                  // entry name size
            w.Write(4);                  // alignment
            int offset = 0;
            foreach ((byte[] wave, int wave_rate) in waves)
            {
                // Duration in samples, at two bytes per 16-bit mono sample, shifted above four low
                // bits; 6614 bytes give 3307 << 4.
                w.Write((wave.Length / 2) << 4);
                // Packed format: codec 0 (PCM), one channel from bit 2, the sample rate from bit
                // 5, block align 2 from bit 23, and the 16-bit flag in bit 31.
                w.Write(0 | (1 << 2) | (wave_rate << 5) | (2 << 23) | (1 << 31));
                // Offsets count from the start of the data segment, one wave right after another
                // with no padding.
                w.Write(offset);
                w.Write(wave.Length);
                w.Write(0);
                w.Write(0);
                offset += wave.Length;
            }
            // Written in the same order as the entries, so each running offset lands on its own
            // wave.
            foreach ((byte[] wave, int wave_rate) in waves) w.Write(wave);
            return stream.ToArray();
        }

        // Sound bank "Sound Bank": one simple cue a sound, sound i playing wave i of "Wave Bank".
        static byte[] sound_bank(List<(string name, int category)> cues)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // 74 bytes: the 19-byte shared header, then counts and ten offsets. The wave bank name
            // follows at 74 and the cue names at 138.
            const int header = 74;
            // Names are joined by NULs with a final NUL, so each one ends in a NUL, and
            // names.Length counts them all.
            byte[] names = Encoding.ASCII.GetBytes(string.Join("\0", cues.Select(c => c.name)) + "\0");
            int bank_names = header;
            int cue_names = bank_names + 64;
            int simple_cues = cue_names + names.Length;
            // Simple cue records take 5 bytes each (a flag byte and a sound offset) and sounds
            // take 12 bytes each, so cue i points at sounds + 12i.
            int sounds = simple_cues + 5 * cues.Count;
            xact_header(w, "SDBK", 43);
            w.Write((ushort)cues.Count); // simple cues
            w.Write((ushort)0);          // complex cues
            w.Write((ushort)0);
            w.Write((ushort)cues.Count);
            w.Write((byte)1);            // wave banks
            w.Write((ushort)cues.Count); // sounds
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            w.Write((uint)simple_cues);
            w.Write(0u);                 // complex cues
            w.Write((uint)cue_names);
            w.Write(0u);
            w.Write(0u);
            w.Write(0u);
            w.Write((uint)bank_names);
            w.Write(0u);
            w.Write(0u);
            w.Write(0u);
            // The same name wave_bank writes into its own header.
            name64(w, "Wave Bank");
            w.Write(names);
            for (int i = 0; i < cues.Count; i++)
            {
                w.Write((byte)0);
                w.Write((uint)(sounds + 12 * i));
            }
            for (int i = 0; i < cues.Count; i++)
            {
                w.Write((byte)0);        // simple sound
                // Category index from engine_settings: 0 for Default, 1 for Music.
                w.Write((ushort)cues[i].category);
                w.Write(unit_volume);
                w.Write((short)0);       // pitch
                w.Write((byte)0);        // priority
                w.Write((ushort)12);
                // Index i, the wave's position in wave_bank; the one bank is index 0 below.
                w.Write((ushort)i);      // track
                w.Write((byte)0);        // wave bank
            }
            return stream.ToArray();
        }
    }
}
