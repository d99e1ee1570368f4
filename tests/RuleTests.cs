/*
 * Checks the puzzle rules by calling the game's own methods by name through Play on a board each
 * case lays out, then reading fields back. Each public theory hands a private step sequence to
 * Play.Run. The sequence first yields to reach the menu through Deal, then sets state, calls one
 * rule method and asserts, in turn. Clear and Place keep three views of the board in step: the
 * block records, the character grid Grid and the block-index grid Num. A case that keeps only one
 * of these in step sees stale cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Blockhead.Tests
{
    /// <summary>
    /// The rules the jobs rest on, each against both programs: the game's own methods called on
    /// a board laid out for the case, with the loop held still (state 0) between calls.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Colour numbers as passed to newblock and compared with a block's "color". R to P are the
        /// six colours a deal may use. K is placed as the bomb and M is the grey that Fill writes
        /// as 'M'.
        /// </summary>
        const int R = 0, O = 1, Y = 2, G = 3, B = 4, P = 5, M = 6, K = 7, Q = 8;

        /// <summary>Deals a game from the title menu, then holds the loop still.</summary>
        static IEnumerable<object> Deal(Play p)
        {
            // Deal is itself a sequence and is yielded whole by the callers, so the menu wait runs
            // before any board is touched.
            yield return p.Reach(Play.MENU);
            NewGame(p);
        }

        /// <summary>
        /// Deals through the game's New_Game, then sets GameState to 0. Every case that redeals
        /// relies on that reset before it edits the board.
        /// </summary>
        static void NewGame(Play p)
        {
            p.Call("New_Game", new GameTime());
            // Without this the running loop would keep acting on the fresh deal between the test's
            // direct calls.
            p.Set("GameState", 0);
        }

        /// <summary>Empties the bucket and the crane.</summary>
        static void Clear(Play p)
        {
            // Sixty block slots are zeroed, so blocks from earlier deals stop counting as live or
            // as goal blocks.
            for (int i = 0; i < 60; i++)
            {
                p.SetBlock(i, "status", 0);
                p.SetBlock(i, "goal_block", 0);
            }
            for (int y = 0; y < 9; y++)
            {
                // Row 0 is cleared across x 0 to 7. Rows 1 to 8 are cleared only across x 1 to 6,
                // which is the same six-by-eight area that Fill and the Bucket checks walk.
                for (int x = (y == 0 ? 0 : 1); x < (y == 0 ? 8 : 7); x++)
                {
                    p.Grid[y, x] = '.';
                    p.Num[y, x] = -1;
                }
            }
            // Drops any block the grabber and the three next slots hold, so a held block cannot
            // join the rules under test.
            foreach (string holder in new[] { "grabber", "next1", "next2", "next3" })
            {
                p.SetOf(holder, "block", -1);
            }
        }

        /// <summary>Puts a resting block in a cell; unchecked, it acts as just landed.</summary>
        static int Place(Play p, int x, int y, int color, bool just_landed = false)
        {
            // newblock returns the index of a new block record. That index is stored in Num, so
            // rules that go from cell to block find it.
            int b = (int)p.Call("newblock", color);
            p.SetBlock(b, "gx", x);
            p.SetBlock(b, "gy", y);
            // Screen position is 40 pixels a cell from the puzzle origin. For example, x 3 and y 7
            // give puzzle_x + 120 and puzzle_y + 280.
            p.SetBlock(b, "v", new Vector2(p.Get<int>("puzzle_x") + x * 40, p.Get<int>("puzzle_y") + y * 40));
            // is_checked false marks the block as one that has not yet been mixed with its
            // neighbours. That is how Mixing's centre block is made to act on Color_Change.
            p.SetBlock(b, "is_checked", !just_landed);
            p.Grid[y, x] = (char)p.Call("color2char", color);
            p.Num[y, x] = b;
            return b;
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Bucket_holds_option_height_rows_of_goal_blocks_with_no_three_in_a_line(string program)
        {
            Play.Run(program, Bucket);
        }

        static IEnumerable<object> Bucket(Play p)
        {
            yield return Deal(p);
            // Heights 1 to 7 each get six deals, so one lucky layout cannot pass the line checks.
            for (int height = 1; height <= 7; height++)
            {
                for (int deal = 0; deal < 6; deal++)
                {
                    p.Set("option_height", height);
                    NewGame(p);
                    char[,] grid = p.Grid;
                    // Each row holds six goal blocks. At height 3 that is 18.
                    Assert.Equal(6 * height, p.GoalBlocks().Count);
                    for (int y = 1; y < 9; y++)
                    {
                        for (int x = 1; x < 7; x++)
                        {
                            int b = p.Num[y, x];
                            // Exactly the bottom height rows are filled. At height 3 those are
                            // rows 6, 7 and 8 (y ≥ 9 − 3), and every row above is empty.
                            Assert.Equal(y >= 9 - height, b >= 0);
                            if (b >= 0)
                            {
                                Assert.InRange(p.Block(b, "color"), R, P);
                                Assert.Equal((char)p.Call("color2char", p.Block(b, "color")), grid[y, x]);
                            }
                            // The outer cells are compared too. At x 1 the left neighbour is
                            // column 0, and at y 1 the upper neighbour is row 0, so those cells
                            // must also not complete a line.
                            if (x < 6 && grid[y, x] != '.')
                            {
                                Assert.False(grid[y, x - 1] == grid[y, x] && grid[y, x + 1] == grid[y, x], "three across");
                            }
                            if (y < 8 && grid[y, x] != '.')
                            {
                                Assert.False(grid[y - 1, x] == grid[y, x] && grid[y + 1, x] == grid[y, x], "three down");
                            }
                        }
                    }
                }
            }
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void A_landed_block_mixes_its_side_and_lower_neighbours_as_the_chart_shows(string program)
        {
            Play.Run(program, Mixing);
        }

        static IEnumerable<object> Mixing(Play p)
        {
            yield return Deal(p);
            int pairs = 0;
            for (int color = R; color <= P; color++)
            {
                // The chart for a held block of this colour.
                Clear(p);
                // The chart is read for a block put straight into the grabber. Chart_Control then
                // fills block0 with its colour and two pairs, each giving a neighbour colour and
                // the colour it turns into.
                p.SetOf("grabber", "block", (int)p.Call("newblock", color));
                p.Call("Chart_Control");
                Assert.Equal(color, p.Of<int>("chart", "block0"));
                // Each pair is tried on its own freshly cleared board. Six colours times two pairs
                // is twelve cases.
                foreach ((string with, string gives) in new[] { ("block1a", "block1b"), ("block2a", "block2b") })
                {
                    int a = p.Of<int>("chart", with);
                    int b = p.Of<int>("chart", gives);
                    Clear(p);
                    // A plus shape is built around cell (3,7): left, right, below and above, plus
                    // a diagonal. All of them have the pair's input colour a.
                    int left = Place(p, 2, 7, a);
                    int right = Place(p, 4, 7, a);
                    int below = Place(p, 3, 8, a);
                    int above = Place(p, 3, 6, a);
                    int diagonal = Place(p, 2, 8, a);
                    // Only the centre block is marked as just landed, so Color_Change mixes from
                    // it alone.
                    Place(p, 3, 7, color, just_landed: true);
                    p.Call("Color_Change");
                    // The sides and the block below must change, in the record and in the grid
                    // character alike.
                    foreach (int n in new[] { left, right, below })
                    {
                        Assert.Equal(b, p.Block(n, "color"));
                        Assert.Equal((char)p.Call("color2char", b), p.Grid[p.Block(n, "gy"), p.Block(n, "gx")]);
                    }
                    // The block above and the diagonal keep colour a. Only the side and lower
                    // neighbours mix.
                    Assert.Equal(a, p.Block(above, "color"));
                    Assert.Equal(a, p.Block(diagonal, "color"));
                    pairs++;
                }
            }
            // Proves that every colour's chart gave both pairs and none was skipped.
            Assert.Equal(12, pairs);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Lines_of_three_clear_with_their_group_bombs_clear_around_them(string program)
        {
            Play.Run(program, Clearing);
        }

        static IEnumerable<object> Clearing(Play p)
        {
            yield return Deal(p);
            // Two in a row stay; three across clear with the same colour touching them.
            Clear(p);
            // Two reds alone must not clear; "change" stays 0.
            Place(p, 1, 8, R);
            Place(p, 2, 8, R);
            p.Call("Destroy_Blocks");
            Assert.All(new[] { 1, 2 }, x => Assert.Equal(0, p.Block(p.Num[8, x], "change")));
            // A third red at x 3 makes the line x 1 to 3, reusing the two blocks already placed.
            // The red at (3,7) touches the line, and the orange at (4,8) is in the same row but a
            // different colour.
            int[] line = { Place(p, 3, 8, R), p.Num[8, 1], p.Num[8, 2] };
            int touching = Place(p, 3, 7, R);
            int other = Place(p, 4, 8, O);
            // A red touching the group at (4,7) with dir set to 2 is treated as still moving and
            // must not be swept into the clear.
            int falling = Place(p, 4, 7, R);
            p.SetBlock(falling, "dir", 2);
            // The sound and flash flags are reset first so the asserts show Destroy_Blocks set
            // them. A "change" of −1 marks a block as clearing.
            p.Set("sound_destroy", false);
            p.Call("Destroy_Blocks");
            Assert.All(line.Append(touching), b => Assert.Equal(-1, p.Block(b, "change")));
            Assert.Equal(0, p.Block(other, "change"));
            Assert.Equal(0, p.Block(falling, "change"));
            Assert.True(p.Get<bool>("sound_destroy"));
            Assert.True(p.Of<bool>("color_flash", "activated"));
            // The cleared blocks shrink away and free their cells.
            for (int i = 0; i < 10; i++)
            {
                // Ten animation steps are enough for the shrink to finish, taking status to 0 and
                // freeing the cells.
                p.Call("Block_Animations");
            }
            Assert.All(line.Append(touching), b => Assert.Equal(0, p.Block(b, "status")));
            // Row 8 from x 1 to 4 reads "...O". The three cleared cells are empty and the orange
            // remains.
            Assert.Equal("...O", new string(new[] { p.Grid[8, 1], p.Grid[8, 2], p.Grid[8, 3], p.Grid[8, 4] }));
            Assert.Equal(-1, p.Num[8, 1]);

            // Three down clear too.
            Clear(p);
            int[] column = { Place(p, 5, 8, B), Place(p, 5, 7, B), Place(p, 5, 6, B) };
            p.Call("Destroy_Blocks");
            Assert.All(column, b => Assert.Equal(-1, p.Block(b, "change")));

            // A bomb clears its four neighbours whatever their colour, with smoke.
            Clear(p);
            // The bomb's four neighbours are four different colours, so only the bomb can be what
            // clears them.
            int bomb = Place(p, 3, 7, K);
            int[] around = { Place(p, 2, 7, G), Place(p, 4, 7, B), Place(p, 3, 8, Y), Place(p, 3, 6, M) };
            int corner = Place(p, 2, 8, P);
            p.Call("Destroy_Blocks");
            Assert.All(around.Append(bomb), b => Assert.Equal(-1, p.Block(b, "change")));
            // The diagonal block at (2,8) is not a neighbour and stays.
            Assert.Equal(0, p.Block(corner, "change"));
            // Smoke shows as at least one particle effect whose private "active" field is true.
            Assert.Contains(p.Get<Array>("particle_effect").Cast<object>(), e => Play.Member<bool>(e, "active"));
            // The bomb is given twelve animation steps before its cell must be empty.
            for (int i = 0; i < 12; i++)
            {
                p.Call("Block_Animations");
            }
            Assert.Equal(0, p.Block(bomb, "status"));
            Assert.Equal('.', p.Grid[7, 3]);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Blocks_fall_into_empty_cells_and_land_on_what_is_below(string program)
        {
            Play.Run(program, Falling);
        }

        static IEnumerable<object> Falling(Play p)
        {
            yield return Deal(p);
            Clear(p);
            // Two grey blocks sit in an empty column, with a gap between them and another below
            // the lower one.
            int low = Place(p, 2, 3, M);
            int high = Place(p, 2, 1, M);
            p.Set("sound_hit", false);
            // One call must already move the lower block: dir 2 is set, the cell below is taken in
            // Grid, and the cell it left is freed in both Grid and Num.
            p.Call("Falling_Blocks");
            // The cell below is claimed at once, the one left is freed.
            Assert.Equal(2, p.Block(low, "dir"));
            Assert.Equal('M', p.Grid[4, 2]);
            Assert.Equal('.', p.Grid[3, 2]);
            Assert.Equal(-1, p.Num[3, 2]);
            // Two hundred more calls let both blocks finish. The lower one lands on the floor row
            // 8, and the upper one lands on it at row 7.
            for (int i = 0; i < 200; i++)
            {
                p.Call("Falling_Blocks");
            }
            Assert.Equal(8, p.Block(low, "gy"));
            Assert.Equal(7, p.Block(high, "gy"));
            // Both dir values are 0 once they rest, since the sum of two non-negative values is 0
            // only if each is 0.
            Assert.Equal(0, p.Block(low, "dir") + p.Block(high, "dir"));
            Assert.Equal(low, p.Num[8, 2]);
            Assert.Equal(high, p.Num[7, 2]);
            // The landed position snaps to the cell: puzzle_y + 7 × 40 for row 7.
            Assert.Equal(p.Get<int>("puzzle_y") + 7 * 40, Play.Member<Vector2>(p.Get<Array>("block").GetValue(high), "v").Y);
            Assert.True(p.Get<bool>("sound_hit"));
            // Exactly two 'M' cells remain in column 2, so no cell passed on the way down was left
            // marked.
            Assert.Equal(2, Enumerable.Range(0, 9).Count(y => p.Grid[y, 2] == 'M'));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Win_needs_no_goal_block_left_and_loss_a_full_still_bucket_seen_twice(string program)
        {
            Play.Run(program, WinLose);
        }

        /// <summary>Fills every empty cell of the bucket with grey.</summary>
        internal static void Fill(Play p)
        {
            // Only Grid characters are written and no block records are made. The loss check is
            // therefore tested on the grid alone.
            for (int y = 1; y < 9; y++)
            {
                for (int x = 1; x < 7; x++)
                {
                    if (p.Grid[y, x] == '.')
                    {
                        p.Grid[y, x] = 'M';
                    }
                }
            }
        }

        static IEnumerable<object> WinLose(Play p)
        {
            yield return Deal(p);
            p.Call("Check_Win");
            Assert.True(p.Get<bool>("Game_Active"));
            Assert.False(p.Get<bool>("game_won") || p.Get<bool>("game_lost"));
            // Goal blocks leave the count when cleared; the last one wins.
            List<int> goals = p.GoalBlocks();
            // Every goal block but the first is taken off the board by setting status 0. Those
            // blocks still carry their goal_block flag, yet the game stays active, so only blocks
            // with a status count.
            foreach (int b in goals.Skip(1))
            {
                p.SetBlock(b, "status", 0);
            }
            p.Call("Check_Win");
            Assert.True(p.Get<bool>("Game_Active"));
            // Clearing the flag on the last live goal block is what wins.
            p.SetBlock(goals[0], "goal_block", 0);
            p.Call("Check_Win");
            Assert.True(p.Get<bool>("game_won"));
            Assert.False(p.Get<bool>("Game_Active"));
            Assert.True(p.Get<bool>("sound_win"));

            // A full bucket loses on the second look, not while a block still moves.
            NewGame(p);
            // After a fresh deal the bucket is filled, so no empty cell is left.
            Fill(p);
            int moving = p.GoalBlocks()[0];
            // One goal block is marked as moving, and two looks with it moving do not lose.
            p.SetBlock(moving, "dir", 2);
            p.Call("Check_Win");
            p.Call("Check_Win");
            Assert.True(p.Get<bool>("Game_Active"));
            p.SetBlock(moving, "dir", 0);
            // Once all is still, the first look still does not lose and the second one does. The
            // loss needs two looks at a full, still bucket.
            p.Call("Check_Win");
            Assert.True(p.Get<bool>("Game_Active"));
            p.Call("Check_Win");
            Assert.True(p.Get<bool>("game_lost"));
            Assert.False(p.Get<bool>("Game_Active"));
            Assert.True(p.Get<bool>("sound_lose"));

            // Out of time loses with the timer on, and never with it off.
            foreach (bool timer_on in new[] { false, true })
            {
                p.Set("option_timer_next", timer_on);
                // NewGame resets game_lost. The timer-off round asserts false right after the
                // full-bucket loss above.
                NewGame(p);
                p.SetOf("timer", "time", 0);
                p.Call("Check_Win");
                // With the time at 0, two looks lose only when the timer option is on.
                p.Call("Check_Win");
                Assert.Equal(timer_on, p.Get<bool>("game_lost"));
            }
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Timer_gives_seconds_a_goal_block_by_difficulty_and_counts_game_seconds(string program)
        {
            Play.Run(program, Clock);
        }

        static void Tick(Play p, double seconds)
        {
            // Passes the total game time, with 33 ms as the elapsed part, so each call sets where
            // the clock stands.
            p.Call("Timer_Control", new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromMilliseconds(33)));
        }

        static IEnumerable<object> Clock(Play p)
        {
            yield return Deal(p);
            foreach (int difficulty in new[] { 1, 3, 4, 6, 7, 10 })
            {
                p.Set("option_difficulty_next", difficulty);
                NewGame(p);
                // 18 goal blocks is what a three-row deal holds, at six a row. The starting time
                // is that count times the seconds given per goal block at the chosen difficulty.
                Assert.Equal(18 * Play.SecondsPerGoal(p, difficulty), p.Of<int>("timer", "time"));
            }
            int start = p.Of<int>("timer", "time");
            // At 0.5 s no whole second has passed. By 1.9 s exactly one second has been taken: 1.0
            // and 1.9 share the same second.
            Tick(p, 0.5);
            Assert.Equal(start, p.Of<int>("timer", "time"));
            Tick(p, 1.0);
            Tick(p, 1.9);
            Assert.Equal(start - 1, p.Of<int>("timer", "time"));
            // The options overlay holds the clock, and no time is charged after it.
            p.Set("display_options", true);
            // Ticks while the options overlay shows take nothing. At 3.5 s the second is still 3,
            // which the overlay ticks already saw, so nothing is taken after it either.
            Tick(p, 2.0);
            Tick(p, 3.0);
            p.Set("display_options", false);
            Tick(p, 3.5);
            Assert.Equal(start - 1, p.Of<int>("timer", "time"));
            // A new minute counts as one second.
            Tick(p, 59.0);
            // 59 s takes one second. At 60 s the seconds part wraps from 59 to 0, which still
            // takes only one, leaving start − 3.
            Tick(p, 60.0);
            Assert.Equal(start - 3, p.Of<int>("timer", "time"));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Difficulty_and_height_change_only_out_of_trial_mode(string program)
        {
            Play.Run(program, TrialLock);
        }

        static IEnumerable<object> TrialLock(Play p)
        {
            // Starts a game through the job helper, opens the overlay with Y and steps down three
            // entries to reach difficulty.
            yield return JobTests.NewGame(p);
            yield return p.Button(Play.Y);
            for (int i = 0; i < 3; i++)
            {
                yield return p.Button(Play.DPAD_DOWN);
            }
            // Trial mode is on, then off, then on again, so the lock must return after full mode.
            foreach (bool trial in new[] { true, false, true })
            {
                Guide.IsTrialMode = trial;
                int difficulty = p.Get<int>("option_difficulty_next");
                int height = p.Get<int>("option_height");
                // In trial every change is 0. Otherwise each raise adds 1 and each lower takes 1
                // away.
                int change = trial ? 0 : 1;
                // Overlay: A and Right raise, on difficulty (entry 3) and height (entry 4).
                yield return p.Button(Play.A);
                // A and Right both raise difficulty, giving +2.
                yield return p.Button(Play.DPAD_RIGHT);
                Assert.Equal(difficulty + 2 * change, p.Get<int>("option_difficulty_next"));
                yield return p.Button(Play.DPAD_DOWN);
                yield return p.Button(Play.A);
                // On height, A raises, Left lowers and Right raises again, for a net +1.
                yield return p.Button(Play.DPAD_LEFT);
                yield return p.Button(Play.DPAD_RIGHT);
                Assert.Equal(height + change, p.Get<int>("option_height"));
                yield return p.Button(Play.DPAD_UP);
                // Side box, by mouse, behind the overlay.
                yield return p.ClickOn("box_numbers", "box_10_sprite");
                yield return p.ClickOn("box_height", "box_height_sprite");
                Assert.Equal(difficulty + 3 * change, p.Get<int>("option_difficulty_next"));
                Assert.Equal(height + 2 * change, p.Get<int>("option_height"));
                // Moves the pointer away from the boxes before the next round.
                yield return p.Hover(0, 0);
            }
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void An_unreadable_settings_file_gives_the_defaults(string program)
        {
            string settings = Play.NewSettingsFolder();
            Directory.CreateDirectory(Path.GetDirectoryName(JobTests.ConfigFile(settings)));
            // The file is not well-formed XML: its root element is never closed. The height of 7
            // inside it must not be taken.
            File.WriteAllText(JobTests.ConfigFile(settings), "<Foo><data_height>7</data_height>");
            Play.Run(program, Defaults, settings);
        }

        static IEnumerable<object> Defaults(Play p)
        {
            // Reads the options only once the loop's state reaches 2.
            yield return p.Until(() => p.State == 2);
            // Defaults: height 3, difficulty 4, sound, music and timer on, and played_game false.
            Assert.Equal(3, p.Get<int>("option_height"));
            Assert.Equal(4, p.Get<int>("option_difficulty_next"));
            Assert.True(p.Get<bool>("option_sound") && p.Get<bool>("option_music") && p.Get<bool>("option_timer_next"));
            Assert.False(p.Get<bool>("played_game"));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Game_music_is_a_random_track_never_the_last_one_again(string program)
        {
            Play.Run(program, Tracks);
        }

        static IEnumerable<object> Tracks(Play p)
        {
            yield return Deal(p);
            string[] tracks = { "Black Pepper", "Trash", "Jungle Madness", "Dishwasher FM", "Moon" };
            HashSet<string> heard = new HashSet<string>();
            string last = null;
            // A FirstTrack generator is swapped in and GameState is set to GAME so Music_Control
            // picks a track.
            p.Set("rnd", new FirstTrack());
            p.Set("GameState", Play.GAME);
            for (int i = 0; i < 40; i++)
            {
                // Each round asks for a new song and stops the current cue at once, so every call
                // makes a fresh pick.
                p.Set("newsong", true);
                if (p.Get<Cue>("cue_bg") != null)
                {
                    p.Get<Cue>("cue_bg").Stop(AudioStopOptions.Immediate);
                }
                p.Call("Music_Control");
                string name = p.Get<Cue>("cue_bg").Name;
                Assert.Contains(name, tracks);
                // A track never follows itself. In the first round last is null, so that check
                // passes trivially.
                Assert.NotEqual(last, name);
                last = name;
                heard.Add(name);
            }
            p.Set("GameState", 0);
            // All five tracks come up within 40 picks.
            Assert.Equal(5, heard.Count);
        }

        /// <summary>Draws track 1 first, which the first pick must not skip, then at random.</summary>
        class FirstTrack : Random
        {
            /// <summary>
            /// Set after the first draw, so only that one is fixed.
            /// </summary>
            bool drawn;

            public override int Next(int minValue, int maxValue)
            {
                // Only a draw with upper bound 6 is fixed, and it returns 1. Draws with other
                // bounds go to the base generator.
                if (!drawn && maxValue == 6)
                {
                    drawn = true;
                    return 1;
                }
                return base.Next(minValue, maxValue);
            }
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Title_backdrop_starts_inside_its_box(string program)
        {
            Play.Run(program, Backdrop);
        }

        /// <summary>Draws the middle of every range, so the start is known.</summary>
        class Middle : Random
        {
            public override int Next(int minValue, int maxValue)
            {
                // Integer midpoint of the bounds. For example, Next(2, 7) returns 4.
                return (minValue + maxValue) / 2;
            }
        }

        static IEnumerable<object> Backdrop(Play p)
        {
            object pingponger = p.Get<object>("title_pingponger");
            // The private rnd is replaced before the menu is reached, so the backdrop's start is
            // drawn from Middle.
            pingponger.GetType().GetField("rnd", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(pingponger, new Middle());
            yield return p.Reach(Play.MENU);
            Rectangle box = p.Get<Rectangle>("title_box");
            int height = p.Get<Microsoft.Xna.Framework.Graphics.Texture2D>("title_bg_sprite").Height;
            // The backdrop must start at the middle of the free height, box.Y + (box.Height −
            // texture height) / 2, using integer division, checked to three decimal places.
            double y = (double)pingponger.GetType().GetField("y", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pingponger);
            // Heading 180 (left), from the middle of the free height: no wall touched in y.
            Assert.Equal(box.Y + (box.Height - height) / 2, y, 3);
        }
    }
}
