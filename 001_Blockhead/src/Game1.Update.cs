/*
 * Loads the game's textures, font and XACT audio, saves settings on exit, builds a fresh puzzle
 * for each new game, and runs the per-frame update. New_Game works through shared fields of the
 * partial Game1 class in a fixed order. It clears the block pool and the grid/num arrays, fills
 * the bottom rows of the bucket with goal blocks, and rerolls colours until no interior cell sits
 * in a line of three equal colours. It then lays out the grabber, conveyor, chart and menus, picks
 * a background and sets the countdown from the goal-block count. Update reads input while the
 * Guide overlay is hidden, runs either the game or the menu subsystems depending on GameState, and
 * always ticks lightning, sound, music and the audio engine.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using EasyStorage;

using System.IO;
using System.Xml.Serialization;

namespace Blockhead
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {

        /// <summary>
        /// Runs once after the graphics device exists. Asset names are content paths without
        /// extensions. color_flash_sprite and solid_white load the same asset, so the
        /// ContentManager's cache hands back one shared texture for both.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            title_sprite = Content.Load<Texture2D>("images/title_trans");
            title_yellow = Content.Load<Texture2D>("images/title_yellow");
            title_green = Content.Load<Texture2D>("images/title_green");
            title_blue = Content.Load<Texture2D>("images/title_blue");
            title_red = Content.Load<Texture2D>("images/title_red");
            title_orange = Content.Load<Texture2D>("images/title_orange");

            menu_new_sprite = Content.Load<Texture2D>("images/menu_newgame");
            menu_instruct_sprite = Content.Load<Texture2D>("images/menu_instruct");
            menu_exit_sprite = Content.Load<Texture2D>("images/menu_exit");
            menu_resume_sprite = Content.Load<Texture2D>("images/menu_resume");
            ng_sprite = Content.Load<Texture2D>("images/ng");
            menu_credits_sprite = Content.Load<Texture2D>("images/credits_sprite2");

            bg1 = Content.Load<Texture2D>("images/bg1c");
            bg2 = Content.Load<Texture2D>("images/bg2");
            bg3 = Content.Load<Texture2D>("images/bg3");
            bg4 = Content.Load<Texture2D>("images/bg4");
            bg5 = Content.Load<Texture2D>("images/bg5");
            bg6 = Content.Load<Texture2D>("images/bg6");
            instructions1 = Content.Load<Texture2D>("images/instructions1");
            instructions2 = Content.Load<Texture2D>("images/instructions2");
            instructions_blur = Content.Load<Texture2D>("images/instructions_blur");
            instructions_blur1 = Content.Load<Texture2D>("images/1120/instructions_blur1");
            instructions_blur2 = Content.Load<Texture2D>("images/1120/instructions_blur2");
            credits_screen = Content.Load<Texture2D>("images/credits7");
            chart_sprite = Content.Load<Texture2D>("images/Chart1");
            chart_stuff_sprite = Content.Load<Texture2D>("images/Chart2");
            wall_sprite = Content.Load<Texture2D>("images/Walls");
            conveyor_sprite = Content.Load<Texture2D>("images/Conveyor");
            grabber_sprite = Content.Load<Texture2D>("images/Grabber");
            lightning_sprite = Content.Load<Texture2D>("images/Lightning");
            frame_sprite = Content.Load<Texture2D>("images/Frame3");
            block_sprite = Content.Load<Texture2D>("images/Blocks");
            big_purple_sprite = Content.Load<Texture2D>("images/bigpurple");
            rainbow_sprite = Content.Load<Texture2D>("images/Rainbow");
            box_sprite = Content.Load<Texture2D>("images/Box3");
            box_newgame_sprite = Content.Load<Texture2D>("images/box_newgame");
            box_difficulty_sprite = Content.Load<Texture2D>("images/box_difficulty");
            box_menu_sprite = Content.Load<Texture2D>("images/box_menu");
            box_sound_sprite = Content.Load<Texture2D>("images/box_sound");
            box_on_sprite = Content.Load<Texture2D>("images/box_on");
            box_off_sprite = Content.Load<Texture2D>("images/box_off");
            box_music_sprite = Content.Load<Texture2D>("images/box_music");
            box_on2_sprite = Content.Load<Texture2D>("images/box_on2");
            box_off2_sprite = Content.Load<Texture2D>("images/box_off2");
            box_1_sprite = Content.Load<Texture2D>("images/box_1");
            box_2_sprite = Content.Load<Texture2D>("images/box_2");
            box_3_sprite = Content.Load<Texture2D>("images/box_3");
            box_4_sprite = Content.Load<Texture2D>("images/box_4");
            box_5_sprite = Content.Load<Texture2D>("images/box_5");
            box_6_sprite = Content.Load<Texture2D>("images/box_6");
            box_7_sprite = Content.Load<Texture2D>("images/box_7");
            box_8_sprite = Content.Load<Texture2D>("images/box_8");
            box_9_sprite = Content.Load<Texture2D>("images/box_9");
            box_10_sprite = Content.Load<Texture2D>("images/box_10");
            box_height_sprite = Content.Load<Texture2D>("images/box_height");
            box_exit_sprite = Content.Load<Texture2D>("images/box_exit");
            box_timer_sprite = Content.Load<Texture2D>("images/box_timer");
            timer_0_sprite = Content.Load<Texture2D>("images/timer_0");
            timer_1_sprite = Content.Load<Texture2D>("images/timer_1");
            timer_2_sprite = Content.Load<Texture2D>("images/timer_2");
            timer_3_sprite = Content.Load<Texture2D>("images/timer_3");
            timer_4_sprite = Content.Load<Texture2D>("images/timer_4");
            timer_5_sprite = Content.Load<Texture2D>("images/timer_5");
            timer_6_sprite = Content.Load<Texture2D>("images/timer_6");
            timer_7_sprite = Content.Load<Texture2D>("images/timer_7");
            timer_8_sprite = Content.Load<Texture2D>("images/timer_8");
            timer_9_sprite = Content.Load<Texture2D>("images/timer_9");
            counter_0_sprite = Content.Load<Texture2D>("images/counter_0");
            counter_1_sprite = Content.Load<Texture2D>("images/counter_1");
            counter_2_sprite = Content.Load<Texture2D>("images/counter_2");
            counter_3_sprite = Content.Load<Texture2D>("images/counter_3");
            counter_4_sprite = Content.Load<Texture2D>("images/counter_4");
            counter_5_sprite = Content.Load<Texture2D>("images/counter_5");
            counter_6_sprite = Content.Load<Texture2D>("images/counter_6");
            counter_7_sprite = Content.Load<Texture2D>("images/counter_7");
            counter_8_sprite = Content.Load<Texture2D>("images/counter_8");
            counter_9_sprite = Content.Load<Texture2D>("images/counter_9");
            counter_label = Content.Load<Texture2D>("images/blocksleft3");
            blockhead_logo_sprite = Content.Load<Texture2D>("images/blockhead3");
            youwin_sprite = Content.Load<Texture2D>("images/youwin");
            youlose_sprite = Content.Load<Texture2D>("images/youlose");
            particle_red = Content.Load<Texture2D>("images/particle_red");
            particle_orange = Content.Load<Texture2D>("images/particle_orange");
            particle_yellow = Content.Load<Texture2D>("images/particle_yellow");
            particle_green = Content.Load<Texture2D>("images/particle_green");
            particle_blue = Content.Load<Texture2D>("images/particle_blue");
            particle_purple = Content.Load<Texture2D>("images/particle_purple");
            particle_white = Content.Load<Texture2D>("images/particle_white");
            particle_grey = Content.Load<Texture2D>("images/particle_grey");
            particle_black = Content.Load<Texture2D>("images/particle_black");
            particle_smoke_sprite = Content.Load<Texture2D>("images/particle_smoke");
            solid_black = Content.Load<Texture2D>("images/solid_black");
            solid_white = Content.Load<Texture2D>("images/solid_white");
            solid_red = Content.Load<Texture2D>("images/solid_red");
            solid_orange = Content.Load<Texture2D>("images/solid_orange");
            solid_yellow = Content.Load<Texture2D>("images/solid_yellow");
            solid_green = Content.Load<Texture2D>("images/solid_green");
            solid_blue = Content.Load<Texture2D>("images/solid_blue");
            solid_purple = Content.Load<Texture2D>("images/solid_purple");
            color_flash_sprite = Content.Load<Texture2D>("images/solid_white");
            splash_sprite = Content.Load<Texture2D>("images/splash2");
            intro_lightning1_sprite = Content.Load<Texture2D>("images/lightning1a");
            intro_lightning2_sprite = Content.Load<Texture2D>("images/lightning2");
            intro_lightning3_sprite = Content.Load<Texture2D>("images/lightning3");
            credits_hypno = Content.Load<Texture2D>("images/hypno3");
            options_menu_sprite = Content.Load<Texture2D>("images/options_menu");
            options_difficulty_1_sprite = Content.Load<Texture2D>("images/options_difficulty_1");
            options_difficulty_2_sprite = Content.Load<Texture2D>("images/options_difficulty_2");
            options_difficulty_3_sprite = Content.Load<Texture2D>("images/options_difficulty_3");
            options_difficulty_4_sprite = Content.Load<Texture2D>("images/options_difficulty_4");
            options_difficulty_5_sprite = Content.Load<Texture2D>("images/options_difficulty_5");
            options_difficulty_6_sprite = Content.Load<Texture2D>("images/options_difficulty_6");
            options_difficulty_7_sprite = Content.Load<Texture2D>("images/options_difficulty_7");
            options_difficulty_8_sprite = Content.Load<Texture2D>("images/options_difficulty_8");
            options_difficulty_9_sprite = Content.Load<Texture2D>("images/options_difficulty_9");
            options_difficulty_10_sprite = Content.Load<Texture2D>("images/options_difficulty_10");
            options_height_1_sprite = Content.Load<Texture2D>("images/options_height_1");
            options_height_2_sprite = Content.Load<Texture2D>("images/options_height_2");
            options_height_3_sprite = Content.Load<Texture2D>("images/options_height_3");
            options_height_4_sprite = Content.Load<Texture2D>("images/options_height_4");
            options_height_5_sprite = Content.Load<Texture2D>("images/options_height_5");
            options_height_6_sprite = Content.Load<Texture2D>("images/options_height_6");
            options_height_7_sprite = Content.Load<Texture2D>("images/options_height_7");
            options_sound_on_sprite = Content.Load<Texture2D>("images/options_sound_on");
            options_sound_off_sprite = Content.Load<Texture2D>("images/options_sound_off");
            options_music_on_sprite = Content.Load<Texture2D>("images/options_music_on");
            options_music_off_sprite = Content.Load<Texture2D>("images/options_music_off");
            options_timer_on_sprite = Content.Load<Texture2D>("images/options_timer_on");
            options_timer_off_sprite = Content.Load<Texture2D>("images/options_timer_off");
            border_sprite = Content.Load<Texture2D>("images/border3");
            options_prompt_sprite = Content.Load<Texture2D>("images/options_prompt");
            trial_sprite = Content.Load<Texture2D>("images/trial");

            // Must come after title_green is loaded above. Otherwise the default title background
            // would be a null texture.
            title_bg_sprite = title_green;

            // SpriteFont used for the on-screen debug text drawn elsewhere in the class.
            debug_font = Content.Load<SpriteFont>("Kooten");

            // The XACT objects load from file paths relative to the working directory, not through
            // the ContentManager. The engine must exist first because the wave bank and sound bank
            // are bound to it.
            audioEngine = new AudioEngine("Content/blockhead_sound.xgs");
            waveBank = new WaveBank(audioEngine, "Content/Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content/Sound Bank.xsb");

            // Sound effects live in the "Default" category and background music in "Music". That
            // lets each category's volume be set on its own from the stored sound_volume and
            // music_volume fields.
            sound_category = audioEngine.GetCategory("Default");
            music_category = audioEngine.GetCategory("Music");
            sound_category.SetVolume(sound_volume);
            music_category.SetVolume(music_volume);
        }

        /// <summary>
        /// Difficulty and timer choices are staged in the *_next fields and normally take effect
        /// only when a new game starts. Committing them here first means the saved config holds the
        /// latest menu selection even if no game was started after the change.
        /// </summary>
        protected override void UnloadContent()
        {
            option_difficulty = option_difficulty_next;
            option_timer = option_timer_next;
            write_config();  // write config file
        }

        /* ----------------------------------------------------------------------------- */
        /* CONFIG SAVING */
        /* ----------------------------------------------------------------------------- */
        private void serialize_config(Stream stream)
        {
            // Writes the current foo_config object to the given stream through the shared
            // XmlSerializer.
            serializer.Serialize(stream, foo_config);
        }

        /// <summary>
        /// Replaces foo_config with whatever the stream holds. The as cast yields null instead of
        /// throwing when the result is not a Foo, so foo_config can end up null. Malformed XML
        /// makes XmlSerializer throw instead.
        /// </summary>
        private void deserialize_config(Stream stream)
        {
            foo_config = serializer.Deserialize(stream) as Foo;
        }

        /* ----------------------------------------------------------------------------- */
        /* NEW GAME SETUP */
        /* ----------------------------------------------------------------------------- */
        private void New_Game(GameTime game_time)
        {

            // Stops any playing background cue, letting it finish its authored release rather than
            // cutting it off, and raises newsong. newsong is a flag read elsewhere in the class.
            if (cue_bg != null)
            {
                if (cue_bg.IsPlaying)
                {
                    cue_bg.Stop(AudioStopOptions.AsAuthored);
                    newsong = true;
                }
            }

            // The bucket is always 8 columns wide and tiles_y rows tall. It is inset one tile from
            // the left and centred vertically, then pushed down one tile. Example: screen_height
            // 720, tiles_y 10, tilesize_y 64 gives puzzle_height 640 and puzzle_y = offset + 360 -
            // 320 + 64 = offset + 104.
            puzzle_width = 8 * tilesize_x;
            puzzle_height = tiles_y * tilesize_y;
            puzzle_x = screen_x_offset + tilesize_x;
            puzzle_y = screen_y_offset + screen_height / 2 - puzzle_height / 2 + tilesize_y;

            // Commits the staged difficulty and timer options and saves them, as UnloadContent
            // does, so the game about to be built uses the latest choices.
            option_difficulty = option_difficulty_next;
            option_timer = option_timer_next;
            write_config();

            // Zeroes every slot of the block pool, including the goal_block flag, before any block
            // for this game is created below.
            for (int b = 0; b < max_blocks; b++) // clear out blocks
            {
                block[b].color = 0;
                block[b].status = 0;
                block[b].change = 0;
                block[b].frame = 0;
                block[b].dir = NONE;
                block[b].gx = 0;
                block[b].gy = 0;
                block[b].is_checked = false;
                block[b].destroy_checked = false;
                block[b].goal_block = 0;
            }

            // num maps each grid cell to a block index, and -1 means no block there. The later
            // neighbour checks rely on this -1 to skip empty cells.
            for (int y = 0; y < tiles_y; y++)  // clear out num array
            {
                for (int x = 0; x < 8; x++)
                {
                    num[y, x] = -1;
                }
            }

            // Counts the goal blocks placed in the bucket loop below.
            goal_blocks = 0;
            /* --- puzzle bucket setup --- */
            for (int y = 0; y < tiles_y; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    // Wall tests come first, so wall cells never receive blocks. Columns 0 and 7
                    // are walls on every row but row 0, which stays open for the grabber. Row 9 is
                    // the floor wall, so this code assumes tiles_y is at least 10.
                    if (x == 0 && y > 0)
                    {
                        grid[y, x] = 'W';
                    }
                    else if (x == 7 && y > 0)
                    {
                        grid[y, x] = 'W';
                    }
                    else if (y == 9)
                    {
                        grid[y, x] = 'W';
                    }
                    else if (y < tiles_y - option_height - 1)  // block height
                    {
                        grid[y, x] = '.';
                    }
                    else
                    {
                        int block_num;
                        // A negative index from newblock means no block was allocated. The cell is
                        // then left empty and not counted as a goal block.
                        block_num = newblock(Z);
                        if (block_num >= 0)
                        {
                            grid[y, x] = 'Z';
                            block[block_num].gx = x;
                            block[block_num].gy = y;
                            // Converts grid coordinates to pixels: one tile step per column or row
                            // from the bucket origin.
                            block[block_num].v.X = puzzle_x + block[block_num].gx * tilesize_x;
                            block[block_num].v.Y = puzzle_y + block[block_num].gy * tilesize_y;
                            // Goal blocks must be plain colours. M, K and Q are redrawn from 0–5,
                            // since rnd.Next's upper bound is exclusive.
                            if (block[block_num].color == M
                                || block[block_num].color == K
                                || block[block_num].color == Q)
                            {
                                block[block_num].color = rnd.Next(0, 6);
                            }
                            // Records the block in num, flags it as a goal and counts it. The
                            // count is later used for the timer.
                            num[y, x] = block_num;
                            block[block_num].goal_block = 1;
                            goal_blocks++;
                        }
                        else
                        {
                            grid[y, x] = '.';
                        }
                    }
                }
            }

            // runs through the grid disallowing two colors in a row
            int fail = 1;
            // Each pass scans interior cells only: rows 1–8 and columns 1–6, so every x±1 and y±1
            // index stays inside the 8-wide array. Any reroll sets fail, which forces another full
            // pass. Changing one cell can create a new line of three around a neighbour that was
            // already checked.
            while (fail == 1)
            {
                fail = 0;
                for (int y = 1; y < 9; y++)
                {
                    for (int x = 1; x < 7; x++)
                    {
                        int t = num[y, x];
                        if (grid[y, x] == 'Z' && t >= 0)
                        {
                            // This test needs all four neighbours to exist. In the condition, &&
                            // binds tighter than ||, so it reads (left and right match) or (up and
                            // down match). The reroll only steers away from the left and upper
                            // neighbours' colours. A remaining match on the other side is caught
                            // on a later pass.
                            if (num[y, x - 1] >= 0 && num[y, x + 1] >= 0 && num[y - 1, x] >= 0 && num[y + 1, x] >= 0)
                            {
                                if (block[num[y, x - 1]].color == block[t].color && block[num[y, x + 1]].color == block[t].color || block[num[y - 1, x]].color == block[t].color && block[num[y + 1, x]].color == block[t].color)
                                {
                                    fail = 1;
                                    while (block[t].color == block[num[y, x - 1]].color || block[t].color == block[num[y - 1, x]].color)
                                    {
                                        block[t].color = rnd.Next(0, 6);
                                    }
                                }
                            }

                            // Horizontal-only case, for cells whose vertical neighbours include an
                            // empty cell. It rerolls until the colour differs from the left
                            // neighbour, which breaks the left-centre-right triple.
                            if (num[y, x - 1] >= 0 && num[y, x + 1] >= 0 && block[num[y, x - 1]].color == block[t].color && block[num[y, x + 1]].color == block[t].color)
                            {
                                fail = 1;
                                while (block[t].color == block[num[y, x - 1]].color)
                                {
                                    block[t].color = rnd.Next(0, 6);
                                }
                            }

                            // Vertical-only case: it rerolls until the colour differs from the
                            // block above, which breaks the up-centre-down triple. In row 8 the
                            // cell below is floor wall with num -1, so this never fires there.
                            if (num[y - 1, x] >= 0 && num[y + 1, x] >= 0 && block[num[y - 1, x]].color == block[t].color && block[num[y + 1, x]].color == block[t].color)
                            {
                                fail = 1;
                                while (block[t].color == block[num[y - 1, x]].color)
                                {
                                    block[t].color = rnd.Next(0, 6);
                                }
                            }
                        }
                    }
                }
            }

            // Once the colours have settled, each placeholder 'Z' in the interior is replaced with
            // the character for the block's final colour, so grid matches the block array. Empty
            // cells (num -1) are left as they are.
            for (int y = 1; y < 9; y++) // update grid after two-in-a-row matches are fixed
            {
                for (int x = 1; x < 7; x++)
                {
                    int t = num[y, x];
                    if (t >= 0)
                    {
                        grid[y, x] = color2char(block[t].color);
                    }
                }
            }

            /* --- grabber setup --- */
            grabber.gx = 3;
            // The grabber starts in column 3, above the visible area (negative Y), and holds a
            // freshly allocated block. Pixel offsets throughout are multiplied by hdmode so the
            // layout scales with the display mode.
            grabber.gy = 0;
            grabber.v.X = puzzle_x + grabber.gx * tilesize_x - 6 * hdmode;
            grabber.v.Y = -63 * hdmode;
            grabber.dir = NONE;
            grabber.wantmove = NONE;
            grabber.movespeed = 8 * hdmode;
            grabber.status = 1;
            grabber.block = newblock(Z);    // block number held by grabber

            /* --- conveyor setup --- */
            frame_frame = 0;
            // Resets the shared frame-animation counters for the new game.
            frame_count = 0;
            frame_delay = 1.1;

            conveyor.frame = 0;
            // The conveyor sits half a tile right of the bucket's right edge. Its three anchor
            // points share one Y, and the two later ones are offset slightly to the right in X.
            conveyor.v1.X = puzzle_x + puzzle_width + tilesize_x / 2;
            conveyor.v2.X = conveyor.v1.X + 66 * hdmode;
            conveyor.v3.X = conveyor.v1.X + 64 * hdmode;
            conveyor.v1.Y = puzzle_y + tilesize_y - 4 * hdmode;
            conveyor.v2.Y = conveyor.v1.Y;
            conveyor.v3.Y = conveyor.v2.Y;

            // The three preview slots run from just inside the conveyor start to the right screen
            // edge, with next2 halfway between. Example: next1.X 600 and next3.X 1280 give next2.X
            // = 340 + 600 = 940.
            next1.v.X = conveyor.v1.X + 8 * hdmode;
            next3.v.X = screen_x_offset + screen_width;
            next2.v.X = (next3.v.X - next1.v.X) / 2f + next1.v.X;
            next1.v.Y = conveyor.v1.Y - 36 * hdmode;
            next2.v.Y = conveyor.v2.Y - 36 * hdmode;
            next3.v.Y = conveyor.v3.Y - 36 * hdmode;

            // Allocates the three queued preview blocks in order after the grabber's block.
            next1.block = newblock(Z);
            next2.block = newblock(Z);
            next3.block = newblock(Z);

            // Only slots that actually received a block are positioned. A failed allocation leaves
            // that preview index negative and untouched.
            if (next1.block >= 0)
            {
                block[next1.block].v.X = next1.v.X;
                block[next1.block].v.Y = next1.v.Y;
            }
            if (next2.block >= 0)
            {
                block[next2.block].v.X = next2.v.X;
                block[next2.block].v.Y = next2.v.Y;
            }
            if (next3.block >= 0)
            {
                block[next3.block].v.X = next3.v.X;
                block[next3.block].v.Y = next3.v.Y;
            }

            /* --- color chart setup --- */
            chart.v.X = conveyor.v1.X;
            // The colour chart sits at the conveyor's X, two tiles below the bucket top. Its
            // sub-positions are fixed offsets from that anchor, and all of its slot and arrow
            // fields start at zero.
            chart.v.Y = puzzle_y + tilesize_y * 2;
            chart.v0.X = chart.v.X + 14 * hdmode;
            chart.v1.X = chart.v.X + 59 * hdmode;
            chart.v2.X = chart.v.X + 81 * hdmode;
            chart.v3.X = chart.v.X + 104 * hdmode;
            chart.v1.Y = chart.v.Y + 23 * hdmode;
            chart.v2.Y = chart.v.Y + 64 * hdmode;
            chart.block0 = 0;
            chart.block1a = 0;
            chart.block1b = 0;
            chart.block2a = 0;
            chart.block2b = 0;
            chart.arrow1 = 0;
            chart.arrow2 = 0;

            /* --- menu setup --- */
            box.v.X = conveyor.v1.X;
            // The in-game side menu sits five tiles below the bucket top. Each row is offset from
            // the row above it, so moving box.v shifts the whole stack together.
            box.v.Y = puzzle_y + tilesize_y * 5;
            box_newgame.v.X = box.v.X + 20 * hdmode;
            box_newgame.v.Y = box.v.Y + 10 * hdmode;

            box_sound.v.X = box.v.X + 10 * hdmode;
            box_sound.v.Y = box_newgame.v.Y + 25 * hdmode;

            box_sound_onoff.v.X = box_sound.v.X + 78 * hdmode;
            box_sound_onoff.v.Y = box_sound.v.Y + 5 * hdmode;
            box_music.v.X = box.v.X + 18 * hdmode;
            box_music.v.Y = box_sound.v.Y + 30 * hdmode;
            box_music_onoff.v.X = box_music.v.X + 65 * hdmode;
            box_music_onoff.v.Y = box_music.v.Y + 5 * hdmode;

            box_difficulty.v.X = box.v.X + 10 * hdmode;
            box_difficulty.v.Y = box_music.v.Y + 28 * hdmode;
            box_numbers.v.X = box_difficulty.v.X + 95 * hdmode;
            box_numbers.v.Y = box_difficulty.v.Y + 2 * hdmode;

            box_height.v.X = box.v.X + 35 * hdmode;
            box_height.v.Y = box_numbers.v.Y + 22 * hdmode;
            box_numbers2.v.X = box_height.v.X + 85 * hdmode;
            box_numbers2.v.Y = box_height.v.Y + 3 * hdmode;

            box_timer.v.X = box.v.X + 10 * hdmode;
            box_timer.v.Y = box_height.v.Y + 25 * hdmode;
            box_timer_onoff.v.X = box_timer.v.X + 90 * hdmode;
            box_timer_onoff.v.Y = box_timer.v.Y + 5 * hdmode;

            box_menu.v.X = box.v.X + 40 * hdmode;
            box_menu.v.Y = box_timer.v.Y + 30 * hdmode;


            // The full-screen options layout is centred horizontally. Its rows are 65*hdmode
            // apart, and small X nudges make up for the different widths of the sprites.
            options_newgame.v.X = screen_x_offset + screen_width / 2;
            options_newgame.v.Y = screen_y_offset + 65 * hdmode;
            options_sound.v.X = options_newgame.v.X - 20 * hdmode;
            options_sound.v.Y = options_newgame.v.Y + 65 * hdmode;
            options_music.v.X = options_sound.v.X + 25 * hdmode;
            options_music.v.Y = options_sound.v.Y + 65 * hdmode;
            options_difficulty.v.X = options_music.v.X + 20 * hdmode;
            options_difficulty.v.Y = options_music.v.Y + 65 * hdmode;
            options_height.v.X = options_difficulty.v.X;
            options_height.v.Y = options_difficulty.v.Y + 65 * hdmode;
            options_timer.v.X = options_height.v.X - 20 * hdmode;
            options_timer.v.Y = options_height.v.Y + 65 * hdmode;
            options_menu.v.X = options_timer.v.X + 10 * hdmode;
            options_menu.v.Y = options_timer.v.Y + 65 * hdmode;

            /* --- background setup --- */
            int r;
            // Picks background 1–6 (the upper bound of Next is exclusive) and retries until it
            // differs from the previous game's background. On the first game any value from 1 to 6
            // is accepted if the previous value lies outside that range.
            r = 0;
            r = rnd.Next(1, 7); // 1 - 6
            while (r == background)
            {
                r = rnd.Next(1, 7);
            }
            background = r;

            /* --- sound and music params --- */
            sound_new = true;
            // Among these event flags only sound_new starts raised for a fresh game. The hit,
            // destroy, win, lose and exit flags start cleared.
            sound_hit = false;
            sound_destroy = false;
            sound_win = false;
            sound_lose = false;
            sound_exit = false;

            /* --- score, bounce, state setup */
            youwin_bounce.bouncepop_init();
            // Resets the win and lose pop-up animations so they can play again from the start.
            youlose_bounce.bouncepop_init();

            // These take effect from the next frame: Update then runs the game subsystems instead
            // of the menu.
            Game_Active = true;
            GameState = GAME;		// Start off with our game in the Playing state

            game_won = false;
            game_lost = false;
            game_check_lost = false;

            // The countdown gets a number of seconds per goal block, set by difficulty tier: 7 at
            // difficulty 1–3, 6 at 4–6 and 5 above that. Example: 18 goal blocks at difficulty 5
            // gives 18 × 6 = 108 seconds.
            timer.time = 0;
            // Centres the timer on the screen, allowing for the width of three digit sprites.
            timer.v.X = screen_x_offset + screen_width / 2 - timer_0_sprite.Width * 3 / 2;
            timer.v.Y = screen_y_offset + 20 * hdmode;
            timer.last = current_time.Seconds;

            for (int b = 0; b < max_blocks; b++)	// checks for puzzle setup
            {
                if (block[b].goal_block == 1)
                {
                    if (option_difficulty <= 3)
                    {
                        timer.time = timer.time + 7;
                    }
                    else if (option_difficulty <= 6)
                    {
                        timer.time = timer.time + 6;
                    }
                    else
                    {
                        timer.time = timer.time + 5;
                    }
                }
            }
            // This overwrites the timer.last value set above. TimeSpan.Seconds is only the seconds
            // component (0–59) of the total, not the total seconds, so it wraps every minute.
            timer.last = game_time.TotalGameTime.Seconds;

            block_counter.v.X = screen_x_offset;
            block_counter.v.Y = screen_y_offset + 20 * hdmode;

            // Once this is set, Update no longer calls Intro_Lightning.
            passed_intro = true;

            // If music is enabled and a cue exists but is idle, newsong is raised. The same flag
            // is raised above when a playing cue was stopped.
            if (option_music == true && cue_bg != null)
            {
                if (cue_bg.IsPlaying == false)
                {
                    newsong = true;
                }
            }
            played_game = true;
            // Starting a game closes an open options overlay. Its fade is reset before init so it
            // starts from clean state.
            if (display_options == true)
            {
                display_options = false;
                options_fade.reset();
                options_fade.init(192, 0, 24);
            }
            // The fader is reset first so the fade-in starts from a clean state rather than
            // continuing a previous fade.
            fader.reset();
            fadein();

        }

        /* ----------------------------------------------------------------------------- */
        /* UPDATE */
        /* ----------------------------------------------------------------------------- */
        protected override void Update(GameTime game_time)
        {
            // Input is ignored while the Guide overlay is visible, because the Guide owns input
            // then. Input is read before any game logic so the rest of the frame sees this frame's
            // presses.
            if (Guide.IsVisible == false)
            {
                Keyboard_Input();
                Mouse_Input(game_time);
                Controller_Input();
            }
            // The intro lightning runs only until the intro is passed, and only while wait.count
            // is below 30.
            if (passed_intro == false && wait.count < 30)
            {
                Intro_Lightning();
            }

            // The game subsystems are paused entirely while wait.running is set. Block_Counter
            // runs first so the later steps see this frame's goal-block count. Check_Win runs
            // last, after blocks have fallen, changed colour and been destroyed.
            if (GameState == GAME && !wait.running)
            {
                Block_Counter();
                Grabber_Control();
                Chart_Control();
                Goal_Frame_Pulse();
                Conveyor_Control();
                Falling_Blocks();
                Color_Change();
                Destroy_Blocks();
                Block_Animations();
                // The countdown advances only when the timer option is on and a game is still
                // active.
                if (option_timer == true && Game_Active == true)
                {
                    Timer_Control(game_time);
                }
                if (display_options == true)
                {
                    Options_Control();
                }
                Update_Particles();

                Check_Win();
            }
            else if (GameState == MENU)
            {
                big_block_animation();
                Menu_Control();
            }

            Lightning_Control();
            Sound_Control();
            Music_Control();

            // base.Update ticks any registered GameComponents. audioEngine.Update must run every
            // frame for XACT to process cue playback, stops and category volume changes.
            base.Update(game_time);	// calls update functions of all registered GameComponents 
            audioEngine.Update();	// handles sound cues	
        }

        /// <summary>
        /// Recounts goal blocks from scratch every frame by scanning the whole pool. Slots are
        /// counted only by their goal_block flag, whatever their other fields hold. The result
        /// replaces the count kept by New_Game.
        /// </summary>
        private void Block_Counter()
        {
            goal_blocks = 0;
            for (int b = 0; b < max_blocks; b++)    // checks for puzzle setup
            {
                if (block[b].goal_block == 1)
                {
                    goal_blocks++;
                }
            }
        }
    }
}
