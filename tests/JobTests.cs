/*
 * Drives both builds of the game, 001 and 002, through each job as a player would, and checks the
 * outcome in the game's own fields. Each test is an xUnit Theory or Fact that hands Play.Run a
 * script: an iterator yielding inputs, step counts and wait conditions, with asserts between
 * yields on values read by name through Get, Of and Block. NewGame is the common opening of most
 * scripts. Settings tests run twice on one folder so the second start reads what the first saved,
 * and the HD test first starts an Xvfb display of its own.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Blockhead.Tests
{
    /// <summary>
    /// One test a job of ../shared/JOBS.md, each against both programs, driven as a player does.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Reads expand_activated from the object named by expander, set while the pointer rests on
        /// its menu item.
        /// </summary>
        static bool Expanding(Play p, string expander)
        {
            return p.Of<bool>(expander, "expand_activated");
        }

        /// <summary>From the title menu of a first run: New Game, then both instruction pages.</summary>
        internal static IEnumerable<object> NewGame(Play p)
        {
            // Assumes a first run from the title menu, where New Game goes through both
            // instruction pages; A turns each page, and the script ends once play is on screen.
            yield return p.Reach(Play.MENU);
            yield return p.Button(Play.A);
            yield return p.Reach(Play.INSTRUCT1);
            yield return p.Button(Play.A);
            yield return p.Reach(Play.INSTRUCT2);
            yield return p.Button(Play.A);
            yield return p.Reach(Play.GAME);
        }

        /// <summary>
        /// Every job runs the same script once for program 001 and once for 002.
        /// </summary>
        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Start_reads_settings_and_passes_from_the_intro_to_the_title_menu(string program)
        {
            Play.Run(program, Start);
        }

        static IEnumerable<object> Start(Play p)
        {
            List<int> states = new List<int>();
            // A normal start takes the 560-line layout, 950x560.
            Assert.Equal(950, p.game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(560, p.game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            // Records the state at every step up to state 2, so the intro's sequence can be
            // checked at the end.
            states.Add(p.State);
            yield return p.Until(() => { states.Add(p.State); return p.State == 2; });
            // Defaults on a first run.
            Assert.Equal(3, p.Get<int>("option_height"));
            Assert.Equal(4, p.Get<int>("option_difficulty"));
            Assert.True(p.Get<bool>("option_sound") && p.Get<bool>("option_music") && p.Get<bool>("option_timer"));
            // rnd.strike is held true only while waiting for the menu, and it is cleared before
            // Reach.
            p.rnd.strike = true;
            yield return p.Until(() => { states.Add(p.State); return p.State == Play.MENU; });
            p.rnd.strike = false;
            yield return p.Reach(Play.MENU);
            // Distinct keeps first appearances in order, so the intro must pass through states 1,
            // 2 and 3 in that order and no other.
            Assert.Equal(new[] { 1, 2, 3 }, states.Distinct());
            // Lightning struck again and again, with one thunder clap.
            Assert.Single(p.cues, c => c == "thunder1");
            Assert.Single(p.cues, c => c.StartsWith("blockhead"));
            Assert.Equal("Title", p.Get<Cue>("cue_title").Name);
            // On the menu the title music plays and blockhead_bounce is active.
            Assert.True(p.Get<Cue>("cue_title").IsPlaying);
            Assert.True(p.Of<bool>("blockhead_bounce", "active"));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Title_menu_answers_the_mouse_and_the_gamepad(string program)
        {
            Play.Run(program, TitleMenu);
        }

        static IEnumerable<object> TitleMenu(Play p)
        {
            yield return p.Reach(Play.MENU);
            // v is the item's position: 20 right and 10 below it lies on the item, while 60 above
            // it lies off it.
            Vector2 v = p.Of<Vector2>("menu_instruct", "v");
            yield return p.Hover(v.X + 20, v.Y + 10);
            Assert.True(Expanding(p, "menu_instruct_expander"));
            yield return p.Hover(v.X + 20, v.Y - 60);
            Assert.False(Expanding(p, "menu_instruct_expander"));
            // ClickOn takes an object's name and the name of its sprite field; here that is the
            // Instructions item.
            yield return p.ClickOn("menu_instruct", "menu_instruct_sprite");
            yield return p.Reach(Play.INSTRUCT1);
            // B turns the instruction pages too, and when opened from the menu the second page
            // leads back to it.
            yield return p.Button(Play.B);
            yield return p.Reach(Play.INSTRUCT2);
            yield return p.Button(Play.B);
            yield return p.Reach(Play.MENU);
            // The item clicked last is selected, and the pointer resting on it does not take the
            // selection back from the pad; with no game to resume, up from New Game skips Resume
            // and wraps to Credits.
            Assert.Equal(2, p.Get<int>("menu_selection"));
            yield return p.Button(Play.DPAD_UP);
            Assert.Equal(1, p.Get<int>("menu_selection"));
            yield return p.Button(Play.DPAD_UP);
            Assert.Equal(4, p.Get<int>("menu_selection"));
            // Stick axis 1 at full positive moves from Credits (4) round to New Game (1), again
            // passing over Resume.
            yield return p.Stick(1, 32767);
            Assert.Equal(1, p.Get<int>("menu_selection"));
            yield return p.Button(Play.DPAD_DOWN);
            Assert.Equal(2, p.Get<int>("menu_selection"));
            // A on Instructions (2) opens the first page.
            yield return p.Button(Play.A);
            yield return p.Reach(Play.INSTRUCT1);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Instructions_turn_pages_and_lead_into_the_first_game(string program)
        {
            Play.Run(program, Instructions);
        }

        static IEnumerable<object> Instructions(Play p)
        {
            yield return p.Reach(Play.MENU);
            // From the menu's Instructions the pages lead back to the menu.
            yield return p.Button(Play.DPAD_DOWN);
            yield return p.Button(Play.A);
            yield return p.Reach(Play.INSTRUCT1);
            // 475, 280 is the centre of the 950x560 screen, and a click there turns the page as A
            // does.
            yield return p.Click(475, 280);
            yield return p.Reach(Play.INSTRUCT2);
            yield return p.Button(Play.B);
            yield return p.Reach(Play.MENU);
            // Reading the instructions from the menu does not start a game.
            Assert.False(p.Get<bool>("Game_Active"));
            // The first New Game shows them, then plays.
            yield return p.ClickOn("menu_new", "menu_new_sprite");
            yield return p.Reach(Play.INSTRUCT1);
            yield return p.Button(Play.A);
            yield return p.Reach(Play.INSTRUCT2);
            yield return p.Click(475, 280);
            yield return p.Reach(Play.GAME);
            Assert.True(p.Get<bool>("Game_Active"));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Credits_spin_and_go_back(string program)
        {
            Play.Run(program, Credits);
        }

        static IEnumerable<object> Credits(Play p)
        {
            yield return p.Reach(Play.MENU);
            yield return p.ClickOn("menu_credits", "menu_credits_sprite");
            yield return p.Reach(Play.CREDITS);
            // credits_rotation must grow over 10 steps while the credits are shown.
            float r = p.Get<float>("credits_rotation");
            yield return 10;
            Assert.True(p.Get<float>("credits_rotation") > r);
            // A click at the screen centre leaves the credits, as B does further down.
            yield return p.Click(475, 280);
            yield return p.Reach(Play.MENU);
            // The pointer moves to a corner, away from every item, so only the gamepad can change
            // the selection.
            yield return p.Hover(0, 0);
            // Credits, hovered last, stays selected for the gamepad.
            Assert.Equal(4, p.Get<int>("menu_selection"));
            yield return p.Button(Play.A);
            yield return p.Reach(Play.CREDITS);
            yield return p.Button(Play.B);
            yield return p.Reach(Play.MENU);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void New_game_sets_up_bucket_crane_conveyor_background_timer_and_gong(string program)
        {
            Play.Run(program, NewGameSetUp);
        }

        static IEnumerable<object> NewGameSetUp(Play p)
        {
            yield return NewGame(p);
            // Kept so the second deal can be checked for a different background.
            int first = p.Get<int>("background");
            for (int round = 0; round < 2; round++)
            {
                // Grid is indexed [row, column], 10 rows by 8 columns: walls run down columns 0
                // and 7 below the top row and along row 9, coloured blocks fill rows 6 to 8 of
                // columns 1 to 6, and the rest is empty.
                char[,] grid = p.Grid;
                for (int y = 0; y < 10; y++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        if ((y > 0 && (x == 0 || x == 7)) || y == 9)
                        {
                            Assert.Equal('W', grid[y, x]);
                        }
                        else if (y >= 6)
                        {
                            Assert.Contains(grid[y, x], "ROYGBP");
                        }
                        else
                        {
                            Assert.Equal('.', grid[y, x]);
                        }
                    }
                }
                // Three full rows of six columns give the 18 goal blocks, and goal_blocks must
                // count the same.
                Assert.Equal(18, p.GoalBlocks().Count);
                Assert.Equal(18, p.Get<int>("goal_blocks"));
                Assert.True(p.Of<int>("grabber", "block") >= 0);
                Assert.True(p.Of<int>("next1", "block") >= 0 && p.Of<int>("next2", "block") >= 0 && p.Of<int>("next3", "block") >= 0);
                Assert.InRange(p.Get<int>("background"), 1, 6);
                // Six seconds a goal block at difficulty 4 (002: five at any difficulty), less the
                // second or so that may have run.
                Assert.InRange(p.Of<int>("timer", "time"), 18 * Play.SecondsPerGoal(p, 4) - 1, 18 * Play.SecondsPerGoal(p, 4));
                // The gong sounds once per deal, so twice by the second round.
                Assert.Equal(round + 1, p.cues.Count(c => c == "Gong"));
                // The side box's New Game deals a fresh bucket on another background.
                if (round == 0)
                {
                    yield return p.ClickOn("box_newgame", "box_newgame_sprite");
                    // Three steps give the new deal time to happen before the background is
                    // compared.
                    yield return 3;
                    Assert.NotEqual(first, p.Get<int>("background"));
                }
            }
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Play_moves_the_crane_drops_blocks_and_refills_from_the_conveyor(string program)
        {
            Play.Run(program, Playing);
        }

        static IEnumerable<object> Playing(Play p)
        {
            yield return NewGame(p);
            // The crane starts at column 3, and each move waits until dir is back to 0.
            Assert.Equal(3, p.Of<int>("grabber", "gx"));
            yield return p.Key(Keys.Right);
            yield return p.Until(() => p.Of<int>("grabber", "dir") == 0);
            Assert.Equal(4, p.Of<int>("grabber", "gx"));
            yield return p.Key(Keys.Left);
            yield return p.Until(() => p.Of<int>("grabber", "dir") == 0);
            Assert.Equal(3, p.Of<int>("grabber", "gx"));
            yield return p.Button(Play.DPAD_LEFT);
            yield return p.Until(() => p.Of<int>("grabber", "dir") == 0);
            Assert.Equal(2, p.Of<int>("grabber", "gx"));
            // Stick axis 0 at full positive moves one column right.
            yield return p.Stick(0, 32767);
            yield return p.Until(() => p.Of<int>("grabber", "dir") == 0);
            Assert.Equal(3, p.Of<int>("grabber", "gx"));

            // Space, Down and A each drop the held block; each lands on the column, one higher.
            IEnumerable<object>[] drops = { p.Key(Keys.Space), p.Key(Keys.Down), p.Button(Play.A) };
            // The three inputs are built up front and used one per pass.
            for (int i = 0; i < drops.Length; i++)
            {
                int held = p.Of<int>("grabber", "block");
                int next = p.Of<int>("next1", "block");
                // A plain grey block, which mixes with nothing and never clears.
                p.SetBlock(held, "color", 6);
                // One step lets chart's block0 show the held block's new colour 6.
                yield return 1;
                Assert.Equal(6, p.Of<int>("chart", "block0"));
                yield return drops[i];
                // After the drop the crane no longer holds that block.
                Assert.NotEqual(held, p.Of<int>("grabber", "block"));
                // Rows 6 to 8 of column 3 are full, so drop i stops on row 5 - i: rows 5, 4 and 3.
                yield return p.Until(() => p.Block(held, "dir") == 0 && p.Block(held, "gy") == 5 - i);
                // Colour 6 shows in the grid as M.
                Assert.Equal('M', p.Grid[5 - i, 3]);
                // The crane fetches the conveyor's first block and comes back to its column.
                yield return p.Until(() => p.Of<int>("grabber", "block") == next && p.Of<int>("grabber", "status") == 1);
                Assert.True(p.Of<int>("next3", "block") >= 0);
                Assert.Equal(3, p.Of<int>("grabber", "gx"));
            }
            Assert.Contains(p.cues, c => c.StartsWith("pop"));
            // Grey blocks clear nothing, so the goal blocks still in the grid match goal_blocks.
            Assert.Equal(p.GoalBlocks().Count, p.Get<int>("goal_blocks"));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void A_game_is_won_without_goal_blocks_and_lost_when_the_bucket_is_full(string program)
        {
            Play.Run(program, WinAndLose);
        }

        static IEnumerable<object> WinAndLose(Play p)
        {
            yield return NewGame(p);
            foreach (int b in p.GoalBlocks())
            {
                // With every goal_block flag cleared no goal blocks are left, and the game must
                // then end won.
                p.SetBlock(b, "goal_block", 0);
            }
            yield return p.Until(() => p.Get<bool>("game_won") && !p.Get<bool>("Game_Active"));
            yield return 3;
            Assert.Contains(p.cues, c => c.StartsWith("youwin"));
            // The background track has stopped once the game is won.
            Assert.False(p.Get<Cue>("cue_bg").IsPlaying);
            // A starts the next game.
            yield return p.Button(Play.A);
            // A on the win screen starts a new game, and game_won is reset for it.
            yield return p.Until(() => p.Get<bool>("Game_Active"));
            yield return p.Reach(Play.GAME);
            Assert.False(p.Get<bool>("game_won"));

            RuleTests.Fill(p);
            // After RuleTests.Fill the game must end lost and no longer active.
            yield return p.Until(() => p.Get<bool>("game_lost") && !p.Get<bool>("Game_Active"));
            yield return 3;
            Assert.Contains(p.cues, c => c.StartsWith("youlose"));
            // The side box's New Game starts the next one.
            yield return p.ClickOn("box_newgame", "box_newgame_sprite");
            // Two steps after the side box's New Game the next game is active and game_lost is
            // cleared.
            yield return 2;
            Assert.True(p.Get<bool>("Game_Active"));
            Assert.False(p.Get<bool>("game_lost"));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Timer_counts_down_in_play_pauses_under_the_options_and_loses_at_zero(string program)
        {
            Play.Run(program, Timer);
        }

        static IEnumerable<object> Timer(Play p)
        {
            yield return NewGame(p);
            int start = p.Of<int>("timer", "time");
            // 75 steps must take two or three seconds off the timer.
            yield return 75;
            Assert.InRange(p.Of<int>("timer", "time"), start - 3, start - 2);
            yield return p.Button(Play.Y);
            // Y opens the options overlay during play, and the timer holds still while it is up.
            Assert.True(p.Get<bool>("display_options"));
            int paused = p.Of<int>("timer", "time");
            yield return 75;
            Assert.Equal(paused, p.Of<int>("timer", "time"));
            yield return p.Button(Play.Y);
            Assert.False(p.Get<bool>("display_options"));
            yield return 45;
            // After the overlay closes, the timer runs again.
            Assert.True(p.Of<int>("timer", "time") < paused);
            // From time 1 the timer reaches zero or below, and the game is lost.
            p.SetOf("timer", "time", 1);
            yield return p.Until(() => p.Get<bool>("game_lost") && !p.Get<bool>("Game_Active"));
            Assert.True(p.Of<int>("timer", "time") <= 0);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Options_change_by_the_side_box_and_by_the_overlay(string program)
        {
            Play.Run(program, Options);
        }

        static IEnumerable<object> Options(Play p)
        {
            yield return NewGame(p);
            // Side box, by mouse.
            yield return p.ClickOn("box_sound_onoff", "box_off_sprite");
            Assert.False(p.Get<bool>("option_sound"));
            yield return p.ClickOn("box_sound", "box_sound_sprite");
            Assert.True(p.Get<bool>("option_sound"));
            yield return p.ClickOn("box_music_onoff", "box_off_sprite");
            Assert.False(p.Get<bool>("option_music"));
            yield return p.ClickOn("box_music", "box_music_sprite");
            Assert.True(p.Get<bool>("option_music"));
            yield return p.ClickOn("box_timer_onoff", "box_off_sprite");
            // Timer changes are staged in option_timer_next, and option_timer keeps its value
            // until the next game.
            Assert.False(p.Get<bool>("option_timer_next"));
            Assert.True(p.Get<bool>("option_timer"));
            // Trial mode: difficulty and height stay.
            yield return p.ClickOn("box_numbers", "box_10_sprite");
            yield return p.ClickOn("box_height", "box_height_sprite");
            Assert.Equal(4, p.Get<int>("option_difficulty_next"));
            Assert.Equal(3, p.Get<int>("option_height"));
            // The timer choice applies from the next game.
            yield return p.ClickOn("box_newgame", "box_newgame_sprite");
            // The new game applies the staged timer choice.
            Assert.False(p.Get<bool>("option_timer"));
            // The pointer moves to a corner so hovering cannot change the overlay's selection.
            yield return p.Hover(0, 0);

            // Overlay, by gamepad: Y opens it, stick and D-pad move, A changes, B closes.
            yield return p.Button(Play.Y);
            Assert.True(p.Get<bool>("display_options"));
            // The overlay opens at entry 0; A toggles entry 1, sound, and entry 2, music.
            Assert.Equal(0, p.Get<int>("options_selection"));
            yield return p.Button(Play.DPAD_DOWN);
            yield return p.Button(Play.A);
            Assert.False(p.Get<bool>("option_sound"));
            yield return p.Stick(1, 32767);
            Assert.Equal(2, p.Get<int>("options_selection"));
            yield return p.Button(Play.A);
            Assert.False(p.Get<bool>("option_music"));
            yield return p.Button(Play.DPAD_DOWN);
            yield return p.Button(Play.A);
            yield return p.Button(Play.DPAD_RIGHT);
            // Neither A nor DPAD_RIGHT on entry 3 moves the staged difficulty off 4 here.
            Assert.Equal(4, p.Get<int>("option_difficulty_next"));
            // Up from the first entry wraps to the last, Back to the menu, by stick and D-pad alike.
            for (int i = 0; i < 3; i++)
            {
                yield return p.Button(Play.DPAD_UP);
            }
            // Three ups take the selection from 3 back to 0.
            Assert.Equal(0, p.Get<int>("options_selection"));
            yield return p.Stick(1, -32768);
            // Stick axis 1 at full negative moves up, wrapping from 0 to the last entry, 6.
            Assert.Equal(6, p.Get<int>("options_selection"));
            yield return p.Button(Play.DPAD_DOWN);
            yield return p.Button(Play.DPAD_UP);
            // Down from 6 wraps to 0, and up then returns to 6.
            Assert.Equal(6, p.Get<int>("options_selection"));
            yield return p.Button(Play.B);
            Assert.False(p.Get<bool>("display_options"));
            // The side box's last entry goes back to the menu.
            yield return 30;
            yield return p.ClickOn("box_menu", "box_menu_sprite");
            yield return p.Reach(Play.MENU);
        }

        internal static string ConfigFile(string settings)
        {
            // The settings file inside a given settings folder; tests write it or check that it
            // exists.
            return Path.Combine(settings, "Blockhead Settings", "blockhead.cfg");
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Settings_are_saved_and_read_back_on_the_next_start(string program)
        {
            // Both runs share one new settings folder, so the second start reads what the first
            // wrote on exit.
            string settings = Play.NewSettingsFolder();
            Play.Run(program, ChangeSettingsAndExit, settings);
            Assert.True(File.Exists(ConfigFile(settings)));
            Play.Run(program, SettingsReadBack, settings);
        }

        static IEnumerable<object> ChangeSettingsAndExit(Play p)
        {
            yield return NewGame(p);
            yield return p.ClickOn("box_sound_onoff", "box_off_sprite");
            yield return p.ClickOn("box_music_onoff", "box_off_sprite");
            yield return p.ClickOn("box_timer_onoff", "box_off_sprite");
            // Leaving trial mode lets the height and difficulty clicks take effect, 3 to 4 and 4
            // to 5 as read back.
            Guide.IsTrialMode = false;
            yield return p.ClickOn("box_height", "box_height_sprite");
            yield return p.ClickOn("box_numbers", "box_10_sprite");
            yield return p.ClickOn("box_menu", "box_menu_sprite");
            yield return p.Reach(Play.MENU);
            // exiting is set before Exit is chosen; the Until below never succeeds, so the script
            // ends only when the game exits.
            p.exiting = true;
            yield return p.ClickOn("menu_exit", "menu_exit_sprite");
            yield return p.Until(() => false);
        }

        static IEnumerable<object> SettingsReadBack(Play p)
        {
            // The saved settings are already loaded by state 2, before any input.
            yield return p.Until(() => p.State == 2);
            Assert.False(p.Get<bool>("option_sound"));
            Assert.False(p.Get<bool>("option_music"));
            Assert.False(p.Get<bool>("option_timer"));
            Assert.Equal(4, p.Get<int>("option_height"));
            Assert.Equal(5, p.Get<int>("option_difficulty"));
            // played_game is saved too, true after the game played before exit.
            Assert.True(p.Get<bool>("played_game"));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Sound_and_music_follow_the_screens_and_the_options(string program)
        {
            Play.Run(program, SoundAndMusic);
            // Music off from the start: no track exists in play.
            string settings = Play.NewSettingsFolder();
            // A settings file with music off is written before the game starts.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile(settings)));
            File.WriteAllText(ConfigFile(settings), "<Foo><data_difficulty>4</data_difficulty><data_height>3</data_height><data_timer>true</data_timer><data_sound>true</data_sound><data_music>false</data_music></Foo>");
            Play.Run(program, UpWithMusicOff, settings);
        }

        /// <summary>
        /// Background track names, one of which plays during a game.
        /// </summary>
        static readonly string[] tracks = { "Black Pepper", "Trash", "Jungle Madness", "Dishwasher FM", "Moon" };

        static IEnumerable<object> SoundAndMusic(Play p)
        {
            yield return NewGame(p);
            yield return 2;
            Cue track = p.Get<Cue>("cue_bg");
            Assert.Contains(track.Name, tracks);
            Assert.True(track.IsPlaying && !track.IsPaused);
            Assert.False(p.Get<Cue>("cue_title").IsPlaying);
            // clok cues play while the timer runs with sound on.
            Assert.Contains(p.cues, c => c.StartsWith("clok"));
            // Up pauses and resumes the track.
            yield return p.Key(Keys.Up);
            Assert.True(track.IsPaused);
            yield return p.Key(Keys.Up);
            Assert.False(track.IsPaused);
            // The menu pauses it under the title music; play resumes the same track.
            yield return p.Key(Keys.Escape);
            yield return p.Reach(Play.MENU);
            Assert.True(track.IsPaused);
            // Back on the menu the title cue is Title 2, not the first start's Title.
            Assert.Equal("Title 2", p.Get<Cue>("cue_title").Name);
            Assert.True(p.Get<Cue>("cue_title").IsPlaying);
            yield return p.Key(Keys.Escape);
            yield return p.Reach(Play.GAME);
            // The same Cue object comes back, resumed rather than replaced.
            Assert.Same(track, p.Get<Cue>("cue_bg"));
            Assert.False(track.IsPaused);
            // The options silence them.
            yield return p.ClickOn("box_sound_onoff", "box_off_sprite");
            // With sound off, a click on the timer box adds no clok cue.
            int clicks = p.cues.Count(c => c.StartsWith("clok"));
            yield return p.ClickOn("box_timer_onoff", "box_off_sprite");
            Assert.Equal(clicks, p.cues.Count(c => c.StartsWith("clok")));
            yield return p.ClickOn("box_music_onoff", "box_off_sprite");
            // Two steps later the music option has paused the track, not stopped it.
            yield return 2;
            Assert.True(track.IsPaused);
            // With the music off, Up cannot bring the track back.
            yield return p.Key(Keys.Up);
            Assert.True(track.IsPaused);
        }

        static IEnumerable<object> UpWithMusicOff(Play p)
        {
            yield return NewGame(p);
            Assert.False(p.Get<bool>("option_music"));
            // With music off from the start no background cue exists, and Up must leave play
            // running.
            Assert.Null(p.Get<Cue>("cue_bg"));
            yield return p.Key(Keys.Up);
            yield return 5;
            Assert.Equal(Play.GAME, p.State);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Pause_goes_to_the_menu_and_resume_returns_to_the_same_game(string program)
        {
            Play.Run(program, Pause);
        }

        static IEnumerable<object> Pause(Play p)
        {
            yield return NewGame(p);
            yield return 60;
            // Board is read after 60 steps of play and must not change across the menu.
            string board = Board(p);
            yield return p.Key(Keys.Escape);
            yield return p.Reach(Play.MENU);
            Assert.Equal(board, Board(p));
            // A game to resume moves the menu down under Resume.
            Assert.Equal(340, p.Of<Vector2>("menu_new", "v").Y);
            yield return p.ClickOn("menu_resume", "menu_resume_sprite");
            yield return p.Reach(Play.GAME);
            Assert.Equal(board, Board(p));
            yield return p.Hover(0, 0);
            // B during play goes to the menu, START switches both ways, and B on the menu returns
            // to the game.
            yield return p.Button(Play.B);
            yield return p.Reach(Play.MENU);
            yield return p.Button(Play.START);
            yield return p.Reach(Play.GAME);
            yield return p.Button(Play.START);
            yield return p.Reach(Play.MENU);
            yield return p.Button(Play.B);
            yield return p.Reach(Play.GAME);
            Assert.Equal(board, Board(p));
            // Resume once, then New Game from the menu: a new board, not the old one.
            yield return p.Key(Keys.Escape);
            yield return p.Reach(Play.MENU);
            foreach (int b in p.GoalBlocks())
            {
                // The old goal blocks are marked grey; a fresh deal only uses the six colours, so
                // no new goal block has colour 6.
                p.SetBlock(b, "color", 6);
            }
            yield return p.ClickOn("menu_new", "menu_new_sprite");
            yield return p.Reach(Play.GAME);
            Assert.All(p.GoalBlocks(), b => Assert.NotEqual(6, p.Block(b, "color")));
        }

        /// <summary>
        /// 18 characters: rows 6 to 8, columns 1 to 6, read row by row.
        /// </summary>
        static string Board(Play p)
        {
            char[,] grid = p.Grid;
            return string.Concat(Enumerable.Range(6, 3).SelectMany(y => Enumerable.Range(1, 6).Select(x => grid[y, x])));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Exit_writes_the_settings_and_offers_the_marketplace_in_trial_mode(string program)
        {
            // Only the first run gets a settings folder to check; the other two pass none.
            string settings = Play.NewSettingsFolder();
            Play.Run(program, ExitInTrial, settings);
            Assert.True(File.Exists(ConfigFile(settings)));
            Play.Run(program, ExitByPadInTrial);
            Play.Run(program, ExitPaid);
        }

        static IEnumerable<object> ExitInTrial(Play p)
        {
            yield return p.Reach(Play.MENU);
            yield return p.ClickOn("menu_exit", "menu_exit_sprite");
            // The marketplace is offered instead of leaving.
            yield return 30;
            // 30 steps after Exit the game is still on the menu, yet the settings file has been
            // written.
            Assert.Equal(Play.MENU, p.State);
            Assert.True(File.Exists(ConfigFile(p.settings)));
        }

        static IEnumerable<object> ExitByPadInTrial(Play p)
        {
            yield return p.Reach(Play.MENU);
            // From New Game, two downs reach Exit (3).
            yield return p.Button(Play.DPAD_DOWN);
            yield return p.Button(Play.DPAD_DOWN);
            // Nobody is signed in to buy, so A on Exit leaves.
            p.exiting = true;
            yield return p.Button(Play.A);
            yield return p.Until(() => false);
        }

        static IEnumerable<object> ExitPaid(Play p)
        {
            // Outside trial mode, Exit ends the game.
            Guide.IsTrialMode = false;
            yield return p.Reach(Play.MENU);
            p.exiting = true;
            yield return p.ClickOn("menu_exit", "menu_exit_sprite");
            yield return p.Until(() => false);
        }

        [Fact]
        public void Start_on_a_1080_line_screen_takes_the_HD_layout()
        {
            // A display of its own, with 1080 lines.
            int display = Enumerable.Range(100, 400).First(n => !File.Exists("/tmp/.X" + n + "-lock"));
            // The display number is the first from 100 to 499 without an X lock file, and Xvfb
            // serves it at 1920x1080 with 24-bit colour and no TCP.
            using (Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -screen 0 1920x1080x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true }))
            {
                try
                {
                    // Waits up to 100 × 100 ms, 10 seconds, for the display's socket to appear.
                    for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    // Only program 001 runs on this display, and it gets no settings folder.
                    Play.Run("001", StartHD, null, ":" + display);
                }
                finally
                {
                    // Xvfb is killed even when the run throws.
                    xvfb.Kill();
                }
            }
        }

        static IEnumerable<object> StartHD(Play p)
        {
            yield return p.Reach(Play.MENU);
            Assert.Equal(1850, p.game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(1120, p.game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            // On this screen the back buffer is 1850x1120 and hdmode is 2.
            Assert.Equal(2, p.Get<int>("hdmode"));
            Assert.Equal(1120, p.Get<Microsoft.Xna.Framework.Graphics.Texture2D>("splash_sprite").Width);
            // A tenth of the block sheet's width is 80 pixels at this scale.
            Assert.Equal(80, p.Get<Microsoft.Xna.Framework.Graphics.Texture2D>("block_sprite").Width / 10);
        }
    }
}
