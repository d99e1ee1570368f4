/*
 * Declares the game's plain data records as mutable structs with public fields and no methods, so
 * each one starts with every number at zero, every Vector2 at (0, 0) and every bool false. Because
 * they are value types, assigning one or reading it out of a collection copies it. A change must
 * therefore be written back through the array element or variable that holds it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Blockhead
{
    public struct Block
    {
        public Vector2 v;
        public int gx;
        public int gy;
        public int dir;
        public int color;
        public int status;
        public int change;
        public int frame;
        public int count;
        public bool is_checked;
        public bool destroy_checked;
        public int goal_block;
        public int glowcount;
        public int glowdelay;
        public int colorframe;
        public int delay;
        public int height;
    }

    public struct Chart
    {
        public Vector2 v;
        public Vector2 v0;
        public Vector2 v1;
        public Vector2 v2;
        public Vector2 v3;
        public int block0;
        public int block1a;
        public int block1b;
        public int block2a;
        public int block2b;
        public int arrow1;
        public int arrow2;
    }

    public struct Conveyor
    {
        public Vector2 v1;
        public Vector2 v2;
        public Vector2 v3;
        public int frame;
    }

    public struct Grabber
    {
        public Vector2 v;
        public int gx;
        public int gy;
        public int dir;
        public int wantmove;
        public int movespeed;
        public int status;
        public int block;
    }

    public struct Next_Block
    {
        public Vector2 v;
        public int block;
    }

    /// <summary>
    /// Inside namespace Blockhead this name hides System.Object, so an unqualified Object here
    /// means this struct, while the lowercase object keyword still means System.Object.
    /// </summary>
    public struct Object
    {
        public Vector2 v;
        public int dir;
        public int gx;
        public int gy;
        public int frame;
        public int last_frame;
        public int count;
        public int delay;
    }

    public struct Timer
    {
        public Vector2 v;
        public int time;
        public int last;
    }
}
