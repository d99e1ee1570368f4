/*
 * Draws a texture centred on a given point while its drawn size swings around the texture's own
 * size with a shrinking amplitude, giving a damped wobble that settles at the natural size. A
 * caller resets the state with bouncepop_init, which grows the sprite from nothing, or with
 * smallbounce_init, which starts it at full size. It then calls the matching bounce or smallbounce
 * once per frame with the same texture. Both draw methods use the fields below as one state
 * machine: direction moves between 0 (idle), 1 (growing) and -1 (shrinking), and active turns
 * false once the amplitude has decayed.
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
    //For Bouncepop Object
    public class BouncePop
    {
        /// <summary>
        /// Cleared when the wobble finishes, so a caller can stop calling the draw method; set
        /// again by either init method.
        /// </summary>
        public bool active;

        /// <summary>
        /// Current drawn size in pixels, kept as double so that per-frame steps smaller than a
        /// pixel add up.
        /// </summary>
        double width;
        double height;
        int direction;
        /// <summary>
        /// Set once the effect finishes, so the idle branch cannot restart it until an init method
        /// clears it.
        /// </summary>
        bool kill;

        /// <summary>
        /// Current amplitude, meaning how far past the sprite size the next peak or trough reaches;
        /// v_intensity follows h_intensity scaled by the sprite's aspect ratio.
        /// </summary>
        double h_intensity;
        double v_intensity;
        /// <summary>
        /// Taken off h_intensity at every reversal, so each swing is smaller than the last.
        /// </summary>
        int degradation;
        int frames;

        /// <summary>
        /// Pixels added or removed per call on each axis, always kept as non-negative magnitudes.
        /// </summary>
        double h_speed;
        double v_speed;

        /// <summary>
        /// Starting from zero size means the first call to bounce finds width below sprite.Width
        /// and starts the growth.
        /// </summary>
        public void bouncepop_init()
        {
            active = true;
            width = 0;
            height = 0;
            direction = 0;
            kill = false;

            h_intensity = 0;
            v_intensity = 0;
            degradation = 0;
            frames = 0;

            h_speed = 0;
            v_speed = 0;
        }

        //Define the BouncePop effect
        public void bounce(SpriteBatch spriteBatch, Texture2D sprite, int x, int y, int intensity, int input_degradation, int input_frames)
        {
            int new_x;
            int new_y;
            int new_width = 0;
            int new_height = 0;

            //Collision Box
            Rectangle box = Rectangle.Empty;


            // The size check is true after bouncepop_init because width and height begin at zero.
            if (direction == 0 && kill == false)
            {
                if (width < sprite.Width || height < sprite.Height)
                {
                    //Toggle Movement

                    h_intensity = intensity;
                    degradation = input_degradation;
                    frames = input_frames;

                    direction = 1;
                    // Example: a 64x32 sprite with intensity 16 and frames 8, starting at 0x0,
                    // gives v_intensity 16*32/64 = 8, h_speed (64+16-0)/8 = 10 and v_speed
                    // (32+8-0)/8 = 5, so the 80x40 peak is reached after eight calls.
                    v_intensity = h_intensity * sprite.Height / sprite.Width;

                    h_speed = (sprite.Width + h_intensity - width) / frames;
                    v_speed = (sprite.Height + v_intensity - height) / frames;
                }
            }

            if (direction == 1)
            {
                //Check if it has expanded far enough
                if (width >= sprite.Width + h_intensity && height >= sprite.Height + v_intensity)
                {
                    // Peak reached on both axes: reverse, shrink the amplitude, and set the speeds
                    // so the trough at sprite size minus the new amplitude is reached in about
                    // frames calls.
                    direction = -1;

                    h_intensity -= degradation;
                    v_intensity = h_intensity * sprite.Height / sprite.Width;

                    // Continuing the example with degradation 4: h_intensity becomes 12, the
                    // trough is 52x26, and h_speed = (80 - 52) / 8 = 3.5.
                    h_speed = (width - (sprite.Width - h_intensity)) / frames;
                    v_speed = (height - (sprite.Height - v_intensity)) / frames;
                }

                //Check if it has expanded too far and reassign values
                if (width < sprite.Width + h_intensity)
                {
                    width += h_speed;
                }

                if (height < sprite.Height + v_intensity)
                {
                    height += v_speed;
                }
            }

            // This is not an else, so a reversal made above starts shrinking within the same call.
            if (direction == -1)
            {
                // Trough reached on both axes: reverse again with a smaller amplitude, timing the
                // climb to the new peak over frames calls.
                if (width <= sprite.Width - h_intensity && height <= sprite.Height - v_intensity)
                {
                    direction = 1;

                    h_intensity -= degradation;
                    v_intensity = h_intensity * sprite.Height / sprite.Width;

                    h_speed = (sprite.Width + h_intensity - width) / frames;
                    v_speed = (sprite.Height + v_intensity - height) / frames;
                }

                if (width > sprite.Width - h_intensity)
                {
                    width -= h_speed;
                }

                if (height > sprite.Height - v_intensity)
                {
                    height -= v_speed;
                }
            }

            // While a speed exceeds the current amplitude it loses one pixel per call, which damps
            // large steps as the amplitude decays.
            if (h_speed > h_intensity)
            {
                h_speed -= 1;
            }
            if (v_speed > v_intensity)
            {
                v_speed -= 1;
            }

            if (h_speed < 0)
            {
                h_speed = 0;
            }

            if (v_speed < 0)
            {
                v_speed = 0;
            }

            // Amplitude used up: snap to the exact sprite size, go idle and mark the effect
            // finished. With intensity 16 and degradation 4 this happens on the fourth reversal,
            // when h_intensity reaches 0.
            if (h_intensity <= 0 || v_intensity <= 0)
            {
                direction = 0;
                h_intensity = 0;
                v_intensity = 0;

                h_speed = 0;
                v_speed = 0;

                width = sprite.Width;
                height = sprite.Height;

                kill = true;
                active = false;
            }

            //Set Values to be edited
            new_x = x - Convert.ToInt16(width / 2);
            new_y = y - Convert.ToInt16(height / 2);
            new_width = Convert.ToInt16(width);
            new_height = Convert.ToInt16(height);

            box.X = new_x;
            box.Y = new_y;
            box.Width = new_width;
            box.Height = new_height;

            // Stretches the texture to fill the rectangle, which requires the caller to be between
            // SpriteBatch.Begin and End.
            spriteBatch.Draw(sprite, box, Color.White);
        }

        /// <summary>
        /// Starts at the sprite's own size, so smallbounce wobbles outward from full size instead
        /// of popping up from nothing.
        /// </summary>
        public void smallbounce_init(Texture2D sprite)
        {
            active = true;
            width = sprite.Width;
            height = sprite.Height;
            direction = 0;
            kill = false;

            h_intensity = 0;
            v_intensity = 0;
            degradation = 0;
            frames = 0;

            h_speed = 0;
            v_speed = 0;
        }

        public void smallbounce(SpriteBatch spriteBatch, Texture2D sprite, int x, int y, int intensity, int input_degradation, int input_frames)
        {
            int new_x;
            int new_y;
            int new_width = 0;
            int new_height = 0;

            //Collision Box
            Rectangle box = Rectangle.Empty;


            // Unlike bounce there is no size check, so the first call after smallbounce_init
            // always starts the movement.
            if (direction == 0 && kill == false)
            {
                //Toggle Movement

                h_intensity = intensity;
                degradation = input_degradation;
                frames = input_frames;

                direction = 1;
                v_intensity = h_intensity * sprite.Height / sprite.Width;

                h_speed = (sprite.Width + h_intensity - width) / frames;
                v_speed = (sprite.Height + v_intensity - height) / frames;
            }

            if (direction == 1)
            {
                //Check if it has expanded far enough
                if (width >= sprite.Width + h_intensity && height >= sprite.Height + v_intensity)
                {
                    direction = -1;

                    h_intensity -= degradation;
                    v_intensity = h_intensity * sprite.Height / sprite.Width;

                    h_speed = (width - (sprite.Width - h_intensity)) / frames;
                    v_speed = (height - (sprite.Height - v_intensity)) / frames;
                }

                //Check if it has expanded too far and reassign values
                if (width < sprite.Width + h_intensity)
                {
                    width += h_speed;
                }

                if (height < sprite.Height + v_intensity)
                {
                    height += v_speed;
                }
            }

            if (direction == -1)
            {
                if (width <= sprite.Width - h_intensity && height <= sprite.Height - v_intensity)
                {
                    direction = 1;

                    h_intensity -= degradation;
                    v_intensity = h_intensity * sprite.Height / sprite.Width;

                    h_speed = (sprite.Width + h_intensity - width) / frames;
                    v_speed = (sprite.Height + v_intensity - height) / frames;
                }

                if (width > sprite.Width - h_intensity)
                {
                    width -= h_speed;
                }

                if (height > sprite.Height - v_intensity)
                {
                    height -= v_speed;
                }
            }

            if (h_speed > h_intensity)
            {
                h_speed -= 1;
            }
            if (v_speed > v_intensity)
            {
                v_speed -= 1;
            }

            if (h_speed < 0)
            {
                h_speed = 0;
            }

            if (v_speed < 0)
            {
                v_speed = 0;
            }

            // Ends once either amplitude drops below half a pixel rather than at zero. Since
            // h_intensity stays a whole number, this matters when the aspect ratio leaves
            // v_intensity fractional; for example, h_intensity 1 on a 64x16 sprite gives
            // v_intensity 0.25.
            if (h_intensity < 0.5 || v_intensity < 0.5)
            {
                direction = 0;
                h_intensity = 0;
                v_intensity = 0;

                h_speed = 0;
                v_speed = 0;

                width = sprite.Width;
                height = sprite.Height;

                kill = true;
                active = false;
            }

            //Set Values to be edited
            new_x = Convert.ToInt16(x - (width / 2));
            new_y = y - Convert.ToInt16(height / 2);
            new_width = Convert.ToInt16(width);
            new_height = Convert.ToInt16(height);

            box.X = new_x;
            box.Y = new_y;
            box.Width = new_width;
            box.Height = new_height;

            spriteBatch.Draw(sprite, box, Color.White);
        }
    }
}
