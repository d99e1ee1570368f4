/*
 * Runs the per-frame logic for the main menu and options highlight animations, a fixed pool of
 * particle effects, screen fades between game states, music cue selection, intro lightning, and
 * loading and saving of option settings. Menu_Control and Options_Control compare a selection
 * index with each item's expander, so focus moving from one item to another starts an expand on
 * one and a deflate on the other. Fade_Control acts when a fade finishes: with no pending
 * transition it chains INTRO into MENU, and otherwise it commits the pending GameState and fades
 * back in. Music_Control reads GameState, passed_intro, newsong and music_paused to decide which
 * cue plays. read_config and write_config copy option fields to and from foo_config around the
 * save device's Load and Save callbacks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EasyStorage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Blockhead
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Returns false when no gamer is signed in on that controller index; otherwise returns the
        /// signed-in gamer's purchase-content privilege.
        /// </summary>
        public static bool CanPlayerBuyGame(PlayerIndex player)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            if (gamer == null) { return false; }
            return gamer.Privileges.AllowPurchaseContent;
        }

        /// <summary>
        /// Menu item indices run 0 to 4, and 0 is only animated while a game is active. For each
        /// index, an item that just gained the selection starts expanding once, and an item that
        /// lost it while still expanded stops and deflates from the same sprite.
        /// </summary>
        private void Menu_Control()
        {
            // With no active game, index 0 cannot be highlighted, so a selection of 0 is moved to
            // 1 before any expander is checked.
            if (menu_selection == 0 && !Game_Active)
            {
                menu_selection = 1;
            }
            if (Game_Active)
            {
                // The expand_running test makes expand_begin fire only on the first frame of focus
                // instead of restarting the animation every frame.
                if (menu_selection == 0 && !menu_resume_expander.expand_running)
                {
                    menu_resume_expander.expand_begin(menu_resume_sprite);
                }
                else if (menu_selection != 0 && menu_resume_expander.expand_running)
                {
                    // expand_end is called before deflate_begin so the item stops growing before
                    // it starts shrinking back.
                    menu_resume_expander.expand_end();
                    menu_resume_expander.deflate_begin(menu_resume_sprite);
                }
            }
            if (menu_selection == 1 && !menu_new_expander.expand_running)
            {
                menu_new_expander.expand_begin(menu_new_sprite);
            }
            else if (menu_selection != 1 && menu_new_expander.expand_running)
            {
                menu_new_expander.expand_end();
                menu_new_expander.deflate_begin(menu_new_sprite);
            }
            if (menu_selection == 2 && !menu_instruct_expander.expand_running)
            {
                menu_instruct_expander.expand_begin(menu_instruct_sprite);
            }
            else if (menu_selection != 2 && menu_instruct_expander.expand_running)
            {
                menu_instruct_expander.expand_end();
                menu_instruct_expander.deflate_begin(menu_instruct_sprite);
            }
            if (menu_selection == 3 && !menu_exit_expander.expand_running)
            {
                menu_exit_expander.expand_begin(menu_exit_sprite);
            }
            else if (menu_selection != 3 && menu_exit_expander.expand_running)
            {
                menu_exit_expander.expand_end();
                menu_exit_expander.deflate_begin(menu_exit_sprite);
            }
            if (menu_selection == 4 && !menu_credits_expander.expand_running)
            {
                menu_credits_expander.expand_begin(menu_credits_sprite);
            }
            else if (menu_selection != 4 && menu_credits_expander.expand_running)
            {
                menu_credits_expander.expand_end();
                menu_credits_expander.deflate_begin(menu_credits_sprite);
            }
        }

        /// <summary>
        /// Options indices run 0 to 6 and follow the same expand and deflate pattern as the main
        /// menu. The sprite passed in reflects the current setting, so the highlighted item shows
        /// its value. Difficulty and timer read the pending _next fields, while sound, music and
        /// height read the live values.
        /// </summary>
        private void Options_Control()
        {
            if (options_selection == 0 && !options_newgame_expander.expand_running)
            {
                options_newgame_expander.expand_begin(menu_new_sprite);
            }
            else if (options_selection != 0 && options_newgame_expander.expand_running)
            {
                options_newgame_expander.expand_end();
                options_newgame_expander.deflate_begin(menu_new_sprite);
            }
            if (options_selection == 1 && !options_sound_expander.expand_running)
            {
                if (option_sound) { options_sound_expander.expand_begin(options_sound_on_sprite); } else { options_sound_expander.expand_begin(options_sound_off_sprite); }
            }
            else if (options_selection != 1 && options_sound_expander.expand_running)
            {
                options_sound_expander.expand_end();
                if (option_sound) { options_sound_expander.deflate_begin(options_sound_on_sprite); } else { options_sound_expander.deflate_begin(options_sound_off_sprite); }
            }
            if (options_selection == 2 && !options_music_expander.expand_running)
            {
                if (option_music) { options_music_expander.expand_begin(options_music_on_sprite); } else { options_music_expander.expand_begin(options_music_off_sprite); }
            }
            else if (options_selection != 2 && options_music_expander.expand_running)
            {
                options_music_expander.expand_end();
                if (option_music) { options_music_expander.deflate_begin(options_music_on_sprite); } else { options_music_expander.deflate_begin(options_music_off_sprite); }
            }
            if (options_selection == 3 && !options_difficulty_expander.expand_running)
            {
                // Values 1 to 9 pick the matching sprite and any other value, including 10, 0 or
                // anything larger, uses the 10 sprite; for example option_difficulty_next = 4
                // expands options_difficulty_4_sprite.
                if (option_difficulty_next == 1) { options_difficulty_expander.expand_begin(options_difficulty_1_sprite); }
                else if (option_difficulty_next == 2) { options_difficulty_expander.expand_begin(options_difficulty_2_sprite); }
                else if (option_difficulty_next == 3) { options_difficulty_expander.expand_begin(options_difficulty_3_sprite); }
                else if (option_difficulty_next == 4) { options_difficulty_expander.expand_begin(options_difficulty_4_sprite); }
                else if (option_difficulty_next == 5) { options_difficulty_expander.expand_begin(options_difficulty_5_sprite); }
                else if (option_difficulty_next == 6) { options_difficulty_expander.expand_begin(options_difficulty_6_sprite); }
                else if (option_difficulty_next == 7) { options_difficulty_expander.expand_begin(options_difficulty_7_sprite); }
                else if (option_difficulty_next == 8) { options_difficulty_expander.expand_begin(options_difficulty_8_sprite); }
                else if (option_difficulty_next == 9) { options_difficulty_expander.expand_begin(options_difficulty_9_sprite); }
                else { options_difficulty_expander.expand_begin(options_difficulty_10_sprite); }
            }
            else if (options_selection != 3 && options_difficulty_expander.expand_running)
            {
                options_difficulty_expander.expand_end();
                // The sprite is chosen again from the value at the moment focus leaves, so a
                // difficulty changed while highlighted deflates with its new sprite.
                if (option_difficulty_next == 1) { options_difficulty_expander.deflate_begin(options_difficulty_1_sprite); }
                else if (option_difficulty_next == 2) { options_difficulty_expander.deflate_begin(options_difficulty_2_sprite); }
                else if (option_difficulty_next == 3) { options_difficulty_expander.deflate_begin(options_difficulty_3_sprite); }
                else if (option_difficulty_next == 4) { options_difficulty_expander.deflate_begin(options_difficulty_4_sprite); }
                else if (option_difficulty_next == 5) { options_difficulty_expander.deflate_begin(options_difficulty_5_sprite); }
                else if (option_difficulty_next == 6) { options_difficulty_expander.deflate_begin(options_difficulty_6_sprite); }
                else if (option_difficulty_next == 7) { options_difficulty_expander.deflate_begin(options_difficulty_7_sprite); }
                else if (option_difficulty_next == 8) { options_difficulty_expander.deflate_begin(options_difficulty_8_sprite); }
                else if (option_difficulty_next == 9) { options_difficulty_expander.deflate_begin(options_difficulty_9_sprite); }
                else { options_difficulty_expander.deflate_begin(options_difficulty_10_sprite); }
            }
            if (options_selection == 4 && !options_height_expander.expand_running)
            {
                // Heights 1 to 6 map to their own sprites; 7 and any other value fall through to
                // the 7 sprite.
                if (option_height == 1) { options_height_expander.expand_begin(options_height_1_sprite); }
                else if (option_height == 2) { options_height_expander.expand_begin(options_height_2_sprite); }
                else if (option_height == 3) { options_height_expander.expand_begin(options_height_3_sprite); }
                else if (option_height == 4) { options_height_expander.expand_begin(options_height_4_sprite); }
                else if (option_height == 5) { options_height_expander.expand_begin(options_height_5_sprite); }
                else if (option_height == 6) { options_height_expander.expand_begin(options_height_6_sprite); }
                else { options_height_expander.expand_begin(options_height_7_sprite); }
            }
            else if (options_selection != 4 && options_height_expander.expand_running)
            {
                options_height_expander.expand_end();
                if (option_height == 1) { options_height_expander.deflate_begin(options_height_1_sprite); }
                else if (option_height == 2) { options_height_expander.deflate_begin(options_height_2_sprite); }
                else if (option_height == 3) { options_height_expander.deflate_begin(options_height_3_sprite); }
                else if (option_height == 4) { options_height_expander.deflate_begin(options_height_4_sprite); }
                else if (option_height == 5) { options_height_expander.deflate_begin(options_height_5_sprite); }
                else if (option_height == 6) { options_height_expander.deflate_begin(options_height_6_sprite); }
                else { options_height_expander.deflate_begin(options_height_7_sprite); }
            }
            if (options_selection == 5 && !options_timer_expander.expand_running)
            {
                if (option_timer_next) { options_timer_expander.expand_begin(options_timer_on_sprite); } else { options_timer_expander.expand_begin(options_timer_off_sprite); }
            }
            else if (options_selection != 5 && options_timer_expander.expand_running)
            {
                options_timer_expander.expand_end();
                if (option_timer_next) { options_timer_expander.deflate_begin(options_timer_on_sprite); } else { options_timer_expander.deflate_begin(options_timer_off_sprite); }
            }
            if (options_selection == 6 && !options_menu_expander.expand_running)
            {
                options_menu_expander.expand_begin(options_menu_sprite);
            }
            else if (options_selection != 6 && options_menu_expander.expand_running)
            {
                options_menu_expander.expand_end();
                options_menu_expander.deflate_begin(options_menu_sprite);
            }
        }

        /// <summary>
        /// Scans for the first slot whose effect is inactive. When all Max_Effects slots are active
        /// the scan ends at Max_Effects and 0 is returned, so the new effect overwrites slot 0.
        /// </summary>
        private int free_particle()
        {
            int i = 0;
            // The bounds test comes first so particle_effect[Max_Effects] is never read when every
            // slot is busy.
            while (i < Max_Effects && particle_effect[i].active)
            {
                i++;
            }
            if (i >= Max_Effects)
            {
                i = 0;
            }
            return i;
        }

        /// <summary>
        /// Advances only active effects; inactive slots are skipped and stay available to
        /// free_particle.
        /// </summary>
        private void Update_Particles()
        {
            for (int i = 0; i < Max_Effects; i++)
            {
                if (particle_effect[i].active)
                {
                    particle_effect[i].update();
                }
            }
        }

        /// <summary>
        /// Shares the sprite, count and screen arguments with particle_firework and differs from it
        /// in three of the trailing numeric arguments.
        /// </summary>
        private void particle_sunburst(int color, int x, int y)
        {
            particle_effect[free_particle()].create(color2sprite(color), 100, x, y, screen_stretch_width, screen_stretch_height, 90, 360, 5, 3, -0.01, 255, -3, 0);
        }

        private void particle_firework(int color, int x, int y)
        {
            particle_effect[free_particle()].create(color2sprite(color), 100, x, y, screen_stretch_width, screen_stretch_height, 90, 360, 4, 3, -0.01, 255, -2, 0.07);
        }

        private void particle_smoke(int x, int y)
        {
            // Unlike the other two effects, the given point is shifted up and left by half the
            // smoke sprite's width and height before it is passed on.
            particle_effect[free_particle()].create(particle_smoke_sprite, 20, x - particle_smoke_sprite.Width / 2, y - particle_smoke_sprite.Height / 2, screen_stretch_width, screen_stretch_height, 90, 150, 0.4, 0.7, 0, 48, -0.15, 0);
        }

        /// <summary>
        /// rnd.Next(0, 5) returns 0 to 4, so each of the five title backgrounds has an equal
        /// chance; any other value falls back to green.
        /// </summary>
        private void title_screen_bg()
        {
            int randy_zandy;
            randy_zandy = rnd.Next(0, 5);

            if (randy_zandy == 0) { title_bg_sprite = title_green; }
            else if (randy_zandy == 1) { title_bg_sprite = title_yellow; }
            else if (randy_zandy == 2) { title_bg_sprite = title_blue; }
            else if (randy_zandy == 3) { title_bg_sprite = title_red; }
            else if (randy_zandy == 4) { title_bg_sprite = title_orange; }
            else { title_bg_sprite = title_green; }
        }

        /// <summary>
        /// While the fader is activated it is drawn every frame. A finished fade with transition 0
        /// means there is no pending state change. A finished fade with a nonzero transition
        /// switches GameState to it, resets the fader and fades back in.
        /// </summary>
        private void Fade_Control(GameTime game_time)
        {
            if (fader.activated)
            {
                fader.fade(spriteBatch, solid_black, Vector2.Zero);
                if (!fader.running && transition == 0)
                {
                    if (GameState == INTRO)
                    {
                        // transition is set to MENU before fadeout starts, so when that fade ends
                        // the other branch commits the menu state.
                        wait.init(60); transition = MENU; fader.reset(); fadeout();
                    }
                    if (GameState == MENU)
                    {
                        // Set once the first fade inside the menu completes; Music_Control then
                        // picks "Title 2" instead of "Title".
                        passed_intro = true;
                    }
                }
                else if (!fader.running && transition != 0)
                {
                    GameState = transition;
                    // sound_blockhead is raised only on arrivals at MENU made while passed_intro
                    // is still false.
                    if (transition == MENU && passed_intro == false)
                    {
                        sound_blockhead = true;
                    }
                    else if (transition == GAME && newgame)
                    {
                        // New_Game runs only when entering GAME with newgame set; entering GAME
                        // with newgame false leaves the current game untouched here.
                        New_Game(game_time);
                    }
                    // Clearing transition before fadein makes the next finished fade take the
                    // no-transition branch instead of switching state again.
                    transition = 0;
                    fader.reset();
                    fadein();
                }
            }
        }

        /// <summary>
        /// With music enabled, the menu pauses the background cue and keeps a title cue going. The
        /// game stops or pauses the title cue and keeps a background track going. With music
        /// disabled, only the background cue is paused.
        /// </summary>
        private void Music_Control()
        {
            if (option_music == true)
            {



                if (GameState == MENU)
                {
                    if (cue_bg != null) { if (cue_bg.IsPlaying) { cue_bg.Pause(); } }
                    // A title cue that is missing or not playing is replaced with a new cue from
                    // the sound bank; a paused one goes to the else branch and is resumed where it
                    // stopped.
                    if (cue_title == null || !cue_title.IsPlaying)
                    {
                        if (passed_intro)
                        {
                            cue_title = soundBank.GetCue("Title 2");
                        }
                        else
                        {
                            cue_title = soundBank.GetCue("Title");
                        }
                        cue_title.Play();
                    }
                    else
                    {
                        if (cue_title.IsPaused)
                        {
                            cue_title.Resume();
                        }
                    }
                }

                if (GameState == GAME)
                {
                    if (cue_title != null)
                    {
                        if (cue_title.IsPlaying)
                        {
                            // The intro "Title" cue is stopped outright, while "Title 2" is only
                            // paused so returning to the menu can resume it.
                            if (cue_title.Name == "Title")
                            {
                                cue_title.Stop(AudioStopOptions.AsAuthored);
                            }
                            else
                            {
                                cue_title.Pause();
                            }

                        }
                    }
                    if (cue_bg == null || !cue_bg.IsPlaying)
                    {
                        if (newsong || cue_bg == null) //if song over or new game, play new random song
                        {
                            if (cue_bg != null)
                            {
                                if (cue_bg.IsPaused) { cue_bg.Resume(); cue_bg.Stop(AudioStopOptions.AsAuthored); } //stop paused intro song
                                if (cue_bg.IsPlaying) { cue_bg.Stop(AudioStopOptions.AsAuthored); }
                            }
                            newsong = false;

                            // rnd.Next(1, 6) yields 1 to 5; if the last track was 3, draws repeat
                            // until 1, 2, 4 or 5 comes up. The previous pick stored the same value
                            // in track_number and last_track, so later songs always draw at least
                            // once.
                            while (track_number == last_track) { track_number = rnd.Next(1, 6); } //randomize song, never the same one twice in a row

                            last_track = track_number;
                            // Tracks 1 to 5 map to one cue name each, with "Black Pepper" used for
                            // any other value.
                            if (track_number == 1)
                            {
                                cue_bg = soundBank.GetCue("Black Pepper");
                            }
                            else if (track_number == 2)
                            {
                                cue_bg = soundBank.GetCue("Trash");
                            }
                            else if (track_number == 3)
                            {
                                cue_bg = soundBank.GetCue("Jungle Madness");
                            }
                            else if (track_number == 4)
                            {
                                cue_bg = soundBank.GetCue("Dishwasher FM");
                            }
                            else if (track_number == 5)
                            {
                                cue_bg = soundBank.GetCue("Moon");
                            }
                            else
                            {
                                cue_bg = soundBank.GetCue("Black Pepper");
                            }

                            // music_paused is cleared so the resume check below does not treat the
                            // new track as paused by the player.
                            music_paused = false;
                            cue_bg.Play();

                        }
                        else //if no new game, but just not playing, try normal code to unpause
                        {
                            // Here newsong is false and cue_bg exists but is not playing; only a
                            // paused cue is resumed.
                            if (cue_bg.IsPaused)
                            {
                                cue_bg.Resume();
                            }
                        }
                    }
                    else //if playing
                    {
                        // Still counted as playing but paused, for example after leaving the menu,
                        // so it is resumed, unless the player paused it with Up.
                        if (cue_bg.IsPaused && !music_paused)
                        {
                            cue_bg.Resume();
                        }
                    }
                }
            }                                               //end option if
            else //if music off
            {
                // Turning music off pauses only the background cue; the title cue is not touched
                // in this branch.
                if (cue_bg != null)
                {
                    if (cue_bg.IsPlaying)
                    {
                        cue_bg.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// With a game active, the new game, instructions and exit items get fixed Y positions 70
        /// units apart, scaled by hdmode and offset by screen_y_offset; with hdmode 1, menu_new
        /// sits at screen_y_offset + 340.
        /// </summary>
        private void move_menu()
        {
            if (Game_Active)
            {
                menu_new.v.Y = screen_y_offset + 340 * hdmode;
                menu_instruct.v.Y = screen_y_offset + 410 * hdmode;
                menu_exit.v.Y = screen_y_offset + 480 * hdmode;
            }
        }

        /// <summary>
        /// Each call has a 1 in 35 chance, from rnd.Next(0, 35) == 0, to start a strike. A strike
        /// picks a lightning sprite different from the last one, shifts the bolt horizontally,
        /// restarts both faders and raises the thunder sound flag on the first strike only.
        /// </summary>
        private void Intro_Lightning()
        {
            if (rnd.Next(0, 35) == 0)
            {
                int temp;
                temp = last_zap;
                // temp starts equal to last_zap, so the loop draws at least once and repeats until
                // the result differs; with last_zap 2 the result is 1 or 3.
                while (temp == last_zap)
                {
                    temp = rnd.Next(1, 4);
                    if (temp == 1) { intro_lightning_random = intro_lightning1_sprite; }
                    else if (temp == 2) { intro_lightning_random = intro_lightning2_sprite; }
                    else if (temp == 3) { intro_lightning_random = intro_lightning3_sprite; }
                    else { intro_lightning_random = intro_lightning1_sprite; }
                }
                last_zap = temp;
                // The upper bound of rnd.Next is exclusive, so the offset ranges from -40 * hdmode
                // up to 0 relative to screen_x_offset.
                intro_lightning.v.X = screen_x_offset + rnd.Next(-40 * hdmode, 1);
                intro_flash_fader.init(255, 0, 30);
                intro_lightning_fader.init(255, 0, 8);
                // did_zap keeps sound_thunder from being raised on strikes after the first.
                if (did_zap == false)
                {
                    did_zap = true;
                    sound_thunder = true;
                }
            }
        }

        /// <summary>
        /// A missing file or a failed Load falls back to defaults. A successful Load copies
        /// foo_config into the option fields after the deserialize_config callback has run.
        /// </summary>
        private void read_config()
        {
            if (!saveDevice.FileExists(container_name, config_filename))
            {
                set_default_options();
            }
            else
            {
                if (!saveDevice.Load(container_name, config_filename,
                 new FileAction(deserialize_config)))
                {
                    set_default_options();
                }
                else
                {
                    option_difficulty = foo_config.data_difficulty;
                    // The pending difficulty and timer are seeded from the loaded values, so
                    // pending and active settings start out equal.
                    option_difficulty_next = option_difficulty;
                    option_height = foo_config.data_height;
                    option_timer = foo_config.data_timer;
                    option_timer_next = option_timer;
                    option_sound = foo_config.data_sound;
                    option_music = foo_config.data_music;
                    played_game = foo_config.data_played;
                }
            }
            // This runs after all three outcomes, so a STORAGE state always moves on to INTRO once
            // the config has been read or defaulted.
            if (GameState == STORAGE) { GameState = INTRO; }
        }

        /// <summary>
        /// Difficulty and timer are saved from their pending _next fields, so a change chosen in
        /// options is persisted and becomes the active value on the next read_config.
        /// </summary>
        private void write_config()
        {

            foo_config.data_difficulty = option_difficulty_next;
            foo_config.data_height = option_height;
            foo_config.data_timer = option_timer_next;
            foo_config.data_sound = option_sound;
            foo_config.data_music = option_music;
            foo_config.data_played = played_game;
            saveDevice.Save(container_name, config_filename, new FileAction(serialize_config));

        }

        /// <summary>
        /// Active and pending fields are given the same values, matching what a successful
        /// read_config produces.
        /// </summary>
        private void set_default_options()
        {
            option_sound = true;
            option_music = true;
            option_difficulty = 4;
            option_difficulty_next = 4;
            option_height = 3;
            option_timer = true;
            option_timer_next = true;
            played_game = false;
        }

    }
}
