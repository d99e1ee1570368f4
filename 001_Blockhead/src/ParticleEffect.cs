/*
 * Runs one burst of particles at a time. create sizes the parallel per-particle arrays and
 * launches every particle from one point. update moves each live particle and clears active once
 * none remain, and draw renders the live ones with their alpha as opacity. create must run before
 * update or draw, because the arrays stay null until it does.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blockhead
{
    //Particle burst
    public class ParticleEffect
    {
        /// <summary>
        /// True while at least one particle lives; create sets it, and update recomputes it on
        /// every step.
        /// </summary>
        public bool active;

        Texture2D sprite;
        int width;
        int height;
        double acceleration;
        double alpha_step;
        double gravity;

        /// <summary>
        /// Parallel arrays indexed by particle; only entries marked in alive are moved or drawn.
        /// </summary>
        double[] x;
        double[] y;
        double[] x_speed;
        double[] y_speed;
        double[] alpha;
        bool[] alive;

        Random rnd = new Random();

        /// <summary>
        /// Starts count particles at (x, y), heading within spread degrees around direction (90 is
        /// up) at speeds from speed - speed_range / 2 to speed + speed_range / 2. A busy effect is
        /// replaced.
        /// </summary>
        public void create(Texture2D sprite, int count, int x, int y, int width, int height, int direction, int spread, double speed, double speed_range, double acceleration, int alpha, double alpha_step, double gravity)
        {
            this.sprite = sprite;
            this.width = width;
            this.height = height;
            this.acceleration = acceleration;
            this.alpha_step = alpha_step;
            this.gravity = gravity;

            this.x = new double[count];
            this.y = new double[count];
            x_speed = new double[count];
            y_speed = new double[count];
            this.alpha = new double[count];
            alive = new bool[count];

            for (int i = 0; i < count; i++)
            {
                // The angle is uniform in direction ± spread/2; for example, direction 90 with
                // spread 60 gives 60 to 120 degrees.
                double angle = MathHelper.ToRadians((float)(direction - spread / 2.0 + rnd.NextDouble() * spread));
                double s = speed - speed_range / 2 + rnd.NextDouble() * speed_range;
                this.x[i] = x;
                this.y[i] = y;
                x_speed[i] = Math.Cos(angle) * s;
                // Negated because screen y grows downward, so 90 degrees moves a particle up.
                y_speed[i] = -Math.Sin(angle) * s;
                this.alpha[i] = alpha;
                alive[i] = true;
            }
            active = count > 0;
        }

        /// <summary>
        /// Moves every particle one step; a particle ends at alpha 0 or outside 0..width by
        /// 0..height, and the effect ends when none is left.
        /// </summary>
        public void update()
        {
            bool any = false;
            for (int i = 0; i < alive.Length; i++)
            {
                if (alive[i] == true)
                {
                    double s = Math.Sqrt(x_speed[i] * x_speed[i] + y_speed[i] * y_speed[i]);
                    // A particle at rest keeps zero velocity here, which avoids dividing by zero;
                    // only gravity can move it again.
                    if (s > 0)
                    {
                        // Rescales the velocity so its magnitude changes by acceleration each
                        // step, clamped at 0 so a negative value stops a particle rather than
                        // reversing it; speed 5 with acceleration -2 gives factor 3/5.
                        double factor = Math.Max(0, s + acceleration) / s;
                        x_speed[i] *= factor;
                        y_speed[i] *= factor;
                    }
                    y_speed[i] += gravity;
                    x[i] += x_speed[i];
                    y[i] += y_speed[i];
                    alpha[i] += alpha_step;
                    if (alpha[i] <= 0 || x[i] < 0 || x[i] > width || y[i] < 0 || y[i] > height)
                    {
                        alive[i] = false;
                    }
                    else
                    {
                        any = true;
                    }
                }
            }
            active = any;
        }

        public void draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < alive.Length; i++)
            {
                if (alive[i] == true)
                {
                    // Alpha is on a 0..255 scale, and dividing by 255 turns it into the colour's
                    // opacity multiplier.
                    spriteBatch.Draw(sprite, new Vector2((float)x[i], (float)y[i]), Color.White * (float)(alpha[i] / 255));
                }
            }
        }
    }
}
