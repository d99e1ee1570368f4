/*
 * Reads the gamepads and turns their buttons and sticks into game actions. These include moving
 * through the main menu and the in-game options panel, changing settings, switching screens, and
 * steering or dropping the grabber's block. Controller_Input first picks one active pad and copies
 * its state into controller1. It then runs a fixed series of blocks for the left stick, Back,
 * Start, the d-pad, A, B and Y. Most buttons are edge-triggered through button1_* flags that are
 * set on press and cleared on release, so an action fires once per press rather than on every call
 * while held. Screen changes are requested by calling fadeout() and setting transition; GameState
 * itself is not assigned here.
 */
using System;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;

namespace Blockhead
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Relies on being called again and again: current_controller and the button1_* and
        /// left_stick1_* flags keep their values between calls, and a press is recognised only when
        /// its flag shows the button was up on an earlier call. Several blocks write the same
        /// fields in one pass: grabber.wantmove, menu_selection and options_selection. The order of
        /// the blocks below therefore decides which write wins.
        /// </summary>
        private void Controller_Input() {
            // Index 0 to 3 matches PlayerIndex.One to Four. current_controller uses the same
            // numbering later, including in the marketplace call under menu item 3.
            GamePadState[] controllers = new GamePadState[4];
            controllers[0] = GamePad.GetState(PlayerIndex.One);
            controllers[1] = GamePad.GetState(PlayerIndex.Two);
            controllers[2] = GamePad.GetState(PlayerIndex.Three);
            controllers[3] = GamePad.GetState(PlayerIndex.Four);

            // Scanning from the fourth pad down to the first means the lowest-numbered pad with
            // any activity is reached last and wins. Example: if pads two and four both have a
            // button held, i = 3 sets current_controller to 3, then i = 1 overwrites it with 1. If
            // no pad shows activity, current_controller keeps the value it held from the previous
            // call.
            for (int i = 3; i >= 0; i--)
            {
                // Disconnected pads are skipped during the scan, so a pad that was current keeps
                // its index after being unplugged until another connected pad shows activity.
                if (controllers[i].IsConnected)
                {
                    // Activity means any face, shoulder, d-pad, Start or Back button pressed, any
                    // stick axis past 0.25 in either direction, or either trigger above 0.25. The
                    // 0.25 threshold applies only to choosing the pad. The stick handling further
                    // down compares against zero.
                    if (controllers[i].Buttons.A == ButtonState.Pressed || 
                        controllers[i].Buttons.X == ButtonState.Pressed || 
                        controllers[i].Buttons.B == ButtonState.Pressed || 
                        controllers[i].Buttons.Y == ButtonState.Pressed || 
                        controllers[i].Buttons.LeftShoulder == ButtonState.Pressed ||
                        controllers[i].Buttons.RightShoulder == ButtonState.Pressed ||
                        controllers[i].DPad.Down == ButtonState.Pressed ||
                        controllers[i].DPad.Up == ButtonState.Pressed ||
                        controllers[i].DPad.Left == ButtonState.Pressed ||
                        controllers[i].DPad.Right == ButtonState.Pressed || 
                        Math.Abs(controllers[i].ThumbSticks.Left.X) > 0.25f ||
                        Math.Abs(controllers[i].ThumbSticks.Left.Y) > 0.25f ||
                        Math.Abs(controllers[i].ThumbSticks.Right.X) > 0.25f ||
                        Math.Abs(controllers[i].ThumbSticks.Right.Y) > 0.25f ||
                        controllers[i].Triggers.Right > 0.25f ||
                        controllers[i].Triggers.Left > 0.25f ||
                        controllers[i].Buttons.Start == ButtonState.Pressed ||
                        controllers[i].Buttons.Back == ButtonState.Pressed
                        ) {
                        // Only the pad index is remembered here; its state is copied into
                        // controller1 once the scan is finished.
                        current_controller = i;
                    }
                }
            }
            // From here on all input comes from this one pad, and the other three are ignored for
            // the rest of the call.
            controller1 = controllers[current_controller];


            // The stick sets wantmove on every frame, with no latch and no dead zone. The d-pad
            // blocks further down run afterwards and can overwrite this value in the same frame. A
            // centred stick leaves alone the move of a held arrow key.
            if (controller1.ThumbSticks.Left.X < 0)
            {
                // This guard (game state GAME, a game active, options panel closed) wraps every
                // stick and d-pad write in this method that sets a grabber direction. The release
                // handlers further down clear the direction without it.
                if (GameState == GAME && Game_Active && !display_options)
                {
                    grabber.wantmove = LEFT;
                }

            }
            else if (controller1.ThumbSticks.Left.X > 0)
            {
                if (GameState == GAME && Game_Active && !display_options)
                {
                    grabber.wantmove = RIGHT;
                }
            }
            else if (controller1.ThumbSticks.Left.X == 0 && !key_left && !key_right)
            {
                if (GameState == GAME && Game_Active && !display_options)
                {
                    grabber.wantmove = NONE;
                }
            }

            // The left stick's vertical axis works as a second up/down control for the menu and
            // options panel. left_stick1_up latches on the first call past zero, so the selection
            // moves one step per push. The latch is released by pushing the other way or by the
            // axis returning to exactly 0. Any positive value counts, with no dead zone.
            if ((controller1.ThumbSticks.Left.Y > 0) && !left_stick1_up)
            {
                left_stick1_up = true;
                left_stick1_down = false;
                // Menu items run 0 to 4 and wrap. Item 0 is skipped while Game_Active is false:
                // from item 1, moving up gives 0, which is then replaced by 4.
                if (GameState == MENU)
                {
                    menu_selection--;
                    if (menu_selection < 0)
                    {
                        menu_selection = 4;
                    }
                    if (menu_selection == 0 && !Game_Active)
                    {
                        menu_selection = 4;
                    }
                }
                else if (GameState == GAME && display_options)
                {
                    // Options rows run 0 to 6 and wrap, so up from 0 goes to 6. This applies only
                    // while the panel is shown in GAME state; on INSTRUCT1, INSTRUCT2 or CREDITS
                    // the stick changes nothing.
                    options_selection--;
                    if (options_selection < 0)
                    {
                        options_selection = 6;
                    }
                }
            }
            // Mirror of the up handler. Down sets its own latch and clears the up latch, so
            // flicking straight from up to down is recognised at once without the axis passing
            // through 0.
            if ((controller1.ThumbSticks.Left.Y < 0) && !left_stick1_down)
            {
                left_stick1_down = true;
                left_stick1_up = false;
                if (GameState == MENU)
                {
                    menu_selection++;
                    if (menu_selection > 4)
                    {
                        menu_selection = 0;
                    }
                    // Down from 4 wraps to 0, and with no active game that becomes 1, so moving
                    // down cannot land on item 0 while Game_Active is false.
                    if (menu_selection == 0 && !Game_Active)
                    {
                        menu_selection = 1;
                    }
                }
                else if (GameState == GAME && display_options)
                {
                    options_selection++;
                    if (options_selection > 6)
                    {
                        options_selection = 0;
                    }
                }
            }
            // The latches are cleared only on an exact 0. A stick that settles at a small nonzero
            // value in the same direction stays latched and will not step again until it reaches
            // zero or is pushed the other way.
            if (controller1.ThumbSticks.Left.Y == 0 && (left_stick1_down || left_stick1_up))
            {
                left_stick1_down = false;
                left_stick1_up = false;
            }


            // Back is tracked for press and release but triggers no action in this method.
            if (controller1.Buttons.Back == ButtonState.Pressed && !button1_back)
            {
                button1_back = true;
            }
            if (controller1.Buttons.Back == ButtonState.Released && button1_back)
            {
                button1_back = false;
            }

            // Start toggles between the menu and the game. From MENU it resumes cue_bg if it is
            // paused, and it keeps the current game only when Game_Active is true. With no active
            // game, newgame and newsong keep the values they already had. From GAME it pauses the
            // music and returns to the menu, even while the options panel is shown. Unlike the A
            // handler, Start raises no sound_click.
            if (controller1.Buttons.Start == ButtonState.Pressed && !button1_start)
            {
                button1_start = true;
                if (GameState == MENU)
                {
                    if (cue_bg != null && cue_bg.IsPaused)
                    {
                        cue_bg.Resume();
                    }
                    fadeout();
                    if (Game_Active == true)
                    {
                        newgame = false;
                        newsong = false;
                    }
                    transition = GAME;
                }
                else if (GameState == GAME)
                {
                    // Music is paused only if cue_bg is currently playing, and the MENU branch
                    // resumes it only if it is paused, so a null or stopped cue is left alone in
                    // both directions.
                    if (cue_bg != null && cue_bg.IsPlaying)
                    {
                        cue_bg.Pause();
                    }
                    fadeout();
                    // move_menu() runs after transition is set. B's return to the menu does the
                    // same, and it also resets menu_selection to 0, which Start does not.
                    transition = MENU;
                    move_menu();
                }
            }
            if (controller1.Buttons.Start == ButtonState.Released && button1_start)
            {
                button1_start = false;
            }

            // D-pad up repeats the stick-up logic for the menu and options using its own
            // button1_up flag. A stick push and a d-pad press on the same call therefore each move
            // the selection one step.
            if (controller1.DPad.Up == ButtonState.Pressed && !button1_up)
            {
                button1_up = true;
                if (GameState == MENU)
                {
                    menu_selection--;
                    if (menu_selection < 0)
                    {
                        menu_selection = 4;
                    }
                    if (menu_selection == 0 && !Game_Active)
                    {
                        menu_selection = 4;
                    }
                }
                else if (GameState == GAME && display_options)
                {
                    options_selection--;
                    if (options_selection < 0)
                    {
                        options_selection = 6;
                    }
                }
            }
            if (controller1.DPad.Up == ButtonState.Released && button1_up)
            {
                button1_up = false;
            }

            // In menus, d-pad down moves the selection like stick-down. During play with the
            // options panel closed it drops the held block instead, and options_selection is
            // untouched.
            if (controller1.DPad.Down == ButtonState.Pressed && !button1_down)
            {
                button1_down = true;
                if (GameState == MENU)
                {
                    menu_selection++;
                    if (menu_selection > 4)
                    {
                        menu_selection = 0;
                    }
                    if (menu_selection == 0 && !Game_Active)
                    {
                        menu_selection = 1;
                    }
                }
                else if (GameState == GAME && Game_Active && !display_options)
                {
                    // A drop needs three things: the grabber must be stationary (dir NONE), it
                    // must hold a block (index above -1), and the cell directly below it in grid
                    // must be '.'. The check reads row grabber.gy + 1, so the grabber must sit
                    // above the last row of grid for that index to be valid. The A button runs an
                    // identical drop.
                    if (grabber.dir == NONE && grabber.block > -1 && grid[grabber.gy + 1, grabber.gx] == '.')
                    {
                        // The block takes the grabber's own grid cell, not the cell below it. The
                        // cell below only has to be empty for the drop to go ahead.
                        block[grabber.block].gx = grabber.gx;
                        block[grabber.block].gy = grabber.gy;
                        // Screen position is derived from the grid cell. For example, with
                        // puzzle_x 100, tilesize_x 32 and gx 3, the block is placed at X = 100 + 3
                        // * 32 = 196. Y follows the same rule using puzzle_y, tilesize_y and gy.
                        block[grabber.block].v.X = puzzle_x + block[grabber.block].gx * tilesize_x;
                        block[grabber.block].v.Y = puzzle_y + block[grabber.block].gy * tilesize_y;
                        // grid receives the block's color as a character and num receives its
                        // block index at the same cell, so the two arrays describe the same
                        // placement. is_checked and count on the block are reset when it lands.
                        grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                        num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                        block[grabber.block].is_checked = false;
                        block[grabber.block].count = 0;
                        // Setting grabber.block to -1 makes the drop guard fail on the next press,
                        // so one press places at most one block. grabber.status is reset to 0 only
                        // when next1 holds a block (index 0 or more); otherwise status is left
                        // unchanged.
                        grabber.block = -1;
                        if (next1.block >= 0)
                        {
                            grabber.status = 0;
                        }
                    }
                }
                else if (GameState == GAME && display_options)
                {
                    options_selection++;
                    if (options_selection > 6)
                    {
                        options_selection = 0;
                    }
                }
            }
            if (controller1.DPad.Down == ButtonState.Released && button1_down)
            {
                button1_down = false;
            }

            // The Left handler is split. The options change is edge-triggered by button1_left, but
            // the grabber move further down is set on every call while the button is held.
            if (controller1.DPad.Left == ButtonState.Pressed)
            {
                if (!button1_left)
                {
                    button1_left = true;
                    if (GameState == GAME && display_options)
                    {
                        // Rows 1 and 2 toggle sound and music, so Left and Right flip them the
                        // same way. Each change swaps the matching expander sprite and raises
                        // sound_click.
                        if (options_selection == 1)
                        {
                            if (option_sound)
                            {
                                option_sound = false;
                                options_sound_expander.change_sprite(options_sound_off_sprite);
                            }
                            else
                            {
                                option_sound = true;
                                options_sound_expander.change_sprite(options_sound_on_sprite);
                            }
                            sound_click = true;
                        }
                        else if (options_selection == 2)
                        {
                            if (option_music)
                            {
                                option_music = false;
                                options_music_expander.change_sprite(options_music_off_sprite);
                            }
                            else
                            {
                                option_music = true;
                                options_music_expander.change_sprite(options_music_on_sprite);
                            }
                            sound_click = true;
                        }
                        else if (options_selection == 3 && !Guide.IsTrialMode)
                        {
                            // Left lowers the pending difficulty and stops at 1. The value is
                            // changed, the matching sprite is set, and the click sound plays only
                            // if the value actually moved. A value of 10 shows the 10
                            // sprite.
                            if (option_difficulty_next > 1)
                            {
                                option_difficulty_next--;
                                if (option_difficulty_next == 1)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_1_sprite);
                                }
                                else if (option_difficulty_next == 2)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_2_sprite);
                                }
                                else if (option_difficulty_next == 3)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_3_sprite);
                                }
                                else if (option_difficulty_next == 4)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_4_sprite);
                                }
                                else if (option_difficulty_next == 5)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_5_sprite);
                                }
                                else if (option_difficulty_next == 6)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_6_sprite);
                                }
                                else if (option_difficulty_next == 7)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_7_sprite);
                                }
                                else if (option_difficulty_next == 8)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_8_sprite);
                                }
                                else if (option_difficulty_next == 9)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_9_sprite);
                                }
                                else if (option_difficulty_next == 10)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_10_sprite);
                                }
                                sound_click = true;
                            }
                        }
                        else if (options_selection == 4 && !Guide.IsTrialMode)
                        {
                            // Height covers 1 to 7 across the Left, Right and A handlers, but here
                            // it stops at 1. After the decrement the value can only be 1 to 6,
                            // which is why there is no branch for 7. Like difficulty, height
                            // cannot be changed in trial mode.
                            if (option_height > 1)
                            {
                                option_height--;
                                sound_click = true;
                                if (option_height == 1)
                                {
                                    options_height_expander.change_sprite(options_height_1_sprite);
                                }
                                else if (option_height == 2)
                                {
                                    options_height_expander.change_sprite(options_height_2_sprite);
                                }
                                else if (option_height == 3)
                                {
                                    options_height_expander.change_sprite(options_height_3_sprite);
                                }
                                else if (option_height == 4)
                                {
                                    options_height_expander.change_sprite(options_height_4_sprite);
                                }
                                else if (option_height == 5)
                                {
                                    options_height_expander.change_sprite(options_height_5_sprite);
                                }
                                else if (option_height == 6)
                                {
                                    options_height_expander.change_sprite(options_height_6_sprite);
                                }
                            }
                        }
                        else if (options_selection == 5)
                        {
                            // Row 5 edits option_timer_next, a pending value. In this method the
                            // live option_timer is copied from it only when menu item 3 is chosen.
                            if (option_timer_next)
                            {
                                option_timer_next = false;
                                options_timer_expander.change_sprite(options_timer_off_sprite);
                            }
                            else
                            {
                                option_timer_next = true;
                                options_timer_expander.change_sprite(options_timer_on_sprite);
                            }
                            sound_click = true;
                        }

                    }
                }
                // Because this sits outside the button1_left check, holding Left keeps wantmove at
                // LEFT on each call, not just on the first.
                if (GameState == GAME && Game_Active && !display_options)
                {
                    grabber.wantmove = LEFT;
                }
            }
            // On release, wantmove is cleared only if it is still LEFT, so releasing Left after
            // Right has already set RIGHT does not cancel that move. button1_left gates the clear,
            // so it happens once, on the first released call after a press.
            if (controller1.DPad.Left == ButtonState.Released)
            {
                if (button1_left)
                {
                    button1_left = false;
                    if (grabber.wantmove == LEFT)
                    {
                        grabber.wantmove = NONE;
                    }
                }
            }

            // Right mirrors Left. The toggles behave identically, difficulty rises and stops at
            // 10, height rises and stops at 7, and holding the button keeps wantmove at RIGHT.
            if (controller1.DPad.Right == ButtonState.Pressed)
            {
                if (!button1_right)
                {
                    button1_right = true;
                    if (GameState == GAME && display_options)
                    {
                        if (options_selection == 1)
                        {
                            if (option_sound)
                            {
                                option_sound = false;
                                options_sound_expander.change_sprite(options_sound_off_sprite);
                            }
                            else
                            {
                                option_sound = true;
                                options_sound_expander.change_sprite(options_sound_on_sprite);
                            }
                            sound_click = true;
                        }
                        else if (options_selection == 2)
                        {
                            if (option_music)
                            {
                                option_music = false;
                                options_music_expander.change_sprite(options_music_off_sprite);
                            }
                            else
                            {
                                option_music = true;
                                options_music_expander.change_sprite(options_music_on_sprite);
                            }
                            sound_click = true;
                        }
                        else if (options_selection == 3 && !Guide.IsTrialMode)
                        {
                            // Right raises the pending difficulty and stops at 10. Nothing
                            // happens, including no sound, once the cap is reached.
                            if (option_difficulty_next < 10)
                            {
                                option_difficulty_next++;
                                if (option_difficulty_next == 1)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_1_sprite);
                                }
                                else if (option_difficulty_next == 2)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_2_sprite);
                                }
                                else if (option_difficulty_next == 3)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_3_sprite);
                                }
                                else if (option_difficulty_next == 4)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_4_sprite);
                                }
                                else if (option_difficulty_next == 5)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_5_sprite);
                                }
                                else if (option_difficulty_next == 6)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_6_sprite);
                                }
                                else if (option_difficulty_next == 7)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_7_sprite);
                                }
                                else if (option_difficulty_next == 8)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_8_sprite);
                                }
                                else if (option_difficulty_next == 9)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_9_sprite);
                                }
                                else if (option_difficulty_next == 10)
                                {
                                    options_difficulty_expander.change_sprite(options_difficulty_10_sprite);
                                }
                                sound_click = true;
                            }
                        }
                        else if (options_selection == 4 && !Guide.IsTrialMode)
                        {
                            // Height stops at 7 here. After the increment the value is 2 to 7,
                            // hence no branch for 1, and the click is raised only when the value
                            // actually changed.
                            if (option_height < 7)
                            {
                                option_height++;
                                if (option_height == 2)
                                {
                                    options_height_expander.change_sprite(options_height_2_sprite);
                                }
                                else if (option_height == 3)
                                {
                                    options_height_expander.change_sprite(options_height_3_sprite);
                                }
                                else if (option_height == 4)
                                {
                                    options_height_expander.change_sprite(options_height_4_sprite);
                                }
                                else if (option_height == 5)
                                {
                                    options_height_expander.change_sprite(options_height_5_sprite);
                                }
                                else if (option_height == 6)
                                {
                                    options_height_expander.change_sprite(options_height_6_sprite);
                                }
                                else if (option_height == 7)
                                {
                                    options_height_expander.change_sprite(options_height_7_sprite);
                                }
                                sound_click = true;
                            }
                        }
                        else if (options_selection == 5)
                        {
                            if (option_timer_next)
                            {
                                option_timer_next = false;
                                options_timer_expander.change_sprite(options_timer_off_sprite);
                            }
                            else
                            {
                                option_timer_next = true;
                                options_timer_expander.change_sprite(options_timer_on_sprite);
                            }
                            sound_click = true;
                        }

                    }
                }
                if (GameState == GAME && Game_Active && !display_options)
                {
                    grabber.wantmove = RIGHT;
                }
            }
            // Same release rule as Left: only a direction that is still RIGHT is cancelled.
            if (controller1.DPad.Right == ButtonState.Released)
            {
                if (button1_right)
                {
                    button1_right = false;
                    if (grabber.wantmove == RIGHT)
                    {
                        grabber.wantmove = NONE;
                    }
                }
            }

            // A is the confirm button. In MENU it acts on menu_selection, and on INSTRUCT1,
            // INSTRUCT2 and CREDITS it advances the screen. In GAME it either drops the held
            // block, starts a new game when none is active, or applies the highlighted options
            // row.
            if (controller1.Buttons.A == ButtonState.Pressed && !button1_a)
            {
                button1_a = true;
                if (GameState == MENU)
                {
                    // Item 0 resumes the current game the same way Start does from MENU, and also
                    // raises sound_click.
                    if (menu_selection == 0)
                    {
                        if (cue_bg != null && cue_bg.IsPaused)
                        {
                            cue_bg.Resume();
                        }
                        fadeout();
                        if (Game_Active == true)
                        {
                            newgame = false;
                            newsong = false;
                        }
                        transition = GAME;
                        sound_click = true;
                    }
                    else if (menu_selection == 1)
                    {
                        // New game sends a player who has not played yet (played_game false)
                        // through INSTRUCT1 first. clicked_new is set so that INSTRUCT2 later
                        // continues into GAME instead of returning to MENU. newgame and newsong
                        // are set true in both cases.
                        fadeout();
                        if (played_game)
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
                    else if (menu_selection == 2)
                    {
                        fadeout();
                        transition = INSTRUCT1;
                        sound_click = true;
                    }
                    else if (menu_selection == 3)
                    {
                        // Item 3 first commits the pending difficulty and timer values and writes
                        // the config, then leaves. Outside trial mode it exits at once. In trial
                        // mode it opens the marketplace for the pad currently in control, or exits
                        // when CanPlayerBuyGame returns false for that player.
                        option_difficulty = option_difficulty_next;
                        option_timer = option_timer_next;
                        sound_click = true;
                        write_config();
                        if (Guide.IsTrialMode)
                        {
                            // Each current_controller value from 0 to 3 selects the matching
                            // PlayerIndex, One to Four, so the purchase prompt goes to the pad
                            // that pressed A.
                            if (current_controller == 0)
                            {
                                if (CanPlayerBuyGame(PlayerIndex.One))
                                {
                                    Guide.ShowMarketplace(PlayerIndex.One);
                                }
                                else
                                {
                                    Exit();
                                }
                            }
                            if (current_controller == 1)
                            {
                                if (CanPlayerBuyGame(PlayerIndex.Two))
                                {
                                    Guide.ShowMarketplace(PlayerIndex.Two);
                                }
                                else
                                {
                                    Exit();
                                }
                            }
                            if (current_controller == 2)
                            {
                                if (CanPlayerBuyGame(PlayerIndex.Three))
                                {
                                    Guide.ShowMarketplace(PlayerIndex.Three);
                                }
                                else
                                {
                                    Exit();
                                }
                            }
                            if (current_controller == 3)
                            {
                                if (CanPlayerBuyGame(PlayerIndex.Four))
                                {
                                    Guide.ShowMarketplace(PlayerIndex.Four);
                                }
                                else
                                {
                                    Exit();
                                }
                            }
                        }
                        else
                        {
                            Exit();
                        }
                    }
                    else if (menu_selection == 4)
                    {
                        fadeout();
                        transition = CREDITS;
                        sound_click = true;
                    }
                }
                else if (GameState == INSTRUCT1)
                {
                    // The instruction and credits screens advance on A, and B runs the same three
                    // branches with the same results.
                    fadeout();
                    transition = INSTRUCT2;
                    sound_click = true;
                }
                else if (GameState == INSTRUCT2)
                {
                    fadeout();
                    // INSTRUCT2 continues to GAME only when no game has been played and
                    // clicked_new is set, which is the first-run path begun by New game. Otherwise
                    // it returns to MENU.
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
                else if (GameState == GAME && Game_Active && !display_options)
                {
                    // Same drop as the d-pad down handler. The two paths are separate copies, so a
                    // change to one does not reach the other.
                    if (grabber.dir == NONE && grabber.block > -1 && grid[grabber.gy + 1, grabber.gx] == '.')
                    {
                        block[grabber.block].gx = grabber.gx;
                        block[grabber.block].gy = grabber.gy;
                        block[grabber.block].v.X = puzzle_x + block[grabber.block].gx * tilesize_x;
                        block[grabber.block].v.Y = puzzle_y + block[grabber.block].gy * tilesize_y;
                        grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                        num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                        block[grabber.block].is_checked = false;
                        block[grabber.block].count = 0;
                        grabber.block = -1;
                        if (next1.block >= 0)
                        {
                            grabber.status = 0;
                        }
                    }
                }
                else if (GameState == GAME && !display_options && !Game_Active)
                {
                    // With no active game and the options panel closed, A starts a new game
                    // directly and goes straight to GAME, without the instruction screens that the
                    // menu's New game may show first.
                    fadeout();
                    transition = GAME;
                    newgame = true;
                    newsong = true;
                    sound_click = true;
                    clicked_new = true;
                }
                else if (GameState == GAME && display_options)
                {
                    // Row 0 of the options panel also starts a new game. The check for row 1 that
                    // follows is a separate if rather than else-if. Because options_selection
                    // holds a single value, only one branch acts.
                    if (options_selection == 0)
                    {
                        fadeout();
                        transition = GAME;
                        newgame = true;
                        newsong = true;
                        sound_click = true;
                        clicked_new = true;
                    }
                    if (options_selection == 1)
                    {
                        if (option_sound)
                        {
                            option_sound = false;
                            options_sound_expander.change_sprite(options_sound_off_sprite);
                        }
                        else
                        {
                            option_sound = true;
                            options_sound_expander.change_sprite(options_sound_on_sprite);
                        }
                        sound_click = true;
                    }
                    else if (options_selection == 2)
                    {
                        if (option_music)
                        {
                            option_music = false;
                            options_music_expander.change_sprite(options_music_off_sprite);
                        }
                        else
                        {
                            option_music = true;
                            options_music_expander.change_sprite(options_music_on_sprite);
                        }
                        sound_click = true;
                    }
                    else if (options_selection == 3 && !Guide.IsTrialMode)
                    {
                        // A cycles the pending difficulty. Going past 10 wraps back to 1.
                        option_difficulty_next++;
                        if (option_difficulty_next > 10)
                        {
                            option_difficulty_next = 1;
                        }
                        if (option_difficulty_next == 1)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_1_sprite);
                        }
                        else if (option_difficulty_next == 2)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_2_sprite);
                        }
                        else if (option_difficulty_next == 3)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_3_sprite);
                        }
                        else if (option_difficulty_next == 4)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_4_sprite);
                        }
                        else if (option_difficulty_next == 5)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_5_sprite);
                        }
                        else if (option_difficulty_next == 6)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_6_sprite);
                        }
                        else if (option_difficulty_next == 7)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_7_sprite);
                        }
                        else if (option_difficulty_next == 8)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_8_sprite);
                        }
                        else if (option_difficulty_next == 9)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_9_sprite);
                        }
                        else if (option_difficulty_next == 10)
                        {
                            options_difficulty_expander.change_sprite(options_difficulty_10_sprite);
                        }
                        sound_click = true;
                    }
                    else if (options_selection == 4 && !Guide.IsTrialMode)
                    {
                        // A cycles height through 1 to 7, so pressing it at 7 wraps to 1. All
                        // seven values can occur here, so each has a sprite branch.
                        option_height++;
                        if (option_height > 7)
                        {
                            option_height = 1;
                        }
                        if (option_height == 1)
                        {
                            options_height_expander.change_sprite(options_height_1_sprite);
                        }
                        else if (option_height == 2)
                        {
                            options_height_expander.change_sprite(options_height_2_sprite);
                        }
                        else if (option_height == 3)
                        {
                            options_height_expander.change_sprite(options_height_3_sprite);
                        }
                        else if (option_height == 4)
                        {
                            options_height_expander.change_sprite(options_height_4_sprite);
                        }
                        else if (option_height == 5)
                        {
                            options_height_expander.change_sprite(options_height_5_sprite);
                        }
                        else if (option_height == 6)
                        {
                            options_height_expander.change_sprite(options_height_6_sprite);
                        }
                        else if (option_height == 7)
                        {
                            options_height_expander.change_sprite(options_height_7_sprite);
                        }
                        sound_click = true;
                    }
                    else if (options_selection == 5)
                    {
                        if (option_timer_next)
                        {
                            option_timer_next = false;
                            options_timer_expander.change_sprite(options_timer_off_sprite);
                        }
                        else
                        {
                            option_timer_next = true;
                            options_timer_expander.change_sprite(options_timer_on_sprite);
                        }
                        sound_click = true;
                    }
                    else if (options_selection == 6)
                    {
                        // Row 6 returns to the menu. It calls bouncepop_init, write_config,
                        // title_screen_bg and move_menu around the switch to MENU. Unlike menu
                        // item 3, it does not copy option_difficulty_next or option_timer_next
                        // into the live option_difficulty and option_timer.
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
            if (controller1.Buttons.A == ButtonState.Released && button1_a)
            {
                button1_a = false;
            }

            // B is the back button. It resumes from MENU like Start (without a click), advances
            // the instruction and credits screens like A, leaves play for the menu, or closes the
            // options panel.
            if (controller1.Buttons.B == ButtonState.Pressed && !button1_b)
            {
                button1_b = true;
                if (GameState == MENU)
                {
                    if (cue_bg != null && cue_bg.IsPaused)
                    {
                        cue_bg.Resume();
                    }
                    fadeout();
                    if (Game_Active == true)
                    {
                        newgame = false;
                        newsong = false;
                    }
                    transition = GAME;
                }
                else if (GameState == INSTRUCT1)
                {
                    fadeout();
                    transition = INSTRUCT2;
                    sound_click = true;
                }
                else if (GameState == INSTRUCT2)
                {
                    fadeout();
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
                else if (GameState == GAME && !display_options)
                {
                    // Leaving play with B pauses the music and points menu_selection at item 0, so
                    // pressing A straight away resumes the game. This branch does not check
                    // Game_Active.
                    if (cue_bg != null && cue_bg.IsPlaying)
                    {
                        cue_bg.Pause();
                    }
                    fadeout();
                    transition = MENU;
                    move_menu();
                    menu_selection = 0;
                }
                else if (GameState == GAME && display_options)
                {
                    // Closing resets options_fade and then calls init with 192 and 0, the reverse
                    // of the 0 and 192 used when Y opens the panel. The third argument, 24, is the
                    // same in both.
                    display_options = false;
                    options_fade.reset();
                    options_fade.init(192, 0, 24);
                }
            }
            if (controller1.Buttons.B == ButtonState.Released && button1_b)
            {
                button1_b = false;
            }

            // Y toggles the options panel in GAME state whether or not a game is active, and does
            // nothing on other screens. Opening calls options_fade.init without a reset, while
            // closing calls reset first.
            if (controller1.Buttons.Y == ButtonState.Pressed && !button1_y)
            {
                button1_y = true;
                if (GameState == GAME && !display_options)
                {
                    display_options = true;
                    options_fade.init(0, 192, 24);
                }
                else if (GameState == GAME && display_options)
                {
                    display_options = false;
                    options_fade.reset();
                    options_fade.init(192, 0, 24);
                }
            }
            if (controller1.Buttons.Y == ButtonState.Released && button1_y)
            {
                button1_y = false;
            }
        }
    }
}
