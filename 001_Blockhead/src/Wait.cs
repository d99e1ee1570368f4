/*
 * Counts calls to counter up to a total set by init, with running staying true until the call
 * after the count reaches the total. For example, init(3) keeps running true through three calls
 * and clears it on the fourth.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Blockhead
{
    //Counter
    public class Wait
    {
        public bool activated;
        public bool running;
        public int count;
        public int total;

        public void init(int t)
        {
            activated = true;
            running = true;
            count = 0;
            total = t;
        }

        public void counter()
        {
            if (activated == true)
            {
                if (count < total)
                {
                    count++;
                }
                else
                {
                    activated = false;
                    running = false;
                }
            }
        }

        /// <summary>
        /// Stops the count at once and leaves total as it was.
        /// </summary>
        public void reset()
        {
            activated = false;
            running = false;
            count = 0;
        }
    }
}
