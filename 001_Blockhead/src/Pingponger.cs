/*
 * Moves a sprite in a straight line inside a rectangle and reflects its heading off the walls,
 * like a ball in a box, then draws it at the new position. pingpong is called once per frame. On
 * the first call it picks a random heading in whole degrees and a random start position fully
 * inside the box, and later calls continue from the stored position and heading.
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
    //Create a Pingponger
    public class Pingponger
    {
        //Variables
        bool activated;
        /// <summary>
        /// Heading in degrees with the screen's y axis pointing down, so 90 moves straight down.
        /// </summary>
        float direction;
        double x;
        double y;

        Vector2 v;

        //Random Object
        Random rnd = new Random();

        //Bounce Bounce Bounce Bounce Bounce Sprite Around Box
        public void pingpong(SpriteBatch spriteBatch, Texture2D sprite, double velocity, Rectangle box, SpriteFont debug_font)
        {
            double tempx;
            double tempy;

            //Create Variables that are safe to use
            float newdirection = 0f;

            if (activated == false)
            {
                activated = true;
                direction = rnd.Next(0, 360);
                // Random.Next excludes its upper bound and throws ArgumentOutOfRangeException if
                // the sprite is wider or taller than the box.
                x = rnd.Next(0, box.Width - sprite.Width);
                y = rnd.Next(0, box.Height - sprite.Height);

                //offset into the box
                x += box.X;
                y += box.Y;
            }

            tempx = velocity * Math.Cos(MathHelper.ToRadians(direction));
            tempy = velocity * Math.Sin(MathHelper.ToRadians(direction));

            x += tempx;
            y += tempy;

            // Only one wall is handled per call, so in a corner the second axis turns on the next
            // call. A side wall mirrors the heading to 180 - direction, written as 540 - direction
            // when moving up; for example, 30 becomes 150.
            if (x < box.X)
            {
                x = box.X;
                if (tempy < 0)
                {
                    newdirection = (direction - 270) * -1 + 270;
                }

                if (tempy >= 0)
                {
                    newdirection = (direction - 90) * -1 + 90;
                }
                direction = newdirection;
            }
            else if (x + sprite.Width > box.X + box.Width)
            {
                x = box.X + box.Width - sprite.Width;
                if (tempy < 0)
                {
                    newdirection = (direction - 270) * -1 + 270;
                }

                if (tempy >= 0)
                {
                    newdirection = (direction - 90) * -1 + 90;
                }
                direction = newdirection;
            }
            else if (y < box.Y)
            {
                y = box.Y;
                if (tempx < 0)
                {
                    newdirection = (direction - 180) * -1 + 180;
                }

                if (tempx >= 0)
                {
                    newdirection = (direction - 360) * -1 + 360;
                }
                direction = newdirection;
            }
            else if (y + sprite.Height > box.Y + box.Height)
            {
                y = box.Y + box.Height - sprite.Height;
                if (tempx < 0)
                {
                    newdirection = (direction - 180) * -1 + 180;
                }

                if (tempx >= 0)
                {
                    newdirection = (direction - 360) * -1 + 360;
                }
                direction = newdirection;
            }

            //Keeps Direction Between 0 and 360
            if (direction < 0)
            {
                direction += 360;
            }
            else if (direction >= 360)
            {
                direction -= 360;
            }

            // Rounds the position to whole pixels before drawing.
            v.X = Convert.ToInt16(x);
            v.Y = Convert.ToInt16(y);
            spriteBatch.Draw(sprite, v, Color.White);
        }
    }
}
