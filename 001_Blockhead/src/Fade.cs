using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blockhead
{
    //Fader
    public class Fade
    {
        public bool activated;
        public bool running;
        public float alpha;
        public float end;
        public float step;

        /// <summary>
        /// The alpha runs from start to finish, 0 to 255, over the given number of fade calls.
        /// </summary>
        public void init(float start, float finish, float frames)
        {
            activated = true;
            running = true;
            alpha = start;
            end = finish;
            step = (finish - start) / frames;
        }

        /// <summary>
        /// Draws the texture at the current alpha, then steps the alpha. Once the end is reached
        /// running turns false, but the texture is still drawn at the end alpha until reset.
        /// </summary>
        public void fade(SpriteBatch spriteBatch, Texture2D sprite, Vector2 v)
        {
            if (activated == true)
            {
                spriteBatch.Draw(sprite, v, Color.White * (alpha / 255f));
                if (running == true)
                {
                    alpha += step;
                    if ((step >= 0 && alpha >= end) || (step < 0 && alpha <= end))
                    {
                        alpha = end;
                        running = false;
                    }
                }
            }
        }

        public void reset()
        {
            activated = false;
            running = false;
        }
    }
}
