/*
 * Draws a texture centred on a point while easing its size from the texture's natural size up to a
 * scaled goal, and later back down again. The calls run in this order: expand_begin, then expand
 * once per frame, then optionally expand_end, deflate_begin and deflate once per frame. Expansion
 * and deflation share width, height, speeds and goals, so deflate shrinks from whatever size
 * expand last drew. The public flags tell the caller which phase is active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Blockhead
{
    //Creates Expanding Effect at Specified Sprite (Also Specifies X and Y)
    public class Expander
    {
        //Variables
        Texture2D sprite;
        /// <summary>
        /// Set by the begin call; the matching draw method checks it together with the running flag
        /// and computes its speeds only on its first call.
        /// </summary>
        public bool expand_activated;
        public bool expand_running;
        public bool deflate_activated;
        public bool deflate_running;
        double width;
        double height;
        double scale;
        int frames;
        double h_speed;
        double v_speed;
        double goal_width;
        double goal_height;

        //Begin Expander
        public void expand_begin(Texture2D input_sprite)
        {
            //Activate
            expand_activated = true;
            expand_running = false;
            //Set Sprite
            sprite = input_sprite;

            //Set Default Width and Height 
            width = sprite.Width;
            // Resets the size to the natural texture size, discarding any earlier expansion.
            height = sprite.Height;
            frames = 0;

            //Speeds
            h_speed = 0;
            v_speed = 0;
        }

        //Actually do the Expanding
        public void expand(SpriteBatch spriteBatch, int x, int y, double scale_input, int frames_input, int opacity)
        {
            int new_x;
            int new_y;
            int new_width = 0;
            int new_height = 0;

            //Collision Box
            Rectangle box = Rectangle.Empty;

            //If Activated But Not Running
            if (expand_activated == true && expand_running == false)
            {
                expand_running = true;
                scale = scale_input;
                frames = frames_input;

                // Example: a 32x32 texture with scale 2 and frames 16 has a 64x64 goal and grows
                // by (64 - 32) / 16 = 2 pixels per axis per call.
                goal_width = sprite.Width * scale;
                goal_height = sprite.Height * scale;
                h_speed = (goal_width - sprite.Width) / frames;
                v_speed = (goal_height - sprite.Height) / frames;

                //Expand Horizontal and Vertical to Goal
            }
            // Snaps to the goal only when the next step would overshoot on both axes. After the
            // snap the zero speeds keep the else branch adding nothing, so the size holds steady
            // on later calls.
            if (width + h_speed > goal_width && height + v_speed > goal_height)
            {
                h_speed = 0;
                v_speed = 0;
                width = goal_width;
                height = goal_height;
            }
            else
            {
                height += v_speed;
                width += h_speed;
            }
            new_x = x - Convert.ToInt16(width / 2);
            new_y = y - Convert.ToInt16(height / 2);
            new_width = Convert.ToInt16(width);
            new_height = Convert.ToInt16(height);
            box.X = new_x;
            box.Y = new_y;
            box.Width = new_width;
            box.Height = new_height;
            // opacity runs from 0 to 255 and scales every channel of the white tint, so 255 draws
            // the texture unchanged and 128 at about half strength.
            spriteBatch.Draw(sprite, box, Color.White * (opacity / 255f));
        }

        //End Expander
        public void expand_end()
        {
            // Only clears the flags; width and height keep the expanded size for a following
            // deflate.
            expand_running = false;
            expand_activated = false;
        }

        //Deflate (Make Smaller)

        //Begin Deflate
        public void deflate_begin(Texture2D input_sprite)
        {
            //Activate
            deflate_activated = true;
            // The goals become the new texture's natural size, while width and height stay where
            // the last expand left them.
            deflate_running = false;
            //Set Sprite
            sprite = input_sprite;

            //Set Goals
            goal_width = sprite.Width;
            goal_height = sprite.Height;
        }

        //Actually do the Deflation
        public void deflate(SpriteBatch spriteBatch, int x, int y, int frames_input, int opacity)
        {
            int new_x;
            int new_y;
            int new_width = 0;
            int new_height = 0;

            //Collision Box
            Rectangle box = Rectangle.Empty;

            //If Activated But Not Running
            if (deflate_activated == true && deflate_running == false)
            {
                deflate_running = true;
                frames = frames_input;

                // Example: shrinking from 64x64 back to 32x32 over 16 frames gives speeds of 2 per
                // call.
                h_speed = (width - goal_width) / frames;
                v_speed = (height - goal_height) / frames;

                //Deflate Horizontal and Vertical to Goal
            }
            // When the next step would undershoot on both axes, the size snaps to the goal only if
            // either axis is within half a pixel of it; otherwise it is left unchanged this call.
            if (width - h_speed < goal_width && height - v_speed < goal_height)
            {
                if (width - goal_width < 0.5 || height - goal_height < 0.5)
                {
                    h_speed = 0;
                    v_speed = 0;
                    width = goal_width;
                    height = goal_height;
                }

            }
            else
            {
                width -= h_speed;
                height -= v_speed;
            }
            new_x = x - Convert.ToInt16(width / 2);
            new_y = y - Convert.ToInt16(height / 2);
            new_width = Convert.ToInt16(width);
            new_height = Convert.ToInt16(height);
            box.X = new_x;
            box.Y = new_y;
            box.Width = new_width;
            box.Height = new_height;
            spriteBatch.Draw(sprite, box, Color.White * (opacity / 255f));
        }

        /// <summary>
        /// Replaces only the texture; the goals, speeds and current size stay as they were computed
        /// from the previous one.
        /// </summary>
        public void change_sprite(Texture2D new_sprite)
        {
            sprite = new_sprite;
        }
    }
}
