/*
 * Per-frame game logic for a colour-block puzzle, split across methods that share state only
 * through fields of the partial class. A grabber takes blocks from a three-slot conveyor queue
 * (next1 to next3) and carries them over a column. Blocks fall one row at a time, and on landing
 * they write their colour character into grid and their own slot index into num. Color_Change
 * recolours their neighbours, Destroy_Blocks marks blocks for removal through their change field,
 * and Block_Animations plays the marks out and frees the slots. Check_Win reads the result, and
 * flags such as sound_hit, sound_destroy, sound_win and sound_lose are only set here, for code
 * elsewhere to act on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Blockhead
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Moves the grabber in two modes set by status: with status 1 the player steps it one
        /// column at a time, and with status 0 it runs at double speed to fetch the front conveyor
        /// block. The column (gx) changes at once, while the pixel position v.X slides toward that
        /// column over later calls and stops when it reaches it. Each call also lowers the grabber
        /// toward its row and keeps any held block fixed to it.
        /// </summary>
        void Grabber_Control()
        {
            // player moving grabber left
            if (grabber.dir == NONE && grabber.wantmove == LEFT && grid[grabber.gy + 2, grabber.gx - 1] != 'W' && grabber.status == 1)
            {
                // The column changes only while the grabber is at rest (dir NONE), so one press
                // gives exactly one step. The cell tested is two rows below the grabber's own row,
                // and a 'W' there blocks the step.
                grabber.gx--;
                grabber.dir = LEFT;
            }
            // player moving right
            if (grabber.dir == NONE && grabber.wantmove == RIGHT && grid[grabber.gy + 2, grabber.gx + 1] != 'W' && grabber.status == 1)
            {
                grabber.gx++;
                grabber.dir = RIGHT;
            }
            // A negative slot index means an empty slot, so the fetch logic runs only when the
            // front of the queue holds a block.
            if (next1.block >= 0)
            {
                // An empty grabber in fetch mode is always sent right toward the conveyor, even if
                // it was already heading left.
                if (grabber.status == 0 && grabber.block == -1 && grabber.dir != RIGHT)
                {
                    grabber.dir = RIGHT;
                }
                // The pickup happens once the grabber's x reaches the front block's x. The grabber
                // then turns back left with that block, and each queue slot takes the index of the
                // slot behind it.
                if (grabber.status == 0 && grabber.dir == RIGHT && grabber.v.X >= block[next1.block].v.X)
                {
                    grabber.dir = LEFT;
                    grabber.block = next1.block;
                    next1.block = next2.block;
                    next2.block = next3.block;
                    // newblock can return a negative index, which leaves next3 empty;
                    // Conveyor_Control tries to refill it on later calls. A new block is placed
                    // straight at next3's fixed pixel position.
                    next3.block = newblock(Z);
                    if (next3.block >= 0)
                    {
                        block[next3.block].v.X = next3.v.X;
                        block[next3.block].v.Y = next3.v.Y;
                    }
                }
            }
            // Player moves use movespeed and fetch trips use twice movespeed. For example, with
            // movespeed 4 a fetch trip covers 8 pixels per call.
            if (grabber.dir == LEFT && grabber.status == 1)
            {
                grabber.v.X -= grabber.movespeed;
            }
            if (grabber.dir == RIGHT && grabber.status == 1)
            {
                grabber.v.X += grabber.movespeed;
            }
            if (grabber.dir == LEFT && grabber.status == 0)
            {
                grabber.v.X -= grabber.movespeed * 2;
            }
            if (grabber.dir == RIGHT && grabber.status == 0)
            {
                grabber.v.X += grabber.movespeed * 2;
            }
            // The stop point is the column's left edge minus half of (52*hdmode - tilesize_x),
            // which centres a span 52*hdmode wide on the column. For example, puzzle_x 100, gx 3,
            // tilesize_x 40 and hdmode 1 give 100 + 120 - 6 = 214. The grabber stops there when it
            // holds a block, or when it is empty and the conveyor front is empty too. Reaching a
            // column in fetch mode also hands control to the player by setting status to 1.
            if (grabber.dir == LEFT && grabber.block > -1 && grabber.v.X <= puzzle_x + grabber.gx * tilesize_x - (52 * hdmode - tilesize_x) / 2)
            {
                grabber.dir = NONE;
                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }
            else if (grabber.dir == LEFT && grabber.block == -1 && next1.block == -1 && grabber.v.X <= puzzle_x + grabber.gx * tilesize_x - (52 * hdmode - tilesize_x) / 2)
            {
                grabber.dir = NONE;
                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }
            // This is the same stop test as above for rightward motion, with the comparison
            // reversed so that x at or past the target ends the move.
            if (grabber.dir == RIGHT && grabber.block > -1 && grabber.v.X >= puzzle_x + grabber.gx * tilesize_x - (52 * hdmode - tilesize_x) / 2)
            {
                grabber.dir = NONE;
                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }
            else if (grabber.dir == RIGHT && grabber.block == -1 && next1.block == -1 && grabber.v.X >= puzzle_x + grabber.gx * tilesize_x - (52 * hdmode - tilesize_x) / 2)
            {
                grabber.dir = NONE;
                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }
            // The grabber eases down 2*hdmode pixels per call until it is 64*hdmode pixels above
            // its row's top edge, and it never moves back up here.
            if (grabber.v.Y < puzzle_y + grabber.gy * tilesize_y - 64 * hdmode)
            {
                grabber.v.Y += 2 * hdmode;
            }
            // The held block is not in grid, so only its pixel position is updated: it is pinned
            // 6*hdmode right of and 62*hdmode below the grabber.
            if (grabber.block > -1)
            {
                block[grabber.block].v.X = grabber.v.X + 6 * hdmode;
                block[grabber.block].v.Y = grabber.v.Y + 62 * hdmode;
            }
        }

        /// <summary>
        /// Fills the on-screen chart for the held block's colour with two colour pairs,
        /// block1a/block1b and block2a/block2b, plus one arrow colour per pair. Each pair matches a
        /// neighbour change that Color_Change applies for the same held colour; for example, a held
        /// R block lists Y with O and B with P, the two recolourings R causes.
        /// </summary>
        void Chart_Control()
        {
            // With nothing held the chart keeps whatever it showed last.
            if (grabber.block > -1)
            {
                chart.block0 = block[grabber.block].color;
                // Only the six colours below fill the pairs. Any other held colour updates block0
                // alone and leaves the pairs from the previous block.
                if (block[grabber.block].color == R)
                {
                    chart.block1a = Y;
                    chart.block1b = O;
                    chart.arrow1 = O;
                    chart.block2a = B;
                    chart.block2b = P;
                    chart.arrow2 = B;
                }
                else if (block[grabber.block].color == O)
                {
                    chart.block1a = G;
                    chart.block1b = Y;
                    chart.arrow1 = Y;
                    chart.block2a = P;
                    chart.block2b = R;
                    chart.arrow2 = P;
                }
                else if (block[grabber.block].color == Y)
                {
                    chart.block1a = R;
                    chart.block1b = O;
                    chart.arrow1 = R;
                    chart.block2a = B;
                    chart.block2b = G;
                    chart.arrow2 = G;
                }
                else if (block[grabber.block].color == G)
                {
                    chart.block1a = O;
                    chart.block1b = Y;
                    chart.arrow1 = O;
                    chart.block2a = P;
                    chart.block2b = B;
                    chart.arrow2 = B;
                }
                else if (block[grabber.block].color == B)
                {
                    chart.block1a = R;
                    chart.block1b = P;
                    chart.arrow1 = P;
                    chart.block2a = Y;
                    chart.block2b = G;
                    chart.arrow2 = Y;
                }
                else if (block[grabber.block].color == P)
                {
                    chart.block1a = O;
                    chart.block1b = R;
                    chart.arrow1 = R;
                    chart.block2a = G;
                    chart.block2b = B;
                    chart.arrow2 = G;
                }
            }
        }

        /// <summary>
        /// Steps lightning.frame through 0 to 3, advancing once every delay calls; for example, a
        /// delay of 5 gives one frame per five calls.
        /// </summary>
        void Lightning_Control()
        {
            lightning.count++;
            if (lightning.count >= lightning.delay)
            {
                lightning.count = 0;
                lightning.frame++;
                if (lightning.frame >= 4)
                {
                    lightning.frame = 0;
                }
            }
        }

        /// <summary>
        /// Cycles frame_frame through 0 to 31, advancing once every frame_delay calls and wrapping
        /// back to 0.
        /// </summary>
        void Frame_Glow()
        {
            frame_count++;
            if (frame_count >= frame_delay)
            {
                frame_count = 0;
                frame_frame++;
                if (frame_frame >= 32)
                {
                    frame_frame = 0;
                }
            }
        }

        /// <summary>
        /// Moves pulse_fade back and forth between 0 and 255 by pulse_speed per call. Each end is
        /// clamped so the value never leaves the range, and the clamp also flips the direction.
        /// </summary>
        void Goal_Frame_Pulse()
        {
            if (pulse_increasing == true)
            {
                // For example, with pulse_speed 10, a value of 250 becomes 260, is clamped to 255,
                // and the next call counts down to 245.
                pulse_fade = pulse_fade + pulse_speed;
                if (pulse_fade >= 255)
                {
                    pulse_fade = 255;
                    pulse_increasing = false;
                }
            }
            else
            {
                pulse_fade = pulse_fade - pulse_speed;
                if (pulse_fade <= 0)
                {
                    pulse_fade = 0;
                    pulse_increasing = true;
                }
            }
        }

        /// <summary>
        /// Slides each queued block left toward its slot's fixed x and keeps the queue packed
        /// toward next1. move records whether any block slid this call, so the conveyor belt
        /// animates only while something travels on it.
        /// </summary>
        void Conveyor_Control()
        {
            int move = 0;
            if (next1.block >= 0 && block[next1.block].v.X > next1.v.X)
            {
                // The step is 4 pixels in hdmode 2 and 2 pixels otherwise. A block stops once its
                // x is no longer greater than the slot's x; the position is not snapped, so a
                // distance that is not a multiple of the step ends slightly past the slot.
                if (hdmode == 2)
                {
                    block[next1.block].v.X -= 4;
                    move = 1;
                }
                else
                {
                    block[next1.block].v.X -= 2;
                    move = 1;
                }
            }
            if (next2.block >= 0 && block[next2.block].v.X > next2.v.X)
            {
                if (hdmode == 2)
                {
                    block[next2.block].v.X -= 4;
                    move = 1;
                }
                else
                {
                    block[next2.block].v.X -= 2;
                    move = 1;
                }
            }
            if (next3.block >= 0 && block[next3.block].v.X > next3.v.X)
            {
                if (hdmode == 2)
                {
                    block[next3.block].v.X -= 4;
                    move = 1;
                }
                else
                {
                    block[next3.block].v.X -= 2;
                    move = 1;
                }
            }
            // An empty rear slot is refilled from newblock at next3's fixed position. A negative
            // result leaves it empty until a later call.
            if (next3.block == -1)
            {
                next3.block = newblock(Z);
                if (next3.block >= 0)
                {
                    block[next3.block].v.X = next3.v.X;
                    block[next3.block].v.Y = next3.v.Y;
                }
            }
            // Promotion runs back to front, so in one call a block can go from next3 to next2 and
            // on to next1. Only the slot index changes at once; the pixel slide toward the new
            // slot happens over the next calls.
            if (next3.block >= 0 && next2.block == -1)
            {
                next2.block = next3.block;
                next3.block = -1;
            }
            if (next2.block >= 0 && next1.block == -1)
            {
                next1.block = next2.block;
                next2.block = -1;
            }
            // The belt frame cycles 0 to 3, advancing once per call in which any queued block
            // moved.
            if (move == 1)
            {
                conveyor.frame++;
                if (conveyor.frame > 3)
                {
                    conveyor.frame = 0;
                }
            }
        }

        /// <summary>
        /// Drives gravity for every active block. A resting block with an empty cell below starts
        /// falling into it, and a falling block lands once its pixel y reaches its row's top edge.
        /// </summary>
        void Falling_Blocks()
        {
            for (int index = 0; index < max_blocks; index++)
            {
                if (block[index].status == 1 && block[index].dir == DOWN)
                {
                    block[index].v.Y += gravity;
                    // The target row gy was already advanced when the fall began, so landing only
                    // has to finalise that cell.
                    if (block[index].v.Y >= puzzle_y + block[index].gy * tilesize_y)
                    {
                        block[index].dir = NONE;
                        // num gets the block's slot index only on landing. Until then the cell
                        // shows the colour character in grid but holds -1 in num, so
                        // Destroy_Blocks skips blocks that are still falling.
                        grid[block[index].gy, block[index].gx] = color2char(block[index].color);
                        num[block[index].gy, block[index].gx] = index;
                        // Clearing is_checked lets Color_Change apply this block's neighbour
                        // recolouring once more at its new resting place.
                        block[index].is_checked = false;
                        // Any character other than '.' below the landing cell counts as a hit and
                        // raises the sound flag.
                        if (grid[block[index].gy + 1, block[index].gx] != '.')
                        {
                            sound_hit = true;
                        }
                    }
                }
                // Held and queued blocks are excluded because they sit off the grid. A block that
                // landed earlier in this same pass can start its next fall right away, so a block
                // drops through several empty cells without pausing.
                if (block[index].status == 1 && block[index].dir == NONE && grid[block[index].gy + 1, block[index].gx] == '.' && index != grabber.block && index != next1.block && index != next2.block && index != next3.block)
                {
                    block[index].dir = DOWN;
                    // The old cell is emptied in both grid and num, and the new cell is claimed in
                    // grid at once, so no other block can fall into it.
                    grid[block[index].gy, block[index].gx] = '.';
                    num[block[index].gy, block[index].gx] = -1;
                    block[index].gy++;
                    grid[block[index].gy, block[index].gx] = color2char(block[index].color);
                }
            }
        }

        /// <summary>
        /// Makes each resting block recolour its neighbours once per landing, or once after
        /// is_checked was otherwise cleared. Only the cells below, left and right are examined,
        /// never the cell above.
        /// </summary>
        void Color_Change()
        {
            for (int index = 0; index < max_blocks; index++)
            {
                int y = block[index].gy;
                int x = block[index].gx;
                // is_checked is set before the neighbour tests, so a block is processed once even
                // if nothing next to it changes.
                if (block[index].status == 1 && block[index].is_checked == false)
                {
                    if (block[index].dir == NONE)
                    {
                        block[index].is_checked = true;
                        // Each colour changes two neighbour characters to two results, applied
                        // through changecolor. For example, an R block turns a 'B' neighbour into
                        // P and a 'Y' neighbour into O. The two tests on the same cell run in
                        // sequence, so the second sees the character left by the first.
                        if (block[index].color == R)
                        {
                            if (grid[y + 1, x] == 'B')
                            {
                                changecolor(y + 1, x, P);
                            }
                            if (grid[y + 1, x] == 'Y')
                            {
                                changecolor(y + 1, x, O);
                            }
                            if (grid[y, x - 1] == 'B')
                            {
                                changecolor(y, x - 1, P);
                            }
                            if (grid[y, x - 1] == 'Y')
                            {
                                changecolor(y, x - 1, O);
                            }
                            if (grid[y, x + 1] == 'B')
                            {
                                changecolor(y, x + 1, P);
                            }
                            if (grid[y, x + 1] == 'Y')
                            {
                                changecolor(y, x + 1, O);
                            }
                        }
                        else if (block[index].color == O)
                        {
                            if (grid[y + 1, x] == 'P')
                            {
                                changecolor(y + 1, x, R);
                            }
                            if (grid[y + 1, x] == 'G')
                            {
                                changecolor(y + 1, x, Y);
                            }
                            if (grid[y, x - 1] == 'P')
                            {
                                changecolor(y, x - 1, R);
                            }
                            if (grid[y, x - 1] == 'G')
                            {
                                changecolor(y, x - 1, Y);
                            }
                            if (grid[y, x + 1] == 'P')
                            {
                                changecolor(y, x + 1, R);
                            }
                            if (grid[y, x + 1] == 'G')
                            {
                                changecolor(y, x + 1, Y);
                            }
                        }
                        else if (block[index].color == Y)
                        {
                            if (grid[y + 1, x] == 'R')
                            {
                                changecolor(y + 1, x, O);
                            }
                            if (grid[y + 1, x] == 'B')
                            {
                                changecolor(y + 1, x, G);
                            }
                            if (grid[y, x - 1] == 'R')
                            {
                                changecolor(y, x - 1, O);
                            }
                            if (grid[y, x - 1] == 'B')
                            {
                                changecolor(y, x - 1, G);
                            }
                            if (grid[y, x + 1] == 'R')
                            {
                                changecolor(y, x + 1, O);
                            }
                            if (grid[y, x + 1] == 'B')
                            {
                                changecolor(y, x + 1, G);
                            }
                        }
                        else if (block[index].color == G)
                        {
                            if (grid[y + 1, x] == 'O')
                            {
                                changecolor(y + 1, x, Y);
                            }
                            if (grid[y + 1, x] == 'P')
                            {
                                changecolor(y + 1, x, B);
                            }
                            if (grid[y, x - 1] == 'O')
                            {
                                changecolor(y, x - 1, Y);
                            }
                            if (grid[y, x - 1] == 'P')
                            {
                                changecolor(y, x - 1, B);
                            }
                            if (grid[y, x + 1] == 'O')
                            {
                                changecolor(y, x + 1, Y);
                            }
                            if (grid[y, x + 1] == 'P')
                            {
                                changecolor(y, x + 1, B);
                            }
                        }
                        else if (block[index].color == B)
                        {
                            if (grid[y + 1, x] == 'Y')
                            {
                                changecolor(y + 1, x, G);
                            }
                            if (grid[y + 1, x] == 'R')
                            {
                                changecolor(y + 1, x, P);
                            }
                            if (grid[y, x - 1] == 'Y')
                            {
                                changecolor(y, x - 1, G);
                            }
                            if (grid[y, x - 1] == 'R')
                            {
                                changecolor(y, x - 1, P);
                            }
                            if (grid[y, x + 1] == 'Y')
                            {
                                changecolor(y, x + 1, G);
                            }
                            if (grid[y, x + 1] == 'R')
                            {
                                changecolor(y, x + 1, P);
                            }
                        }
                        else if (block[index].color == P)
                        {
                            if (grid[y + 1, x] == 'G')
                            {
                                changecolor(y + 1, x, B);
                            }
                            if (grid[y + 1, x] == 'O')
                            {
                                changecolor(y + 1, x, R);
                            }
                            if (grid[y, x - 1] == 'G')
                            {
                                changecolor(y, x - 1, B);
                            }
                            if (grid[y, x - 1] == 'O')
                            {
                                changecolor(y, x - 1, R);
                            }
                            if (grid[y, x + 1] == 'G')
                            {
                                changecolor(y, x + 1, B);
                            }
                            if (grid[y, x + 1] == 'O')
                            {
                                changecolor(y, x + 1, R);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks blocks for removal in two passes over the grid interior: rows 1 to tiles_y-2 and
        /// columns 1 to 6. The first pass finds runs of three matching colour cells and handles the
        /// two special characters 'K' and 'Q'. The second pass spreads each run mark to touching
        /// blocks of the same colour. Nothing is removed here; Block_Animations does that for
        /// change -1.
        /// </summary>
        void Destroy_Blocks()
        {
            int x;
            int y;
            for (y = 1; y < (tiles_y - 1); y++)
            {
                for (x = 1; x < 7; x++)
                {
                    // Only landed blocks are tested, since num is set on landing, and only cells
                    // whose character iscolor accepts.
                    if (num[y, x] >= 0 && iscolor(grid[y, x]))
                    {
                        // A horizontal run is three equal characters centred on (y,x). It is
                        // marked only when all three blocks are at rest and idle (change 0), so a
                        // block already animating cannot join a second run.
                        if (num[y, x - 1] >= 0 && num[y, x + 1] >= 0 && grid[y, x - 1] == grid[y, x] && grid[y, x + 1] == grid[y, x])
                        {
                            if (block[num[y, x - 1]].dir == NONE && block[num[y, x]].dir == NONE && block[num[y, x + 1]].dir == NONE && block[num[y, x - 1]].change == 0 && block[num[y, x]].change == 0 && block[num[y, x + 1]].change == 0)
                            {
                                // change -2 means the block is waiting to spread its mark in the
                                // second pass, which turns it into -1.
                                block[num[y, x - 1]].change = -2;
                                block[num[y, x]].change = -2;
                                block[num[y, x + 1]].change = -2;
                                sound_destroy = true;
                                // The flash colour is taken from the centre block of the run.
                                color_flasher(block[num[y, x]]);
                            }
                        }
                        // The vertical test works like the horizontal one, with the run centred on
                        // (y,x) going up and down.
                        if (num[y - 1, x] >= 0 && num[y + 1, x] >= 0 && grid[y - 1, x] == grid[y, x] && grid[y + 1, x] == grid[y, x])
                        {
                            if (block[num[y - 1, x]].dir == NONE && block[num[y, x]].dir == NONE && block[num[y + 1, x]].dir == NONE && block[num[y - 1, x]].change == 0 && block[num[y, x]].change == 0 && block[num[y + 1, x]].change == 0)
                            {
                                block[num[y - 1, x]].change = -2;
                                block[num[y, x]].change = -2;
                                block[num[y + 1, x]].change = -2;
                                sound_destroy = true;
                                color_flasher(block[num[y, x]]);
                            }
                        }
                    }
                    // This second check does not require iscolor, so it also reaches 'K' and 'Q'
                    // cells.
                    if (num[y, x] >= 0)
                    {
                        // A resting, idle 'K' block removes itself and every landed, resting
                        // neighbour in the four directions whose change is 0 or below, whatever
                        // that neighbour's colour, and emits smoke at its own centre.
                        if (grid[y, x] == 'K')
                        {
                            if (block[num[y, x]].dir == NONE && block[num[y, x]].change == 0)
                            {
                                block[num[y, x]].change = -1;
                                particle_smoke(Convert.ToInt16(block[num[y, x]].v.X + tilesize_x / 2), Convert.ToInt16(block[num[y, x]].v.Y + tilesize_y / 2));
                                if (num[y, x - 1] > -1 && block[num[y, x - 1]].dir == NONE && block[num[y, x - 1]].change <= 0)
                                {
                                    block[num[y, x - 1]].change = -1;
                                }
                                if (num[y, x + 1] >= 0 && block[num[y, x + 1]].dir == NONE && block[num[y, x + 1]].change <= 0)
                                {
                                    block[num[y, x + 1]].change = -1;
                                }
                                if (num[y + 1, x] >= 0 && block[num[y + 1, x]].dir == NONE && block[num[y + 1, x]].change <= 0)
                                {
                                    block[num[y + 1, x]].change = -1;
                                }
                                if (num[y - 1, x] >= 0 && block[num[y - 1, x]].dir == NONE && block[num[y - 1, x]].change <= 0)
                                {
                                    block[num[y - 1, x]].change = -1;
                                }
                                sound_destroy = true;
                            }
                        }
                        // A resting, idle 'Q' block recolours itself and the neighbours left,
                        // right and below that isblock accepts, each to a random value from 0 to
                        // 6. Its own colour becomes the value changecolor returns.
                        if (grid[y, x] == 'Q')
                        {
                            if (block[num[y, x]].dir == NONE && block[num[y, x]].change == 0)
                            {
                                block[num[y, x]].color = changecolor(y, x, rnd.Next(0, 7));
                                if (isblock(grid[y, x - 1]))
                                {
                                    changecolor(y, x - 1, rnd.Next(0, 7));
                                }
                                if (isblock(grid[y, x + 1]))
                                {
                                    changecolor(y, x + 1, rnd.Next(0, 7));
                                }
                                if (isblock(grid[y + 1, x]))
                                {
                                    changecolor(y + 1, x, rnd.Next(0, 7));
                                }
                                // Two particle bursts start from the block's centre, one in its
                                // new colour and one in white. Each takes a slot from
                                // free_particle.
                                particle_effect[free_particle()].create(color2sprite(block[num[y, x]].color), 150, Convert.ToInt16(block[num[y, x]].v.X + tilesize_x / 2), Convert.ToInt16(block[num[y, x]].v.Y + tilesize_y / 2), screen_width, screen_height, 0, 360, 4, 3, -0.01, 255, -1, 0);
                                particle_effect[free_particle()].create(particle_white, 75, Convert.ToInt16(block[num[y, x]].v.X + tilesize_x / 2), Convert.ToInt16(block[num[y, x]].v.Y + tilesize_y / 2), screen_width, screen_height, 0, 360, 3, 3, -0.01, 255, -1, 0);
                            }
                        }
                    }
                }
            }

            // destroy_checked is cleared for every slot so that each flood fill starts fresh.
            int z;
            for (z = 0; z < max_blocks; z++)
            {
                block[z].destroy_checked = false;
            }
            // The flood fill repeats full scans until one finds no -2 left. Every block it reaches
            // is set to -1 and marked destroy_checked, and a marked block is never set to -2
            // again, so the loop ends. Each scan can grow a group by several cells, because a
            // neighbour marked further along in scan order is handled in that same scan.
            int next = 1;
            while (next == 1)
            {
                next = 0;
                for (int y2 = 1; y2 < (tiles_y - 1); y2++)
                {
                    for (int x2 = 1; x2 < 7; x2++)
                    {
                        // When this loop ends, no landed block in the scanned area still holds
                        // change -2.
                        if (num[y2, x2] >= 0 && block[num[y2, x2]].change == -2)
                        {
                            next = 1;
                            block[num[y2, x2]].change = -1;
                            block[num[y2, x2]].destroy_checked = true;
                            // A neighbour joins when it has the same colour, is at rest, has a
                            // change of 0 or -1, and has not been handled yet. For example, a run
                            // of three in a row of four equal blocks pulls in the fourth block.
                            if (num[y2, x2 - 1] >= 0 && block[num[y2, x2 - 1]].color == block[num[y2, x2]].color && block[num[y2, x2 - 1]].change <= 0 && block[num[y2, x2 - 1]].change >= -1 && block[num[y2, x2 - 1]].dir == NONE && block[num[y2, x2 - 1]].destroy_checked == false)
                            {
                                block[num[y2, x2 - 1]].change = -2;
                            }
                            if (num[y2, x2 + 1] >= 0 && block[num[y2, x2 + 1]].color == block[num[y2, x2]].color && block[num[y2, x2 + 1]].change <= 0 && block[num[y2, x2 + 1]].change >= -1 && block[num[y2, x2 + 1]].dir == NONE && block[num[y2, x2 + 1]].destroy_checked == false)
                            {
                                block[num[y2, x2 + 1]].change = -2;
                            }
                            if (num[y2 - 1, x2] >= 0 && block[num[y2 - 1, x2]].color == block[num[y2, x2]].color && block[num[y2 - 1, x2]].change <= 0 && block[num[y2 - 1, x2]].change >= -1 && block[num[y2 - 1, x2]].dir == NONE && block[num[y2 - 1, x2]].destroy_checked == false)
                            {
                                block[num[y2 - 1, x2]].change = -2;
                            }
                            if (num[y2 + 1, x2] >= 0 && block[num[y2 + 1, x2]].color == block[num[y2, x2]].color && block[num[y2 + 1, x2]].change <= 0 && block[num[y2 + 1, x2]].change >= -1 && block[num[y2 + 1, x2]].dir == NONE && block[num[y2 + 1, x2]].destroy_checked == false)
                            {
                                block[num[y2 + 1, x2]].change = -2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the screen flash and picks the solid sprite that matches the given block's
        /// colour. Any colour outside the six keeps the sprite from the previous flash.
        /// </summary>
        void color_flasher(Block b)
        {
            // reset comes before init, so a flash already running is restarted rather than
            // layered.
            color_flash.reset();
            color_flash.init(128, 0, 10);
            if (b.color == R)
            {
                color_flash_sprite = solid_red;
            }
            else if (b.color == O)
            {
                color_flash_sprite = solid_orange;
            }
            else if (b.color == Y)
            {
                color_flash_sprite = solid_yellow;
            }
            else if (b.color == G)
            {
                color_flash_sprite = solid_green;
            }
            else if (b.color == B)
            {
                color_flash_sprite = solid_blue;
            }
            else if (b.color == P)
            {
                color_flash_sprite = solid_purple;
            }
        }

        /// <summary>
        /// Advances each active block's animation according to change. At 0 the block idles; 1
        /// plays frames 2 to 5 and 2 plays frames 6 to 9, both ending on frame 1 with change back
        /// to 0; -1 removes the block. count accumulates only while change is nonzero and is reset
        /// each time a step is taken, so steps come every delay calls.
        /// </summary>
        void Block_Animations()
        {
            for (int index = 0; index < max_blocks; index++)
            {
                if (block[index].status == 1)
                {
                    if (block[index].change != 0)
                    {
                        block[index].count++;
                    }
                    if (block[index].change == 0)
                    {
                        // Colours below 6 blink to frame 1 with a 1 in 150 chance per call and
                        // blink back with a 1 in 15 chance.
                        if (block[index].color < 6)
                        {
                            if (block[index].frame == 0 && rnd.Next(0, 150) == 0)
                            {
                                block[index].frame = 1;
                            }
                            else if (block[index].frame != 0 && rnd.Next(0, 15) == 0)
                            {
                                block[index].frame = 0;
                            }
                        }
                        else if (block[index].color == M)
                        {
                            block[index].frame = 0;
                        }
                        else if (block[index].color == Q)
                        {
                            // The rainbow block picks a random face about once in every 10
                            // updates, and cycles colorframe through 0 to 23 at its own glowdelay
                            // pace.
                            if (rnd.Next(10) == 0)
                            {
                                block[index].frame = rnd.Next(0, 6);
                            }
                            block[index].glowcount++;
                            if (block[index].glowcount >= block[index].glowdelay)
                            {
                                block[index].glowcount = 0;
                                block[index].colorframe++;
                                if (block[index].colorframe > 23)
                                {
                                    block[index].colorframe = 0;
                                }
                            }
                        }
                    }
                    else if (block[index].change == 1 && block[index].count >= block[index].delay)
                    {
                        // Each of these branches acts only after count reaches delay. For example,
                        // with delay 3, change 1 takes frames 0 to 2 to 3 to 4 to 5 to 1, about 3
                        // calls per step.
                        block[index].count = 0;
                        if (block[index].frame == 0 || block[index].frame == 1)
                        {
                            block[index].frame = 2;
                        }
                        else if (block[index].frame >= 2 && block[index].frame <= 4)
                        {
                            block[index].frame++;
                        }
                        else if (block[index].frame == 5)
                        {
                            block[index].frame = 1;
                            block[index].change = 0;
                        }
                    }
                    else if (block[index].change == 2 && block[index].count >= block[index].delay)
                    {
                        // Same pattern as change 1, using frames 6 to 9 instead of 2 to 5.
                        block[index].count = 0;
                        if (block[index].frame == 0 || block[index].frame == 1)
                        {
                            block[index].frame = 6;
                        }
                        else if (block[index].frame >= 6 && block[index].frame <= 8)
                        {
                            block[index].frame++;
                        }
                        else if (block[index].frame == 9)
                        {
                            block[index].frame = 1;
                            block[index].change = 0;
                        }
                    }
                    else if (block[index].change == -1 && block[index].count >= block[index].delay)
                    {
                        // Removal uses one of two animations, chosen by colour: colours below K
                        // shrink, and K itself plays frames 5 to 8. Other colours at -1 only have
                        // count reset.
                        block[index].count = 0;
                        // For example, with height 40 and 10 removed per step, the block is freed
                        // on its fourth step. goal_block is cleared to 0, so Check_Win stops
                        // counting it.
                        if (block[index].color < K)
                        {
                            block[index].frame = 1;
                            // Cleared colour blocks shrink by 10 pixels each step; the slot
                            // is freed and its grid and num cells emptied only once height reaches
                            // zero, and height is restored to one tile so the slot can be reused.
                            block[index].height -= 10;
                            if (block[index].height <= 0)
                            {
                                block[index].status = 0;
                                block[index].change = 0;
                                block[index].frame = 0;
                                block[index].dir = NONE;
                                block[index].goal_block = 0;
                                grid[block[index].gy, block[index].gx] = '.';
                                num[block[index].gy, block[index].gx] = -1;
                                block[index].height = tilesize_y;
                            }
                        }
                        else if (block[index].color == K)
                        {
                            // A K block jumps to frame 5, steps up to 8, and is freed on the step
                            // after it shows frame 8. Its goal_block is set to -1, not 0.
                            if (block[index].frame < 5)
                            {
                                block[index].frame = 5;
                            }
                            else if (block[index].frame < 8)
                            {
                                block[index].frame++;
                            }
                            else if (block[index].frame == 8)
                            {
                                block[index].status = 0;
                                block[index].change = 0;
                                block[index].frame = 0;
                                block[index].dir = NONE;
                                block[index].goal_block = -1;
                                grid[block[index].gy, block[index].gx] = '.';
                                num[block[index].gy, block[index].gx] = -1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blinks the large block to frame 1 with a 1 in 40 chance per call and back to 0 with a 1
        /// in 30 chance.
        /// </summary>
        void big_block_animation()
        {
            if (big_purple.frame == 0 && rnd.Next(0, 40) == 0)
            {
                big_purple.frame = 1;
            }
            else if (big_purple.frame != 0 && rnd.Next(0, 30) == 0)
            {
                big_purple.frame = 0;
            }
        }

        /// <summary>
        /// Counts timer.time down by one each time the whole-seconds part of total game time
        /// changes. Seconds in which the options screen or the system guide is visible are skipped
        /// rather than saved up for later.
        /// </summary>
        void Timer_Control(Microsoft.Xna.Framework.GameTime game_time)
        {
            current_time = game_time.TotalGameTime;
            // Comparing only the seconds component means a change is noticed once per second,
            // whatever the frame rate.
            if (timer.last != current_time.Seconds)
            {
                // The paused check wraps only the decrement. timer.last is still updated below, so
                // unpausing does not release a backlog of seconds.
                if ((display_options == false) && (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false))
                {
                    if (timer.last > current_time.Seconds)
                    {
                        // Seconds wraps from 59 to 0, so last is pulled down to stay below the new
                        // value by 60, and time still drops
                        // by only one per wrap.
                        timer.last -= 60;
                    }
                    // timer.time is not clamped here and can go below zero; Check_Win treats 0 or
                    // below as expired.
                    timer.time--;
                }
                timer.last = current_time.Seconds;
            }
        }

        /// <summary>
        /// Ends an active game. It is won when no active block still has goal_block 1. Otherwise it
        /// is lost when the board has no empty cell and nothing is moving or animating, or when the
        /// timer option is on and time has run out. A loss has to be seen on two calls in a row
        /// before the game ends.
        /// </summary>
        void Check_Win()
        {
            if (Game_Active)
            {
                // game_won starts true and any remaining active goal block clears it. With no goal
                // blocks at all, the game is won on the first call.
                game_won = true;
                for (int index = 0; index < max_blocks; index++)
                {
                    // Freed slots have goal_block 0 or -1, so cleared goal blocks stop blocking
                    // the win even before status changes. The status check also excludes inactive
                    // slots.
                    if (block[index].goal_block == 1 && block[index].status == 1)
                    {
                        game_won = false;
                    }
                }
                if (game_won)
                {
                    Game_Active = false;
                    sound_win = true;
                    if (cue_bg != null)
                    {
                        if (cue_bg.IsPlaying)
                        {
                            cue_bg.Stop(AudioStopOptions.AsAuthored);
                        }
                    }
                }
                else
                {
                    // game_lost starts true and is cleared by any empty cell or any activity.
                    game_lost = true;
                    for (int y = 1; y < (tiles_y); y++)
                    {
                        // This checks rows 1 to tiles_y-1 and columns 0 to 7, a wider area than
                        // Destroy_Blocks scans. Any '.' there means a block could still be placed.
                        for (int x = 0; x < (1 + 5 + 1 + 1); x++)
                        {
                            if (grid[y, x] == '.')
                            {
                                game_lost = false;
                            }
                        }
                    }
                    // Every slot is checked, active or not. Freed slots are reset to dir NONE and
                    // change 0, so only real motion or animation holds off the loss.
                    for (int index = 0; index < max_blocks; index++)
                    {
                        if (block[index].dir != NONE || block[index].change != 0)
                        {
                            game_lost = false;
                        }
                    }
                    // An expired timer forces the loss even with empty cells left, but it still
                    // goes through the two-call confirmation below.
                    if (option_timer == true && timer.time <= 0)
                    {
                        game_lost = true;
                    }
                    if (game_lost)
                    {
                        // The first call that sees a loss only arms game_check_lost. The game ends
                        // if the next call sees a loss again; any call without one disarms it
                        // through the else branch.
                        if (game_check_lost == false)
                        {
                            game_check_lost = true;
                            game_lost = false;
                        }
                        else if (game_check_lost == true)
                        {
                            Game_Active = false;
                            sound_lose = true;
                            if (cue_bg != null)
                            {
                                if (cue_bg.IsPlaying)
                                {
                                    cue_bg.Stop(AudioStopOptions.AsAuthored);
                                }
                            }
                        }
                    }
                    else
                    {
                        game_check_lost = false;
                    }
                }
            }
        }
    }
}
