/*
 * Turns per-frame flags and raw mouse and keyboard state into game actions. Other code raises
 * flags such as sound_hit or sound_click, and Sound_Control later plays one cue for each raised
 * flag and clears it. Mouse_Input and Keyboard_Input use mouse_left and the key_* latches so that
 * each press acts only once. They then set transition, options or grabber fields rather than
 * switching GameState directly. Helpers claim blocks from the shared block pool, turn colors into
 * grid letters and particle sprites, and test whether the pointer lies over a sprite.
 */
#region Using Statements
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EasyStorage;
using System.Xml.Serialization;
#endregion

namespace Blockhead
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Each flag has its own if, so several cues can start in one call, in this fixed order:
        /// blockhead, new, hit, destroy, win, lose, click, thunder, p. A flag is cleared whether or
        /// not option_sound is on, so sounds raised while muted are dropped rather than played
        /// later.
        /// </summary>
        private void Sound_Control()
        {
            // Reused for every random pick below; it carries nothing from one group to the next.
            int sound;
            if (sound_blockhead)
            {
                sound_blockhead = false;
                if (option_sound)
                {
                    // Random.Next excludes its upper bound, so this yields 1 to 4, and each of the
                    // four blockhead cues has about a one-in-four chance.
                    sound = rnd.Next(1, 5);
                    if (sound == 1)
                    {
                        soundBank.PlayCue("blockhead1a");
                    }
                    else if (sound == 2)
                    {
                        soundBank.PlayCue("blockhead2a");
                    }
                    else if (sound == 3)
                    {
                        soundBank.PlayCue("blockhead3a");
                    }
                    else if (sound == 4)
                    {
                        soundBank.PlayCue("blockhead4a");
                    }
                    else
                    {
                        soundBank.PlayCue("blockhead1a");
                    }
                }
            }
            if (sound_new)
            {
                sound_new = false;
                // The gong is the one fixed cue here apart from thunder; no roll is made.
                if (option_sound)
                {
                    soundBank.PlayCue("Gong");
                }
            }
            if (sound_hit)
            {
                sound_hit = false;
                if (option_sound)
                {
                    // Picks 1 to 21, one value per pop cue; for example, a roll of 7 plays pop7.
                    sound = rnd.Next(1, 22);
                    if (sound == 1)
                    {
                        soundBank.PlayCue("pop1");
                    }
                    else if (sound == 2)
                    {
                        soundBank.PlayCue("pop2");
                    }
                    else if (sound == 3)
                    {
                        soundBank.PlayCue("pop3");
                    }
                    else if (sound == 4)
                    {
                        soundBank.PlayCue("pop4");
                    }
                    else if (sound == 5)
                    {
                        soundBank.PlayCue("pop5");
                    }
                    else if (sound == 6)
                    {
                        soundBank.PlayCue("pop6");
                    }
                    else if (sound == 7)
                    {
                        soundBank.PlayCue("pop7");
                    }
                    else if (sound == 8)
                    {
                        soundBank.PlayCue("pop8");
                    }
                    else if (sound == 9)
                    {
                        soundBank.PlayCue("pop9");
                    }
                    else if (sound == 10)
                    {
                        soundBank.PlayCue("pop10");
                    }
                    else if (sound == 11)
                    {
                        soundBank.PlayCue("pop11");
                    }
                    else if (sound == 12)
                    {
                        soundBank.PlayCue("pop12");
                    }
                    else if (sound == 13)
                    {
                        soundBank.PlayCue("pop13");
                    }
                    else if (sound == 14)
                    {
                        soundBank.PlayCue("pop14");
                    }
                    else if (sound == 15)
                    {
                        soundBank.PlayCue("pop15");
                    }
                    else if (sound == 16)
                    {
                        soundBank.PlayCue("pop16");
                    }
                    else if (sound == 17)
                    {
                        soundBank.PlayCue("pop17");
                    }
                    else if (sound == 18)
                    {
                        soundBank.PlayCue("pop18");
                    }
                    else if (sound == 19)
                    {
                        soundBank.PlayCue("pop19");
                    }
                    else if (sound == 20)
                    {
                        soundBank.PlayCue("pop20");
                    }
                    else if (sound == 21)
                    {
                        soundBank.PlayCue("pop21");
                    }
                    else
                    {
                        soundBank.PlayCue("pop1");
                    }
                }
            }
            if (sound_destroy)
            {
                sound_destroy = false;
                if (option_sound)
                {
                    // Picks 1 to 14, matching the fourteen wah cues.
                    sound = rnd.Next(1, 15);
                    if (sound == 1)
                    {
                        soundBank.PlayCue("wah1");
                    }
                    else if (sound == 2)
                    {
                        soundBank.PlayCue("wah2");
                    }
                    else if (sound == 3)
                    {
                        soundBank.PlayCue("wah3");
                    }
                    else if (sound == 4)
                    {
                        soundBank.PlayCue("wah4");
                    }
                    else if (sound == 5)
                    {
                        soundBank.PlayCue("wah5");
                    }
                    else if (sound == 6)
                    {
                        soundBank.PlayCue("wah6");
                    }
                    else if (sound == 7)
                    {
                        soundBank.PlayCue("wah7");
                    }
                    else if (sound == 8)
                    {
                        soundBank.PlayCue("wah8");
                    }
                    else if (sound == 9)
                    {
                        soundBank.PlayCue("wah9");
                    }
                    else if (sound == 10)
                    {
                        soundBank.PlayCue("wah10");
                    }
                    else if (sound == 11)
                    {
                        soundBank.PlayCue("wah11");
                    }
                    else if (sound == 12)
                    {
                        soundBank.PlayCue("wah12");
                    }
                    else if (sound == 13)
                    {
                        soundBank.PlayCue("wah13");
                    }
                    else if (sound == 14)
                    {
                        soundBank.PlayCue("wah14");
                    }
                    else
                    {
                        soundBank.PlayCue("wah1");
                    }
                }
            }
            if (sound_win)
            {
                sound_win = false;
                if (option_sound)
                {
                    // Picks 1 to 3, one value for each of the three win cues.
                    sound = rnd.Next(1, 4);
                    if (sound == 1)
                    {
                        soundBank.PlayCue("youwin1b");
                    }
                    else if (sound == 2)
                    {
                        soundBank.PlayCue("youwin2a");
                    }
                    else if (sound == 3)
                    {
                        soundBank.PlayCue("youwin3a");
                    }
                    else
                    {
                        soundBank.PlayCue("youwin1b");
                    }
                }
            }
            if (sound_lose)
            {
                sound_lose = false;
                if (option_sound)
                {
                    // Picks 1 to 3, one value for each of the three lose cues.
                    sound = rnd.Next(1, 4);
                    if (sound == 1)
                    {
                        soundBank.PlayCue("youlose2a");
                    }
                    else if (sound == 2)
                    {
                        soundBank.PlayCue("youlose3a");
                    }
                    else if (sound == 3)
                    {
                        soundBank.PlayCue("youlose5a");
                    }
                    else
                    {
                        soundBank.PlayCue("youlose2a");
                    }
                }
            }
            if (sound_click)
            {
                sound_click = false;
                if (option_sound)
                {
                    // Picks 1 to 10 to choose among the ten clok cues that mark menu and option
                    // clicks.
                    sound = rnd.Next(1, 11);
                    if (sound == 1)
                    {
                        soundBank.PlayCue("clok1");
                    }
                    else if (sound == 2)
                    {
                        soundBank.PlayCue("clok2");
                    }
                    else if (sound == 3)
                    {
                        soundBank.PlayCue("clok3");
                    }
                    else if (sound == 4)
                    {
                        soundBank.PlayCue("clok4");
                    }
                    else if (sound == 5)
                    {
                        soundBank.PlayCue("clok5");
                    }
                    else if (sound == 6)
                    {
                        soundBank.PlayCue("clok6");
                    }
                    else if (sound == 7)
                    {
                        soundBank.PlayCue("clok7");
                    }
                    else if (sound == 8)
                    {
                        soundBank.PlayCue("clok8");
                    }
                    else if (sound == 9)
                    {
                        soundBank.PlayCue("clok9");
                    }
                    else if (sound == 10)
                    {
                        soundBank.PlayCue("clok10");
                    }
                    else
                    {
                        soundBank.PlayCue("clok1");
                    }

                }
            }
            if (sound_thunder)
            {
                sound_thunder = false;
                // Thunder has a single cue, so no roll is made.
                if (option_sound)
                {
                    soundBank.PlayCue("thunder1");
                }
            }
            if (sound_p)
            {
                sound_p = false;
                if (option_sound)
                {
                    // Picks 1 to 10 for the ten p cues.
                    sound = rnd.Next(1, 11);
                    if (sound == 1)
                    {
                        soundBank.PlayCue("p1");
                    }
                    else if (sound == 2)
                    {
                        soundBank.PlayCue("p2");
                    }
                    else if (sound == 3)
                    {
                        soundBank.PlayCue("p3");
                    }
                    else if (sound == 4)
                    {
                        soundBank.PlayCue("p4");
                    }
                    else if (sound == 5)
                    {
                        soundBank.PlayCue("p5");
                    }
                    else if (sound == 6)
                    {
                        soundBank.PlayCue("p6");
                    }
                    else if (sound == 7)
                    {
                        soundBank.PlayCue("p7");
                    }
                    else if (sound == 8)
                    {
                        soundBank.PlayCue("p8");
                    }
                    else if (sound == 9)
                    {
                        soundBank.PlayCue("p9");
                    }
                    else if (sound == 10)
                    {
                        soundBank.PlayCue("p10");
                    }
                    else
                    {
                        soundBank.PlayCue("p1");
                    }

                }
            }
        }

        /// <summary>
        /// Claims the first free slot in the shared block array, resets its fields and returns its
        /// index. It returns -1 when every slot below max_blocks has status 1. Passing Z asks for a
        /// random color; any other value is stored unchanged.
        /// </summary>
        private int newblock(int color)
        {
            int b = 0;
            // A status of 1 marks a slot in use. The bound check after the increment ends the scan
            // before it indexes past max_blocks, so a full pool leaves b equal to max_blocks.
            while (block[b].status == 1)
            {
                b++;
                if (b >= max_blocks)
                {
                    break;
                }
            }
            // Only a free slot found within the pool is set up; otherwise nothing is changed and
            // the caller gets -1.
            if (b < max_blocks)
            {
                block[b].status = 1;
                if (color == Z)
                {
                    // Each test rolls a fresh number from 0 to 99. Values 0, 1 and 2 pass here, so
                    // about 3% of random blocks are wild at any difficulty.
                    if (rnd.Next(100) <= 2)
                    {
                        block[b].color = Q; //Q = wild card
                    }
                    else if (rnd.Next(100) < (11 - option_difficulty))
                    {
                        block[b].color = K; //K = frozen block
                    }
                    else if (rnd.Next(100) < (option_difficulty * 2))
                    {
                        block[b].color = M; //M = grey block
                    }
                    else
                    {
                        // The upper bound is exclusive, so this gives one of the six values 0 to
                        // 5.
                        block[b].color = rnd.Next(0, 6);
                    }
                }
                else
                {
                    block[b].color = color;
                }
                // Every field is reset because the scan hands out any slot whose status is not 1,
                // and that slot may still hold values left by an earlier block.
                block[b].dir = NONE;
                block[b].frame = 0;
                block[b].colorframe = 0;
                // A fresh block starts as checked; the drop code in Keyboard_Input clears this
                // only once the block is placed in the grid.
                block[b].is_checked = true;
                block[b].count = 0;
                block[b].delay = 1;
                block[b].change = 0; //Has this color been changed?
                block[b].glowcount = 0;
                block[b].glowdelay = 3;
                block[b].goal_block = 0;
                block[b].height = tilesize_y; //block height for animations

                return b;
            }
            return -1;
        }

        /// <summary>
        /// True for the nine letters an occupied grid cell holds: the six colors plus M, K and Q.
        /// Any other character gives false, including the '.' that the drop code treats as an empty
        /// cell.
        /// </summary>
        private bool isblock(char ch)
        {
            if (ch == 'R') { return true; }
            if (ch == 'O') { return true; }
            if (ch == 'Y') { return true; }
            if (ch == 'G') { return true; }
            if (ch == 'B') { return true; }
            if (ch == 'P') { return true; }
            if (ch == 'M') { return true; }
            if (ch == 'K') { return true; }
            if (ch == 'Q') { return true; }
            return false;
        }
        /// <summary>
        /// Takes an int but compares it with character codes. It is true only for the codes of R,
        /// O, Y, G, B and P; the grey, frozen and wild letters give false.
        /// </summary>
        private bool iscolor(int color)
        {
            if (color == 'R') { return true; }
            if (color == 'O') { return true; }
            if (color == 'Y') { return true; }
            if (color == 'G') { return true; }
            if (color == 'B') { return true; }
            if (color == 'P') { return true; }
            return false;
        }

        /// <summary>
        /// Recolors the block at grid cell (iy, ix), which it finds through the num index grid, and
        /// updates both the block and its grid letter. It records in change whether the new color
        /// is one step up or one step down the six-color cycle. With a negative index nothing
        /// changes, and the given color is returned in every case.
        /// </summary>
        private int changecolor(int iy, int ix, int color)
        {
            // num holds the block index for each cell; the method acts only when that index is not
            // negative.
            int b = num[iy, ix];
            if (b >= 0)
            {
                //Which way did it change?
                if (color == (block[b].color + 1) || color == (block[b].color) - 5)
                {
                    // Reached for one step up, wrapping at the end: old 2 to new 3 qualifies, and
                    // so does old 5 to new 0, through old - 5.
                    block[b].change = 1; //0 = no change, 1 = go up a color, 2 = go down a color
                    block[b].frame = 2;
                }
                if (color == (block[b].color - 1) || color == (block[b].color) + 5)
                {
                    // Reached for one step down, wrapping the same way: old 3 to new 2 qualifies,
                    // and so does old 0 to new 5, through old + 5.
                    block[b].change = 2; //0 = no change, 1 = go up a color, 2 = go down a color
                    block[b].frame = 6;
                }
                // Grid letter and block color are written together so the character grid stays in
                // step with the block. A jump that is neither one step up nor down, such as to M,
                // still recolors but leaves change as it was.
                grid[iy, ix] = color2char(color);
                block[b].color = color;
                if (block[b].frame > 1 || block[b].color == M)
                {
                    block[b].frame = 0;
                }
            }
            return color;
        }

        /// <summary>
        /// Maps a color constant to the letter the grid stores. Z, the random-color request, has
        /// its own letter, and any value not listed yields 'E'.
        /// </summary>
        private char color2char(int color)
        {
            if (color == R) { return 'R'; }
            if (color == O) { return 'O'; }
            if (color == Y) { return 'Y'; }
            if (color == G) { return 'G'; }
            if (color == B) { return 'B'; }
            if (color == P) { return 'P'; }
            if (color == M) { return 'M'; }
            if (color == K) { return 'K'; }
            if (color == Q) { return 'Q'; }
            if (color == Z) { return 'Z'; }

            return 'E';
        }

        /// <summary>
        /// Reads the mouse afresh on each call and tests it against the rectangle at v sized by the
        /// texture, with both edges inclusive. For v at (100, 50) and a 200 by 40 texture, x from
        /// 100 to 300 and y from 50 to 90 count as over. That is one pixel past the texture on the
        /// right and bottom.
        /// </summary>
        private bool mouse_over(Vector2 v, Texture2D t)
        {
            MouseState mouse_state = Mouse.GetState();
            if (mouse_state.X >= v.X && mouse_state.X <= (v.X + t.Width) && mouse_state.Y >= v.Y && mouse_state.Y <= (v.Y + t.Height))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the particle texture for a block color; Q, Z and any unlisted value all share the
        /// white particle.
        /// </summary>
        private Texture2D color2sprite(int c)
        {
            if (c == R) { return particle_red; }
            if (c == O) { return particle_orange; }
            if (c == Y) { return particle_yellow; }
            if (c == G) { return particle_green; }
            if (c == B) { return particle_blue; }
            if (c == P) { return particle_purple; }
            if (c == M) { return particle_grey; }
            if (c == K) { return particle_black; }
            return particle_white; //both Q and Z
        }

        /// <summary>
        /// Restarts the shared fader going from 0 up to 255; the input handlers call this before
        /// setting transition.
        /// </summary>
        private void fadeout()
        {
            fader.init(0, 255, 24);
        }

        /// <summary>
        /// Runs the same span as fadeout but backwards, from 255 down to 0.
        /// </summary>
        private void fadein()
        {
            fader.init(255, 0, 24);
        }

        /// <summary>
        /// Handles menu hover highlighting and one action per left click on each screen. Screen
        /// changes only start the fade and set transition; GameState itself is not changed here.
        /// Click handling relies on mouse_left, which is set on the first pressed frame and cleared
        /// only when the button is seen released, so holding the button does not repeat the action.
        /// </summary>
        private void Mouse_Input(GameTime game_time)
        {
            // mouse_current still holds the previous call's state, so it is copied before being
            // replaced; comparing the two tells whether the pointer moved since the last frame.
            MouseState mouse_last = mouse_current;
            mouse_current = Mouse.GetState();
            bool mouse_moved = mouse_current.X != mouse_last.X || mouse_current.Y != mouse_last.Y;

            if (GameState == MENU)
            {
                // The resume item works only while a game is in progress, so its hover and click
                // are skipped otherwise.
                if (Game_Active)
                {
                    // Entering an item selects it, as the stick and D-pad do, so Menu_Control
                    // keeps it grown until another item is selected. The expand_running check
                    // keeps this from restarting every frame, and only a moving pointer selects,
                    // so one resting on an item leaves the selection to the stick and D-pad.
                    if (mouse_over(menu_resume.v, menu_resume_sprite) && !menu_resume_expander.expand_running && mouse_moved)
                    {
                        menu_resume_expander.expand_begin(menu_resume_sprite);
                        menu_selection = 0;
                    }
                    else if (!mouse_over(menu_resume.v, menu_resume_sprite) && menu_resume_expander.expand_running && menu_selection != 0)
                    {
                        // An item shrinks on leave only if keyboard or pad input has not since
                        // selected it. expand_end stops the grow before deflate_begin starts the
                        // shrink.
                        menu_resume_expander.expand_end();
                        menu_resume_expander.deflate_begin(menu_resume_sprite);
                    }
                }
                // The remaining items follow the same pattern as resume, each setting
                // menu_selection to its position, from 1 to 4.
                if (mouse_over(menu_new.v, menu_new_sprite) && !menu_new_expander.expand_running && mouse_moved)
                {
                    menu_new_expander.expand_begin(menu_new_sprite);
                    menu_selection = 1;
                }
                else if (!mouse_over(menu_new.v, menu_new_sprite) && menu_new_expander.expand_running && menu_selection != 1)
                {
                    menu_new_expander.expand_end();
                    menu_new_expander.deflate_begin(menu_new_sprite);
                }
                if (mouse_over(menu_instruct.v, menu_instruct_sprite) && !menu_instruct_expander.expand_running && mouse_moved)
                {
                    menu_instruct_expander.expand_begin(menu_instruct_sprite);
                    menu_selection = 2;
                }
                else if (!mouse_over(menu_instruct.v, menu_instruct_sprite) && menu_instruct_expander.expand_running && menu_selection != 2)
                {
                    menu_instruct_expander.expand_end();
                    menu_instruct_expander.deflate_begin(menu_instruct_sprite);
                }
                if (mouse_over(menu_exit.v, menu_exit_sprite) && !menu_exit_expander.expand_running && mouse_moved)
                {
                    menu_exit_expander.expand_begin(menu_exit_sprite);
                    menu_selection = 3;
                }
                else if (!mouse_over(menu_exit.v, menu_exit_sprite) && menu_exit_expander.expand_running && menu_selection != 3)
                {
                    menu_exit_expander.expand_end();
                    menu_exit_expander.deflate_begin(menu_exit_sprite);
                }
                if (mouse_over(menu_credits.v, menu_credits_sprite) && !menu_credits_expander.expand_running && mouse_moved)
                {
                    menu_credits_expander.expand_begin(menu_credits_sprite);
                    menu_selection = 4;
                }
                else if (!mouse_over(menu_credits.v, menu_credits_sprite) && menu_credits_expander.expand_running && menu_selection != 4)
                {
                    menu_credits_expander.expand_end();
                    menu_credits_expander.deflate_begin(menu_credits_sprite);
                }
            }

            // Acts on the first frame the left button is down; mouse_left stays true until the
            // release check at the end of this method.
            if (mouse_current.LeftButton == ButtonState.Pressed && mouse_left == false)
            {
                mouse_left = true;

                if (GameState == MENU)
                {
                    if ((Game_Active && mouse_over(menu_resume.v, menu_resume_sprite)))
                    {
                        // Resuming restarts paused music and keeps the current game and song by
                        // clearing newgame and newsong, then fades back to play.
                        if (cue_bg != null && cue_bg.IsPaused)
                        {
                            cue_bg.Resume();
                        }
                        fadeout();
                        if (Game_Active == true)
                        {
                            //continue to existing game.
                            newgame = false;
                            newsong = false;
                        }
                        transition = GAME;
                        sound_click = true;
                    }
                    if (mouse_over(menu_new.v, menu_new_sprite))
                    {
                        fadeout();
                        // Before any game has been played, New goes through the instruction
                        // screens first. clicked_new is remembered so that the second instruction
                        // screen then continues into play rather than back to the menu.
                        if (played_game == true)
                        {
                            transition = GAME;
                        }
                        else
                        {
                            transition = INSTRUCT1;
                        }
                        newgame = true;
                        newsong = true;
                        sound_click = true;
                        clicked_new = true;
                    }
                    else if (mouse_over(menu_instruct.v, menu_instruct_sprite))
                    {
                        fadeout();

                        transition = INSTRUCT1;

                        sound_click = true;
                    }
                    else if (mouse_over(menu_exit.v, menu_exit_sprite))
                    {
                        // Pending difficulty and timer settings are committed before the config is
                        // written, so the saved file holds them. In trial mode the marketplace is
                        // shown instead of exiting.
                        option_difficulty = option_difficulty_next;
                        option_timer = option_timer_next;

                        sound_click = true;
                        write_config();
                        if (Guide.IsTrialMode)
                            Guide.ShowMarketplace(PlayerIndex.One);
                        else
                            Exit();
                    }
                    else if (mouse_over(menu_credits.v, menu_credits_sprite))
                    {
                        fadeout();
                        transition = CREDITS;
                        sound_click = true;
                    }
                }
                else if (GameState == INSTRUCT1)
                {
                    // Any click on an instruction or credits screen advances; the pointer position
                    // is not checked.
                    fadeout();
                    transition = INSTRUCT2;
                    sound_click = true;
                }
                else if (GameState == INSTRUCT2)
                {
                    fadeout();
                    // Goes on to play only when no game has been played yet and New was clicked;
                    // in any other case the click returns to the menu.
                    if (!played_game && clicked_new)
                    {
                        transition = GAME;
                    }
                    else
                    {
                        transition = MENU;
                    }

                    sound_click = true;
                }
                else if (GameState == CREDITS)
                {
                    fadeout();
                    transition = MENU;
                    sound_click = true;
                }
                else if (GameState == GAME)
                {
                    // During play, each option box and the sprite showing its value trigger the
                    // same action; the first match in this chain wins.
                    if (mouse_over(box_newgame.v, box_newgame_sprite))
                    {
                        // Starts over at once, with no fade or transition.
                        New_Game(game_time);
                    }
                    else if (mouse_over(box_music.v, box_music_sprite) || mouse_over(box_music_onoff.v, box_off_sprite))
                    {
                        // Only the flag is flipped here; no cue is paused or resumed in this
                        // method.
                        if (option_music == true)
                        {
                            option_music = false;
                        }
                        else if (option_music == false)
                        {
                            option_music = true;
                        }

                        sound_click = true;
                    }
                    else if (mouse_over(box_sound.v, box_sound_sprite) || mouse_over(box_sound_onoff.v, box_off_sprite))
                    {
                        // Muting takes effect on the next Sound_Control pass, where raised flags
                        // are then cleared without playing.
                        if (option_sound == true)
                        {
                            option_sound = false;
                        }
                        else if (option_sound == false)
                        {
                            option_sound = true;
                        }

                        sound_click = true;
                    }
                    else if ((mouse_over(box_difficulty.v, box_difficulty_sprite) || mouse_over(box_numbers.v, box_10_sprite)) && !Guide.IsTrialMode)
                    {
                        // Cycles from 1 to 10 and wraps. It changes only the pending value,
                        // which takes effect when committed.
                        option_difficulty_next++;
                        if (option_difficulty_next > 10)
                        {
                            option_difficulty_next = 1;
                        }

                        sound_click = true;
                    }
                    else if ((mouse_over(box_height.v, box_height_sprite) || mouse_over(box_numbers2.v, box_10_sprite)) && !Guide.IsTrialMode)
                    {
                        // Unlike difficulty, height changes directly rather than through a pending
                        // value, cycling 1 to 7, so a click at 7 gives 1. Both height and
                        // difficulty ignore clicks in trial mode.
                        option_height++;
                        if (option_height > 7)
                        {
                            option_height = 1;
                        }

                        sound_click = true;
                    }
                    else if (mouse_over(box_timer.v, box_timer_sprite) || mouse_over(box_timer_onoff.v, box_off_sprite))
                    {
                        // Like difficulty, this flips only the pending value; the exit branch
                        // above copies it into option_timer.
                        if (option_timer_next == true)
                        {
                            option_timer_next = false;
                        }
                        else if (option_timer_next == false)
                        {
                            option_timer_next = true;
                        }

                        sound_click = true;
                    }
                    else if (mouse_over(box_menu.v, box_menu_sprite))
                    {
                        // Returning to the menu saves the config, resets the title bounce and
                        // background, and repositions the menu along with the fade.
                        blockhead_bounce.bouncepop_init();
                        write_config();
                        fadeout();
                        transition = MENU;
                        title_screen_bg();
                        move_menu();
                        sound_click = true;
                    }
                }
            }
            // Clearing the latch on release is what allows the next press to act.
            if (mouse_current.LeftButton == ButtonState.Released)
            {
                mouse_left = false;
            }
        }

        /// <summary>
        /// Applies one action per key press using the key_* latches: each latch is set when its key
        /// is first seen down and cleared when it is seen up. Left and Right instead set
        /// grabber.wantmove, which lasts while the key is held. Escape switches between menu and
        /// game, Space and Down drop the held block, and Up pauses or resumes the music.
        /// </summary>
        private void Keyboard_Input()
        {
            keyboard = Keyboard.GetState();

            if (keyboard.IsKeyDown(Keys.Escape) && key_esc == false)
            {
                key_esc = true;

                // From the menu, Escape acts like clicking resume, but it fades to the game even
                // with no game active; newgame and newsong then stay as they were.
                if (GameState == MENU)
                {
                    if (cue_bg != null && cue_bg.IsPaused)
                    {
                        cue_bg.Resume();
                    }
                    fadeout();
                    if (Game_Active == true)
                    {
                        //continue to existing game.
                        newgame = false;
                        newsong = false;
                    }
                    transition = GAME;
                }
                else if (GameState == GAME)
                {
                    // Music is paused on the way to the menu; the resume paths in both input
                    // handlers restart it.
                    if (cue_bg != null && cue_bg.IsPlaying)
                    {
                        cue_bg.Pause();
                    }
                    fadeout();
                    transition = MENU;
                    // Called here as in the menu box branch of Mouse_Input.
                    move_menu();

                }
            }
            else if (keyboard.IsKeyUp(Keys.Escape) && key_esc == true)
            {
                key_esc = false;
            }

            if (keyboard.IsKeyDown(Keys.Space) && key_space == false)
            {
                key_space = true;

                if (GameState == GAME)
                {
                    if (Game_Active == true)
                    {
                        // A block drops only when the grabber is still, holds a block and has '.'
                        // in the cell below it; otherwise the press does nothing.
                        if (grabber.dir == NONE) //Not moving
                        {
                            if (grabber.block > -1)
                            {
                                //drop from current status
                                if (grid[grabber.gy + 1, grabber.gx] == '.')
                                {
                                    // The held block takes the grabber's cell. Its pixel position
                                    // is the puzzle origin plus cell times tile size, so with
                                    // puzzle_x 100, gx 3 and tilesize_x 40, X is 220.
                                    block[grabber.block].gx = grabber.gx;
                                    block[grabber.block].gy = grabber.gy;
                                    block[grabber.block].v.X = puzzle_x + (block[grabber.block].gx * tilesize_x);
                                    block[grabber.block].v.Y = puzzle_y + (block[grabber.block].gy * tilesize_y);
                                    // grid and num are written together so the letter and the
                                    // block index for this cell agree; changecolor reads the index
                                    // back through num.
                                    grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                                    num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                                    // The placed block is marked unchecked with a zero count,
                                    // unlike a fresh block from newblock, which starts checked.
                                    block[grabber.block].is_checked = false;
                                    block[grabber.block].count = 0;
                                    // -1 means the grabber holds nothing.
                                    grabber.block = -1;
                                    //To get another block.
                                    if (next1.block >= 0)
                                    {
                                        // Status is reset only when a next block exists; with
                                        // next1.block negative, the grabber stays empty.
                                        grabber.status = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (keyboard.IsKeyUp(Keys.Space) && key_space == true)
            {
                key_space = false;
            }

            if (keyboard.IsKeyDown(Keys.Left) && key_left == false)
            {
                key_left = true;

                if (GameState == GAME)
                {
                    if (Game_Active == true)
                    {
                        // wantmove stays LEFT while the key is held and is cleared only on
                        // release.
                        grabber.wantmove = LEFT; //Move left on key hold.
                    }
                }
            }
            else if (keyboard.IsKeyUp(Keys.Left) && key_left == true)
            {
                key_left = false;
                // Clears only a LEFT request, so releasing Left while a later-pressed Right is
                // still held keeps the move to the right.
                if (grabber.wantmove == LEFT)
                {
                    grabber.wantmove = NONE;
                }
            }

            if (keyboard.IsKeyDown(Keys.Right) && key_right == false)
            {
                key_right = true;

                if (GameState == GAME)
                {
                    if (Game_Active == true)
                    {
                        grabber.wantmove = RIGHT;
                    }
                }
            }
            else if (keyboard.IsKeyUp(Keys.Right) && key_right == true)
            {
                key_right = false;
                // Mirrors the Left release: a LEFT request made since then is left alone.
                if (grabber.wantmove == RIGHT)
                {
                    grabber.wantmove = NONE;
                }
            }

            if (keyboard.IsKeyDown(Keys.Up) && key_up == false)
            {
                key_up = true;
                if (GameState == GAME)
                {
                    // The cue_bg null check skips the toggle when no background track exists.
                    if (Game_Active == true && cue_bg != null)
                    {
                        // Up toggles pause on the background music during play; with music
                        // off there is no track.
                        if (!cue_bg.IsPaused)
                        {
                            cue_bg.Pause();
                        }
                        else
                        {
                            cue_bg.Resume();
                        }
                        // music_paused mirrors the cue's state after the toggle.
                        music_paused = cue_bg.IsPaused;
                    }
                }
            }
            else if (keyboard.IsKeyUp(Keys.Up) && key_up == true)
            {
                key_up = false;
            }

            if (keyboard.IsKeyDown(Keys.Down) && key_down == false)
            {
                key_down = true;
                if (GameState == GAME)
                {
                    if (Game_Active == true)
                    {
                        // Down performs the same drop as Space, under the same conditions.
                        if (grabber.dir == NONE) //Not moving
                        {
                            if (grabber.block > -1)
                            {
                                //drop from current status
                                if (grid[grabber.gy + 1, grabber.gx] == '.')
                                {
                                    block[grabber.block].gx = grabber.gx;
                                    block[grabber.block].gy = grabber.gy;
                                    block[grabber.block].v.X = puzzle_x + (block[grabber.block].gx * tilesize_x);
                                    block[grabber.block].v.Y = puzzle_y + (block[grabber.block].gy * tilesize_y);
                                    grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                                    num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                                    block[grabber.block].is_checked = false;
                                    block[grabber.block].count = 0;
                                    grabber.block = -1;
                                    //To get another block.
                                    if (next1.block >= 0)
                                    {
                                        grabber.status = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (keyboard.IsKeyUp(Keys.Down) && key_down == true)
            {
                // Releasing Down clears its latch so the next press can drop again.
                key_down = false;
            }
        }
    }
}
