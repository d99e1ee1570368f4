/*
 * Renders one frame and picks what to draw from GameState: the zooming intro splash with its
 * lightning and white-flash faders, the play screen, the title menu, the two instruction pages, or
 * the rotating credits backdrop. All drawing goes through one SpriteBatch, which is opened in
 * Immediate mode with alpha blending and closed at the end, so sprites land in call order and each
 * later draw covers the earlier ones. The method also moves some animation state forward on every
 * call: the intro size, the credits rotation and firework launches after a win. It then runs
 * either Fade_Control or the wait counter, so these effects advance once per Draw call. Pixel
 * sizes scale with hdmode: the branches test for 2 and otherwise use the half-size sprite-sheet
 * coordinates.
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
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
		#region Draw_Related
		/// <summary>
		/// game_time is used only by the Fade_Control call at the end; the frame's animation steps
		/// are counted per call, not by elapsed time.
		/// </summary>
		protected override void Draw(GameTime game_time)
		{
			// z serves three purposes in turn: the 0/1 checkerboard phase of the wall grid, then
			// the block index, then the particle-effect index.
			int z;
			int col, row;
			Vector2 v;
			// origin and dest_v are used only by the CREDITS branch.
			Vector2 origin = Vector2.Zero;
			Vector2 dest_v = Vector2.Zero;
			// texture_portion is reused across the whole frame, sometimes as a source rectangle
			// and for blocks as a destination rectangle. Each section sets the fields it relies on
			// before it draws.
			Rectangle texture_portion = Rectangle.Empty;
			Rectangle texture_portion_2 = Rectangle.Empty;

			// Anything a state does not draw, such as an unmatched background index, stays black.
			GraphicsDevice.Clear(Color.Black);

			// In Immediate mode every Draw is sent at once in call order. The faders, expanders,
			// bouncers and pingponger can draw into this same batch between the direct calls, and
			// layering follows the order of the code.
			spriteBatch.Begin(SpriteSortMode.Immediate,BlendState.AlphaBlend);

			switch(GameState)
			{
				case INTRO:
				// center to the middle of the screen
				intro_rect.X = Convert.ToInt16(splash.v.X)
					- Convert.ToInt16(intro_width / 2.0);
				intro_rect.Y = Convert.ToInt16(splash.v.Y)
					- Convert.ToInt16(intro_height / 2.0);
				// The size is rounded the same way. Because both dimensions grow by the same
				// intro_speed, their difference stays fixed while their ratio changes.
				intro_rect.Width = Convert.ToInt16(intro_width);
				intro_rect.Height = Convert.ToInt16(intro_height);
				
				// The lightning fader draws only while activated, and it comes before the splash
				// so that it sits behind it. Once a fade reports it is no longer running, reset()
				// is called on the same frame.
				if(intro_lightning_fader.activated==true)
				{
					intro_lightning_fader.fade(spriteBatch,intro_lightning_random,intro_lightning.v);
					if(intro_lightning_fader.running==false)
					{
						intro_lightning_fader.reset();
					}
				}
				// The splash lies above the lightning and below the white flash.
				spriteBatch.Draw(splash_sprite,intro_rect,Color.White);

				// The flash is drawn from the screen origin after the splash, so solid_white
				// covers the splash while it fades. It is reset as soon as it stops running, like
				// the lightning.
				if(intro_flash_fader.activated==true)
				{
					intro_flash_fader.fade(spriteBatch,solid_white,Vector2.Zero);

					if(intro_flash_fader.running==false)
					{
						intro_flash_fader.reset();
					}
				}

				// Growth happens here in Draw, so the zoom rate follows the draw rate. The
				// enlarged size is used on the next call, not this one.
				intro_width += intro_speed;
				intro_height += intro_speed;

				break;
				// Play screen, back to front: background, flash, chart, wall, conveyor, lightning
				// streak, blocks, side box, grabber and cable, counters, timer, border, particles,
				// win/lose banner, fade layer, and the options overlay.
				case GAME:

				v.X=screen_x_offset;
				v.Y=screen_y_offset;
				
				// background
				if(background == 1)
				{
					// Only background values 1 through 6 draw an image. Any other value leaves the
					// cleared black showing.
					spriteBatch.Draw(bg1,v,Color.White);
				}
				else if(background == 2)
				{
					spriteBatch.Draw(bg2,v,Color.White);
				}
				else if(background == 3)
				{
					spriteBatch.Draw(bg3,v,Color.White);
				}
				else if(background == 4)
				{
					spriteBatch.Draw(bg4,v,Color.White);
				}
				else if(background == 5)
				{
					spriteBatch.Draw(bg5,v,Color.White);
				}
				else if(background == 6)
				{
					spriteBatch.Draw(bg6,v,Color.White);
				}
				
				// The colour flash sits between the background and the chart. Unlike the intro
				// faders, it is not reset here.
				if(color_flash.activated==true)
				{
					color_flash.fade(spriteBatch,color_flash_sprite,Vector2.Zero);
				}
				
				// The chart image is drawn first, and the cells below go on top of it.
				spriteBatch.Draw(chart_sprite,chart.v,Color.White);

				// Chart cells are square, 20 times hdmode on a side. The same rectangle
				// is reused for all six chart pieces below.
				texture_portion.Width = 20*hdmode;
				texture_portion.Height = 20*hdmode;
				// Chart cells are 20 px with a 1 px gutter, giving a row stride of 21 that starts
				// at 1; at hdmode 2 they are 40 px with a stride of 41. For example, block0 = 3 at
				// hdmode 2 gives source Y = 1 + 3*41 = 124.
				if(hdmode==2)
				{
					// The block0 cell goes in the v0 column on the first row (v1.Y) and again on
					// the second row (v2.Y).
					v.X=chart.v0.X;
					v.Y=chart.v1.Y;
					texture_portion.X=1;
					texture_portion.Y=1+chart.block0*41;
					spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);
				}
				else
				{
					v.X=chart.v0.X;
					v.Y=chart.v1.Y;
					texture_portion.X=1;
					texture_portion.Y=1+chart.block0*21;
					spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);
				}

				if(hdmode==2)
				{
					v.X=chart.v0.X;
					v.Y=chart.v2.Y;
					texture_portion.X=1;
					texture_portion.Y=1+chart.block0*41;
					spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);
				}
				else
				{
					v.X=chart.v0.X;
					v.Y=chart.v2.Y;
					texture_portion.X=1;
					texture_portion.Y=1+chart.block0*21;
					spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);
				}

				// chart "block cursor" & "down-arrow" graphics
				if(chart.block0<6)
				{
					// The two rows of block, arrow and block are drawn only while block0 is below
					// 6. Column X=1 of the sheet holds block cells. Arrow frames sit in the next
					// column, one cell plus two gutters in: 1+40+1 = 42, or 1+20+1 = 22.
					if(hdmode==2)
					{
						// First row at v1.Y: block1a in column v1, arrow1 in column v2, block1b in
						// column v3.
						v.X=chart.v1.X;
						v.Y=chart.v1.Y;
						texture_portion.X=1;
						texture_portion.Y=1+chart.block1a*41;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);

						v.X=chart.v2.X;
						v.Y=chart.v1.Y;
						texture_portion.X=42;
						texture_portion.Y=1+chart.arrow1*41;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);

						v.X=chart.v3.X;
						v.Y=chart.v1.Y;
						texture_portion.X=1;
						texture_portion.Y=1+chart.block1b*41;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);

						// Second row at v2.Y uses the same three columns with block2a, arrow2 and
						// block2b.
						v.X=chart.v1.X;
						v.Y=chart.v2.Y;
						texture_portion.X=1;
						texture_portion.Y=1+chart.block2a*41;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);
	
						v.X=chart.v2.X;
						v.Y=chart.v2.Y;
						texture_portion.X=42;
						texture_portion.Y=1+chart.arrow2*41;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);

						v.X=chart.v3.X;
						v.Y=chart.v2.Y;
						texture_portion.X=1;
						texture_portion.Y=1+chart.block2b*41;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);
					}
					else
					{
						// Half-size layout, identical except for the 21 px stride and the arrow
						// column at X=22.
						v.X=chart.v1.X;
						v.Y=chart.v1.Y;
						texture_portion.X=1;
						texture_portion.Y=1+chart.block1a*21;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);

						v.X=chart.v2.X;
						v.Y=chart.v1.Y;
						texture_portion.X=22;
						texture_portion.Y=1+chart.arrow1*21;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);

						v.X=chart.v3.X;
						v.Y=chart.v1.Y;
						texture_portion.X=1;
						texture_portion.Y=1+chart.block1b*21;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);

						v.X=chart.v1.X;
						v.Y=chart.v2.Y;
						texture_portion.X=1;
						texture_portion.Y=1+chart.block2a*21;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);
	
						v.X=chart.v2.X;
						v.Y=chart.v2.Y;
						texture_portion.X=22;
						texture_portion.Y=1+chart.arrow2*21;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);

						v.X=chart.v3.X;
						v.Y=chart.v2.Y;
						texture_portion.X=1;
						texture_portion.Y=1+chart.block2b*21;
						spriteBatch.Draw(chart_stuff_sprite,v,texture_portion,Color.White);
					}
				}

				// The wall grid starts at puzzle_x, puzzle_y and moves one tile per column and one
				// tile per row.
				v.X=puzzle_x;
				v.Y=puzzle_y;
				// draw tile <wall>s
				z=0;
				// z flips once per column and once more per row. With 8 columns (an even count),
				// each row begins with the opposite phase of the row before, so cell (row,col)
				// uses wall frame (row+col) mod 2. An odd column count would break this
				// checkerboard.
				for(row=0;row<tiles_y;row++) // grid rows
				{
					// The column count is fixed at 8 while the row count comes from tiles_y, so
					// grid must have at least tiles_y rows and 8 columns.
					for(col=0;col<8;col++)
					{
						// wall is made up of cells (indicated by a 'W')
						if(grid[row,col]=='W')
						{
							// wall_sprite holds two frames side by side with 1 px gutters: frame 0
							// at X=1 and frame 1 at tilesize_x+2.
							texture_portion.Width = tilesize_x;
							texture_portion.Height = tilesize_y;
							if(z==0)
							{
								texture_portion.X = 1;
								texture_portion.Y = 1;
								spriteBatch.Draw(wall_sprite,v,
								        		texture_portion,Color.White);						
							}
							if(z==1)
							{
								texture_portion.X = tilesize_x+2;
								texture_portion.Y = 1;
								spriteBatch.Draw(wall_sprite,v,
								        		texture_portion,Color.White);		
							}
						}
						// Position and phase advance for non-wall cells too, so every tile stays
						// aligned with its grid column.
						v.X = v.X + tilesize_x;
						z++;
						if(z>=2)
						{
							z=0;
						}
					}
					// At the end of a row, X returns to the left edge and Y steps down one tile.
					// The extra z flip gives the next row its opposite starting phase.
					v.X = puzzle_x;
					v.Y = v.Y + tilesize_y;
					z++;
					if(z>=2)
					{
						z=0;
					}
				} // end drawing the wall

				// draw the conveyor belt
				if(hdmode==2)
				{
					// The belt's left end piece is 66x20 (132x40 at hdmode 2). Animation frames
					// are stacked vertically with strides of 21 or 41 selected by conveyor.frame.
					texture_portion.X=1;
					texture_portion.Y=1+conveyor.frame*41;
					texture_portion.Width=132;
					texture_portion.Height=40;
				}
				else
				{
					texture_portion.X=1;
					texture_portion.Y=1+conveyor.frame*21;
					texture_portion.Width=66;
					texture_portion.Height=20;
				}
				// The end piece is drawn at conveyor.v1. The repeating section that follows starts
				// at conveyor.v2.X on the same row.
				spriteBatch.Draw(conveyor_sprite,conveyor.v1,texture_portion,Color.White);
				if(hdmode==2)
				{
					v.X=conveyor.v2.X;
					v.Y=conveyor.v1.Y;
					// The repeating section is the second column of the sheet: 64 wide at X=68, or
					// 128 wide at X=134 at hdmode 2, using the same frame row as the end piece.
					texture_portion.X=134;
					texture_portion.Y=1+conveyor.frame*41;
					texture_portion.Width=128;
					texture_portion.Height=40;
				}
				else
				{
					v.X=conveyor.v2.X;
					v.Y=conveyor.v1.Y;
					texture_portion.X=68;
					texture_portion.Y=1+conveyor.frame*21;
					texture_portion.Width=64;
					texture_portion.Height=20;
				}

				// The section is tiled rightward in steps of its own width (64*hdmode) until the
				// start passes the right screen edge. For example, starting at 66 with offset 0
				// and width 800, copies land at 66, 130, ..., 770, and the last one overhangs the
				// edge.
				while(v.X<(screen_x_offset+screen_width))
				{
					spriteBatch.Draw(conveyor_sprite,v,texture_portion,Color.White);
					v.X += 64*hdmode;
				}

				// draw lightning streak behind grabber
				if(grabber.block>-1)
				{
					// The streak is drawn only when grabber.block is not below 0. It sits one
					// grabber height (48 or 96 px) below grabber.v and comes before the blocks, so
					// blocks cover it. Its frames run horizontally with strides of 53 or 105.
					if(hdmode==2)
					{
						v.X = grabber.v.X; 
						v.Y = grabber.v.Y+96;
						texture_portion.X=1+lightning.frame*105;
						texture_portion.Y=1;
						texture_portion.Width=104;
						texture_portion.Height=32;
					}
					else
					{
						v.X = grabber.v.X; 
						v.Y = grabber.v.Y+48;
						texture_portion.X=1+lightning.frame*53;
						texture_portion.Y=1;
						texture_portion.Width=52;
						texture_portion.Height=16;
					}
					spriteBatch.Draw(lightning_sprite,v,texture_portion,Color.White);
				}

				// From here, texture_portion is the destination rectangle for each block and
				// texture_portion_2 is the source cell.
				texture_portion.Width = tilesize_x;

				// The source cell is always a full tile.
				texture_portion_2.Width = tilesize_x;
				texture_portion_2.Height = tilesize_y;

				// draw blocks (loop through entire structure array)
				for(z=0;z<max_blocks;z++)
				{
					// Every slot up to max_blocks is scanned; only live blocks (status 1) are drawn.
					if(block[z].status==1) // block live on grid
					{
						// The destination is bottom-aligned within the tile. For example, with
						// tilesize_y = 40 and height = 10, Y moves down 30 and the rectangle is 10
						// tall. The full-height source is scaled into it, so a short block appears
						// squashed against the tile bottom. Only the plain-colour path uses this
						// rectangle.
						texture_portion.X = Convert.ToInt16(block[z].v.X);
						texture_portion.Y = Convert.ToInt16(block[z].v.Y)+tilesize_y-block[z].height;
						texture_portion.Height = block[z].height;
						
						//draw frame
						if(block[z].goal_block==1 && block[z].change!=-1)
						{
							// pulse_fade, in the range 0 to 255, maps to an opacity of 0 to 1, and
							// Color.White is multiplied by it. The frame goes beneath the block
							// and appears only on goal blocks whose change is not -1.
							float opacity = Convert.ToSingle(pulse_fade/255.0);

							spriteBatch.Draw(frame_sprite,block[z].v,
									Color.White*opacity);	
							
						}

						// draw block
						if(block[z].color==Q)
						{			
							// Rainbow (Q) blocks use two layers from rainbow_sprite. Row 0, chosen
							// by colorframe, goes underneath, and row 1, chosen by frame, goes on
							// top. Both are drawn full size at block.v, not in the squashed
							// rectangle.
							texture_portion_2.X = tilesize_x * block[z].colorframe;
							texture_portion_2.Y = 0;
							
							spriteBatch.Draw(rainbow_sprite,block[z].v,
							        texture_portion_2,
							        Color.White);

							texture_portion_2.X = tilesize_x * block[z].frame;
							texture_portion_2.Y = tilesize_y;

							spriteBatch.Draw(rainbow_sprite,block[z].v,
							        texture_portion_2,
							        Color.White);
						}
						else
						{
							texture_portion_2.X = 0;
							// Row 8 of the block sheet holds the pulse overlay. It is used only
							// for frozen (K) blocks whose change is not -1, and it is drawn beneath
							// the block itself.
							texture_portion_2.Y = tilesize_y*8;
							// draw pulse effect of block
							float opacity = Convert.ToSingle(pulse_fade/255.0);
							if(block[z].color==K && block[z].change!=-1)
							{
								spriteBatch.Draw(block_sprite,block[z].v,texture_portion_2,Color.White*opacity);
							}
							// The sheet row is the colour value and the column is the frame. For
							// example, colour 3 and frame 2 read the cell at (2*tilesize_x,
							// 3*tilesize_y). Colour values therefore act directly as sheet row
							// numbers.
							texture_portion_2.X = 0;
							texture_portion_2.Y = tilesize_y*block[z].color;
							texture_portion_2.X += tilesize_x * block[z].frame;
							spriteBatch.Draw(block_sprite,texture_portion,
							        texture_portion_2,Color.White);
						}
					}
				} // output blocks

				// The options prompt is aligned with the box's X and sits 25 px (50 at hdmode 2)
				// below the screen's top offset.
				v.X = box.v.X;
				v.Y = screen_y_offset + 25*hdmode;
				spriteBatch.Draw(options_prompt_sprite,v,Color.White);

				// The grabber body is the sheet's first cell, 52x48, or 104x96 at hdmode 2.
				if(hdmode==2)
				{
					texture_portion.X = 1;
					texture_portion.Y = 1;
					texture_portion.Width = 104;
					texture_portion.Height = 96;
				}
				else
				{
					texture_portion.X = 1;
					texture_portion.Y = 1;
					texture_portion.Width = 52;
					texture_portion.Height = 48;
				}
				spriteBatch.Draw(grabber_sprite,grabber.v,
				        texture_portion,Color.White);

				// Cable segments (the second cell) are stacked upward from one grabber height
				// above the grabber until Y passes -48*hdmode, so the cable always runs off the
				// top. For example, at hdmode 1 with grabber.v.Y = 130, segments go at 82, 34 and
				// -14, and the loop stops at -62.
				v.Y = grabber.v.Y - 48*hdmode;
				while(v.Y>(-48)*hdmode) // 48 = height of grabber
				{
					if(hdmode==2)
					{
						v.X = grabber.v.X;
						texture_portion.X = 106;
						texture_portion.Y = 1;
						texture_portion.Width = 104;
						texture_portion.Height = 96;
					}
					else
					{
						v.X = grabber.v.X;
						texture_portion.X = 54;
						texture_portion.Y = 1;
						texture_portion.Width = 52;
						texture_portion.Height = 48;
					}
					spriteBatch.Draw(grabber_sprite,v,
					        texture_portion,Color.White);
					v.Y = v.Y - 48*hdmode;
				}

				// draw box
				spriteBatch.Draw(box_sprite,box.v,Color.White);
				
				// draw box insides
				spriteBatch.Draw(box_newgame_sprite,box_newgame.v,Color.White);
				
				// The sound label is followed by an on or off sprite at box_sound_onoff.v. The
				// else-if on false acts the same as a plain else for a bool.
				spriteBatch.Draw(box_sound_sprite,box_sound.v,Color.White);
				if(option_sound==true)
				{
					spriteBatch.Draw(box_on_sprite,box_sound_onoff.v,Color.White);
				}
				else if(option_sound==false)
				{
					spriteBatch.Draw(box_off_sprite,box_sound_onoff.v,Color.White);
				}
				
				// Music uses its own on2/off2 sprites, while sound and timer share box_on_sprite
				// and box_off_sprite.
				spriteBatch.Draw(box_music_sprite,box_music.v,Color.White);
				if(option_music==true)
				{
					spriteBatch.Draw(box_on2_sprite,box_music_onoff.v,Color.White);
				}
				else if(option_music==false)
				{
					spriteBatch.Draw(box_off2_sprite,box_music_onoff.v,Color.White);
				}

				spriteBatch.Draw(box_difficulty_sprite,box_difficulty.v,Color.White);
				// The box shows option_difficulty_next. A value outside 1 to 10 leaves the number
				// slot empty.
				if(option_difficulty_next==1)
				{
					spriteBatch.Draw(box_1_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==2)
				{
					spriteBatch.Draw(box_2_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==3)
				{
					spriteBatch.Draw(box_3_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==4)
				{
					spriteBatch.Draw(box_4_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==5)
				{
					spriteBatch.Draw(box_5_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==6)
				{
					spriteBatch.Draw(box_6_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==7)
				{
					spriteBatch.Draw(box_7_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==8)
				{
					spriteBatch.Draw(box_8_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==9)
				{
					spriteBatch.Draw(box_9_sprite,box_numbers.v,Color.White);
				}
				else if(option_difficulty_next==10)
				{
					spriteBatch.Draw(box_10_sprite,box_numbers.v,Color.White);
				}

				// Height reuses the same digit sprites, placed at box_numbers2.v, again covering
				// only values 1 to 10.
				spriteBatch.Draw(box_height_sprite,box_height.v,Color.White);
				if(option_height==1)
				{
					spriteBatch.Draw(box_1_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==2)
				{
					spriteBatch.Draw(box_2_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==3)
				{
					spriteBatch.Draw(box_3_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==4)
				{
					spriteBatch.Draw(box_4_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==5)
				{
					spriteBatch.Draw(box_5_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==6)
				{
					spriteBatch.Draw(box_6_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==7)
				{
					spriteBatch.Draw(box_7_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==8)
				{
					spriteBatch.Draw(box_8_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==9)
				{
					spriteBatch.Draw(box_9_sprite,box_numbers2.v,Color.White);
				}
				else if(option_height==10)
				{
					spriteBatch.Draw(box_10_sprite,box_numbers2.v,Color.White);
				}

				// The box shows option_timer_next, while the timer digits further down depend on
				// option_timer.
				spriteBatch.Draw(box_timer_sprite,box_timer.v,Color.White);
				if(option_timer_next==true)
				{
					spriteBatch.Draw(box_on_sprite,box_timer_onoff.v,Color.White);
				}
				else if(option_timer_next==false)
				{
					spriteBatch.Draw(box_off_sprite,box_timer_onoff.v,Color.White);
				}

				spriteBatch.Draw(box_menu_sprite,box_menu.v,Color.White);

				// draw block counter (goal_blocks)
				v = block_counter.v;
				// special case: <10 blocks
				if(goal_blocks < 10)
				{
					// A count under 10 draws only its ones digit, shifted right by half a digit
					// width to centre it in the two-digit slot.
					v.X += counter_0_sprite.Width/2;
				}
				// proceed as normal
				string s = goal_blocks.ToString ();
				// Leading zeros pad the string to three characters, for example 7 becomes "007"
				// and 42 becomes "042". Only indices 1 (tens) and 2 (ones) are read, so a count of
				// 123 shows as "23".
				if(s.Length<2)
				{
					s = s.Insert(0,"0");
				}
				if(s.Length<3)
				{
					s = s.Insert(0,"0");
				}

				// opacity2 is shared by both counter digits and the label below them.
				float opacity2 = Convert.ToSingle(counter_opacity/255);
                                
				// The tens digit is drawn only for counts of 10 or more, and then v steps 35 px
				// (70 at hdmode 2) right to the ones slot.
				if(goal_blocks >= 10) {                    
					if (s.Substring (1, 1) == "1")
						spriteBatch.Draw (counter_1_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "2")
				        spriteBatch.Draw (counter_2_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "3")
				        spriteBatch.Draw (counter_3_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "4")
				        spriteBatch.Draw (counter_4_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "5")
				        spriteBatch.Draw (counter_5_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "6")
				        spriteBatch.Draw (counter_6_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "7")
				        spriteBatch.Draw (counter_7_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "8")
				        spriteBatch.Draw (counter_8_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "9")
				        spriteBatch.Draw (counter_9_sprite, v, Color.White * opacity2);
				    if (s.Substring (1, 1) == "0")
				        spriteBatch.Draw (counter_0_sprite, v, Color.White * opacity2);
				    v.X += 35 * hdmode;
                }

                // The ones digit is always drawn at v, which is either the shifted single-digit
                // position or the second slot.
                if (s.Substring (2, 1) == "1")
                    spriteBatch.Draw(counter_1_sprite,v,Color.White*opacity2);
                if (s.Substring (2, 1) == "2")
                    spriteBatch.Draw(counter_2_sprite,v,Color.White*opacity2);
                if (s.Substring (2, 1) == "3")
                    spriteBatch.Draw(counter_3_sprite,v,Color.White*opacity2);
                if (s.Substring (2, 1) == "4")
                    spriteBatch.Draw(counter_4_sprite,v,Color.White*opacity2);
                if (s.Substring (2, 1) == "5")
                    spriteBatch.Draw(counter_5_sprite,v,Color.White*opacity2);
                if (s.Substring (2, 1) == "6")
                    spriteBatch.Draw(counter_6_sprite,v,Color.White*opacity2);
                if (s.Substring (2, 1) == "7")
                    spriteBatch.Draw(counter_7_sprite,v,Color.White*opacity2);
                if (s.Substring (2, 1) == "8")
                    spriteBatch.Draw(counter_8_sprite,v,Color.White*opacity2);
                if (s.Substring (2, 1) == "9")
                    spriteBatch.Draw(counter_9_sprite,v,Color.White*opacity2);
                if(s.Substring(2,1)=="0")
					spriteBatch.Draw(counter_0_sprite,v,Color.White*opacity2);

            	// The label goes 40 px (80 at hdmode 2) below the counter's unshifted position, at
            	// the same opacity.
            	v.X = block_counter.v.X;
				v.Y = block_counter.v.Y + 40*hdmode;
            	spriteBatch.Draw(counter_label,v,Color.White*opacity2);

				// draw timer
				if(option_timer==true)
				{
					// Digit slots sit at fixed offsets of 0, 40 and 80 times hdmode from
					// timer.v.X, and shorter times skip the leading slots. timer.v.X is therefore
					// written here, moved left of centre by 2.5, 2 or 1.5 digit widths, so the
					// visible digits stay near the middle of the screen.
					if(timer.time<10)
					{timer.v.X = screen_x_offset + Convert.ToSingle(screen_width/2-timer_0_sprite.Width*2.5);}
					else if(timer.time<100){timer.v.X = screen_x_offset + screen_width/2-timer_0_sprite.Width*2;}
					else
					{timer.v.X = screen_x_offset + Convert.ToSingle(screen_width/2-timer_0_sprite.Width*1.5);}

					// The timer uses the same leading-zero padding as the counter, for example 5
					// becomes "005", so all three indices exist.
					s = timer.time.ToString ();
					if(s.Length<2)
					{
						s = s.Insert(0,"0");
					}
					if(s.Length<3)
					{
						s = s.Insert(0,"0");
					}

					float opacity = Convert.ToSingle(timer_opacity/255);
					
					// The hundreds digit goes in slot 0 only for times of 100 or more, where it is
					// never "0", so no zero case is checked.
					if(timer.time>=100)
					{
						if(s.Substring(0,1)=="1")
							spriteBatch.Draw(timer_1_sprite,timer.v,Color.White*opacity);
						if(s.Substring(0,1)=="2")
							spriteBatch.Draw(timer_2_sprite,timer.v,Color.White*opacity);
						if(s.Substring(0,1)=="3")
							spriteBatch.Draw(timer_3_sprite,timer.v,Color.White*opacity);
						if(s.Substring(0,1)=="4")
							spriteBatch.Draw(timer_4_sprite,timer.v,Color.White*opacity);
						if(s.Substring(0,1)=="5")
							spriteBatch.Draw(timer_5_sprite,timer.v,Color.White*opacity);
						if(s.Substring(0,1)=="6")
							spriteBatch.Draw(timer_6_sprite,timer.v,Color.White*opacity);
						if(s.Substring(0,1)=="7")
							spriteBatch.Draw(timer_7_sprite,timer.v,Color.White*opacity);
						if(s.Substring(0,1)=="8")
							spriteBatch.Draw(timer_8_sprite,timer.v,Color.White*opacity);
						if(s.Substring(0,1)=="9")
							spriteBatch.Draw(timer_9_sprite,timer.v,Color.White*opacity);
					}
					// The tens digit is drawn in slot 1 for times of 10 or more, including a zero
					// tens digit such as in 105.
					if(timer.time>=10)
					{
						v=timer.v;
						v.X=timer.v.X+40*hdmode;
						if(s.Substring(1,1)=="1")
							spriteBatch.Draw(timer_1_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="2")
							spriteBatch.Draw(timer_2_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="3")
							spriteBatch.Draw(timer_3_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="4")
							spriteBatch.Draw(timer_4_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="5")
							spriteBatch.Draw(timer_5_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="6")
							spriteBatch.Draw(timer_6_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="7")
							spriteBatch.Draw(timer_7_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="8")
							spriteBatch.Draw(timer_8_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="9")
							spriteBatch.Draw(timer_9_sprite,v,Color.White*opacity);
						if(s.Substring(1,1)=="0")
							spriteBatch.Draw(timer_0_sprite,v,Color.White*opacity);
					}

					// The ones digit is always drawn, in slot 2.
					v=timer.v;
					v.X=timer.v.X+80*hdmode;
					if(s.Substring(2,1)=="1")
						spriteBatch.Draw(timer_1_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="2")
						spriteBatch.Draw(timer_2_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="3")
						spriteBatch.Draw(timer_3_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="4")
						spriteBatch.Draw(timer_4_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="5")
						spriteBatch.Draw(timer_5_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="6")
						spriteBatch.Draw(timer_6_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="7")
						spriteBatch.Draw(timer_7_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="8")
						spriteBatch.Draw(timer_8_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="9")
						spriteBatch.Draw(timer_9_sprite,v,Color.White*opacity);
					if(s.Substring(2,1)=="0")
						spriteBatch.Draw(timer_0_sprite,v,Color.White*opacity);
				}

				// border graphics
				if(hdmode==2)
				{
					// The border is a single full-screen image placed at fixed negative offsets
					// for each mode, so it covers the edges of the play field.
					v.X=-30;
					v.Y=-10;
				}
				else
				{
					v.X=0;
					v.Y=-20;
				}
				spriteBatch.Draw(border_sprite,v,Color.White);

				// Active particle effects are drawn over the border, with each effect drawing
				// itself.
				for(z=0;z<(Max_Effects);z++)
				{
					if(particle_effect[z].active==true)
					{
						particle_effect[z].draw(spriteBatch);
					}
				}
				
				if(game_won==true)
				{
					// Each frame after a win has a 2-in-20 chance of launching a firework
					// at a random on-screen spot with one of seven colours. sound_p asks for its
					// sound.
					if(rnd.Next(0,20)<2)
					{
						// Random.Next excludes its upper bound, so the colour is 0 to 6 and the
						// position falls within [offset, offset+size) on each axis.
						particle_firework(rnd.Next(0,7),rnd.Next(screen_x_offset,screen_x_offset+screen_width),
						                        rnd.Next(screen_y_offset,screen_y_offset+screen_height));
						sound_p = true;
					}
					
					// The banner bounces around the screen centre on every frame while the game
					// stays won.
					youwin_bounce.bounce(spriteBatch,youwin_sprite,
					        screen_x_offset+screen_width/2,screen_y_offset+screen_height/2,
					        20,4,5);
				}
				else if(game_lost==true)
				{
					youlose_bounce.bounce(spriteBatch,youlose_sprite,
					        screen_x_offset+screen_width/2,screen_y_offset+screen_height/2,
					        20,4,5);
				}
				
				// options_fade is called on every GAME frame regardless of display_options. Its
				// solid_black layer sits between the play field and the overlay items drawn next.
				options_fade.fade(spriteBatch,solid_black,Vector2.Zero);
				
				// Each overlay item follows the same rule: expand while expand_activated,
				// otherwise deflate while deflate_activated, otherwise draw the still sprite
				// centred on the item's point.
				if(display_options==true)
				{
					// trial text
					if(Guide.IsTrialMode==true)
					{
						// The trial notice spans from the left offset and is vertically centred.
						v.X=screen_x_offset;
						v.Y=screen_y_offset+screen_height/2-trial_sprite.Height/2;
						spriteBatch.Draw(trial_sprite,v,Color.White);
					}

					// newgame
					if(options_newgame_expander.expand_activated==true)
					{
						// The expand calls in this overlay pass 1.2, while the title menu passes
						// 1.3. Deflate takes the same centre without that argument.
						options_newgame_expander.expand(spriteBatch,Convert.ToInt32(options_newgame.v.X),
						        Convert.ToInt32(options_newgame.v.Y),1.2,10,255);
					}
					else if(options_newgame_expander.deflate_activated==true)
					{
						options_newgame_expander.deflate(spriteBatch,Convert.ToInt32(options_newgame.v.X),
						        Convert.ToInt32(options_newgame.v.Y),10,255);
					}
					else
					{
						// Centring subtracts half the sprite size using integer division. For
						// example, a point at X 400 with width 200 gives X 300.
						v.X = options_newgame.v.X - menu_new_sprite.Width/2;
			      		v.Y = options_newgame.v.Y - menu_new_sprite.Height/2;
						spriteBatch.Draw(menu_new_sprite,v,Color.White);

					}
					
					// sound
					if(options_sound_expander.expand_activated==true)
					{
						options_sound_expander.expand(spriteBatch,Convert.ToInt32(options_sound.v.X),Convert.ToInt32(options_sound.v.Y),1.2,10,255);
					}
					else if(options_sound_expander.deflate_activated==true)
					{
						options_sound_expander.deflate(spriteBatch,Convert.ToInt32(options_sound.v.X),Convert.ToInt32(options_sound.v.Y),10,255);
					}
					else
					{
						// Both the on and off sprites are placed using the off sprite's size.
						v.X = options_sound.v.X - options_sound_off_sprite.Width/2;
			      		v.Y = options_sound.v.Y - options_sound_off_sprite.Height/2;
			      		if(option_sound==true)
			      		{
							spriteBatch.Draw(options_sound_on_sprite,v,Color.White);
			      		}
			      		else
			      		{
							spriteBatch.Draw(options_sound_off_sprite,v,Color.White);
						}
					}
					
					// music
					if(options_music_expander.expand_activated==true)
					{
						options_music_expander.expand(spriteBatch,Convert.ToInt32(options_music.v.X),Convert.ToInt32(options_music.v.Y),1.2,10,255);
					}
					else if(options_music_expander.deflate_activated==true)
					{
						options_music_expander.deflate(spriteBatch,Convert.ToInt32(options_music.v.X),Convert.ToInt32(options_music.v.Y),10,255);
					}
					else
					{
						v.X = options_music.v.X - options_music_off_sprite.Width/2;
			      		v.Y = options_music.v.Y - options_music_off_sprite.Height/2;
			      		if(option_music==true)
			      		{
							spriteBatch.Draw(options_music_on_sprite,v,Color.White);
			      		}
			      		else
			      		{
							spriteBatch.Draw(options_music_off_sprite,v,Color.White);
						}
					}

					// difficulty
					if(options_difficulty_expander.expand_activated==true)
					{
						options_difficulty_expander.expand(spriteBatch,Convert.ToInt32(options_difficulty.v.X),
						        Convert.ToInt32(options_difficulty.v.Y),1.2,10,255);
					}
					else if(options_difficulty_expander.deflate_activated==true)
					{
						options_difficulty_expander.deflate(spriteBatch,Convert.ToInt32(options_difficulty.v.X),Convert.ToInt32(options_difficulty.v.Y),10,255);
					}
					else
					{
						// All ten difficulty sprites are placed using the size of the 10 sprite.
						v.X = options_difficulty.v.X - options_difficulty_10_sprite.Width/2;
			      		v.Y = options_difficulty.v.Y - options_difficulty_10_sprite.Height/2;
			      		if(option_difficulty_next==1)
			      		{
							spriteBatch.Draw(options_difficulty_1_sprite,v,Color.White);
			      		}
			      		else if(option_difficulty_next==2)
			      		{
							spriteBatch.Draw(options_difficulty_2_sprite,v,Color.White);
						}
			      		else if(option_difficulty_next==3)
			      		{
							spriteBatch.Draw(options_difficulty_3_sprite,v,Color.White);
						}
			      		else if(option_difficulty_next==4)
			      		{
							spriteBatch.Draw(options_difficulty_4_sprite,v,Color.White);
						}
			      		else if(option_difficulty_next==5)
			      		{
							spriteBatch.Draw(options_difficulty_5_sprite,v,Color.White);
						}
			      		else if(option_difficulty_next==6)
			      		{
							spriteBatch.Draw(options_difficulty_6_sprite,v,Color.White);
						}
			      		else if(option_difficulty_next==7)
			      		{
							spriteBatch.Draw(options_difficulty_7_sprite,v,Color.White);
						}
			      		else if(option_difficulty_next==8)
			      		{
							spriteBatch.Draw(options_difficulty_8_sprite,v,Color.White);
						}
			      		else if(option_difficulty_next==9)
			      		{
							spriteBatch.Draw(options_difficulty_9_sprite,v,Color.White);
						}
			      		else if(option_difficulty_next==10)
			      		{
							spriteBatch.Draw(options_difficulty_10_sprite,v,Color.White);
						}
					}

					// height
					if(options_height_expander.expand_activated==true)
					{
						options_height_expander.expand(spriteBatch,Convert.ToInt32(options_height.v.X),
						        Convert.ToInt32(options_height.v.Y),1.2,10,255);
					}
					else if(options_height_expander.deflate_activated==true)
					{
						options_height_expander.deflate(spriteBatch,Convert.ToInt32(options_height.v.X),
						        Convert.ToInt32(options_height.v.Y),10,255);
					}
					else
					{
						// Only heights 1 to 7 have overlay sprites, and any other value draws
						// nothing here. Placement uses the 7 sprite's size.
						v.X = options_height.v.X - options_height_7_sprite.Width/2;
			      		v.Y = options_height.v.Y - options_height_7_sprite.Height/2;
			      		if(option_height==1)
			      		{
							spriteBatch.Draw(options_height_1_sprite,v,Color.White);
			      		}
			      		else if(option_height==2)
			      		{
							spriteBatch.Draw(options_height_2_sprite,v,Color.White);
						}
			      		else if(option_height==3)
			      		{
							spriteBatch.Draw(options_height_3_sprite,v,Color.White);
						}
			      		else if(option_height==4)
			      		{
							spriteBatch.Draw(options_height_4_sprite,v,Color.White);
						}
			      		else if(option_height==5)
			      		{
							spriteBatch.Draw(options_height_5_sprite,v,Color.White);
						}
			      		else if(option_height==6)
			      		{
							spriteBatch.Draw(options_height_6_sprite,v,Color.White);
						}
			      		else if(option_height==7)
			      		{
							spriteBatch.Draw(options_height_7_sprite,v,Color.White);
						}
					}	

					// timer
					if(options_timer_expander.expand_activated==true)
					{
						options_timer_expander.expand(spriteBatch,Convert.ToInt32(options_timer.v.X),
						        Convert.ToInt32(options_timer.v.Y),1.2,10,255);
					}
					else if(options_timer_expander.deflate_activated==true)
					{
						options_timer_expander.deflate(spriteBatch,Convert.ToInt32(options_timer.v.X),
						        Convert.ToInt32(options_timer.v.Y),10,255);
					}
					else
					{
						// The overlay shows option_timer_next and is placed using the off sprite's
						// size.
						v.X = options_timer.v.X - options_timer_off_sprite.Width/2;
			      		v.Y = options_timer.v.Y - options_timer_off_sprite.Height/2;
			      		if(option_timer_next==true)
			      		{
							spriteBatch.Draw(options_timer_on_sprite,v,Color.White);
			      		}
			      		else
			      		{
							spriteBatch.Draw(options_timer_off_sprite,v,Color.White);
						}
					}
					
					// menu
					if(options_menu_expander.expand_activated==true)
					{
						options_menu_expander.expand(spriteBatch,Convert.ToInt32(options_menu.v.X),
						        Convert.ToInt32(options_menu.v.Y),1.2,10,255);
					}
					else if(options_menu_expander.deflate_activated==true)
					{
						options_menu_expander.deflate(spriteBatch,Convert.ToInt32(options_menu.v.X),
						        Convert.ToInt32(options_menu.v.Y),10,255);
					}
					else
					{
						v.X = options_menu.v.X - options_menu_sprite.Width/2;
			      		v.Y = options_menu.v.Y - options_menu_sprite.Height/2;
						spriteBatch.Draw(options_menu_sprite,v,Color.White);
					}

				} // end if display_options = true
				
		        break;
				case MENU:

				// The pingpong argument doubles with hdmode (0.35 versus 0.7), like the other
				// pixel quantities.
				if(hdmode==2)
				{
					title_pingponger.pingpong(spriteBatch,title_bg_sprite,0.7,title_box,debug_font);
				}
				else
				{
					title_pingponger.pingpong(spriteBatch,title_bg_sprite,0.35,title_box,debug_font);
				}

				spriteBatch.Draw(title_sprite,title_screen.v,Color.White);
				
				if(hdmode==2)
				{
					// The title lightning reads another region of lightning_sprite. Its frames are
					// stacked vertically from Y 18 with stride 33 and size 104x32, all doubled at
					// hdmode 2, at a fixed spot relative to the screen offsets.
					v.X=screen_x_offset+444;
					v.Y=screen_y_offset+280;
					texture_portion.X=1;
					texture_portion.Y=34+lightning.frame*65;
					texture_portion.Width=208;
					texture_portion.Height=64;
				}
				else
				{
					v.X=screen_x_offset+222;
					v.Y=screen_y_offset+140;
					texture_portion.X=1;
					texture_portion.Y=18+lightning.frame*33;
					texture_portion.Width=104;
					texture_portion.Height=32;
				}
				spriteBatch.Draw(lightning_sprite,v,texture_portion,Color.White);
				
				if(hdmode==2)
				{
					// The big_purple frames are square (80, or 160 at hdmode 2) and laid side by
					// side with no gutter.
					texture_portion.X = 160 * big_purple.frame;
					texture_portion.Y = 0;
					texture_portion.Width = 160;
					texture_portion.Height = 160;
				}
				else
				{
					texture_portion.X = 80 * big_purple.frame;
					texture_portion.Y = 0;
					texture_portion.Width = 80;
					texture_portion.Height = 80;
				}
				spriteBatch.Draw(big_purple_sprite,big_purple.v,
				        texture_portion,Color.White);
				
				// title menu

				if(Game_Active==true) // don't display resume when there is no game to resume!
				{
					// Resume appears only when Game_Active is true. Every title item expands about
					// the screen's horizontal centre and its own vertical middle.
					if(menu_resume_expander.expand_activated==true)
					{
						menu_resume_expander.expand(spriteBatch,screen_x_offset+screen_width/2,
						        Convert.ToInt16(menu_resume.v.Y+menu_resume_sprite.Height/2),1.3,10,255);
					}
					else if(menu_resume_expander.deflate_activated==true)
					{
						menu_resume_expander.deflate(spriteBatch,screen_x_offset+screen_width/2,
						        Convert.ToInt16(menu_resume.v.Y+menu_resume_sprite.Height/2),10,255);
					}
					else
					{
						spriteBatch.Draw(menu_resume_sprite,menu_resume.v,Color.White);
					}
				}					
				if(menu_new_expander.expand_activated==true)
				{
					menu_new_expander.expand(spriteBatch,screen_x_offset+screen_width/2,
					        Convert.ToInt16(menu_new.v.Y+menu_new_sprite.Height/2),1.3,10,255);
				}
				else if(menu_new_expander.deflate_activated==true)
				{
					menu_new_expander.deflate(spriteBatch,screen_x_offset+screen_width/2,
					        Convert.ToInt16(menu_new.v.Y+menu_new_sprite.Height/2),10,255);
				}
				else
				{
					spriteBatch.Draw(menu_new_sprite,menu_new.v,Color.White);
				}
				if(menu_instruct_expander.expand_activated==true)
				{
					menu_instruct_expander.expand(spriteBatch,screen_x_offset+screen_width/2,
					        Convert.ToInt16(menu_instruct.v.Y+menu_instruct_sprite.Height/2),1.3,10,255);
				}
				else if(menu_instruct_expander.deflate_activated==true)
				{
					menu_instruct_expander.deflate(spriteBatch,screen_x_offset+screen_width/2,
					        Convert.ToInt16(menu_instruct.v.Y+menu_instruct_sprite.Height/2),10,255);
				}
				else
				{
					spriteBatch.Draw(menu_instruct_sprite,menu_instruct.v,Color.White);
				}
				if(menu_exit_expander.expand_activated==true)
				{
					menu_exit_expander.expand(spriteBatch,screen_x_offset+screen_width/2,
					        Convert.ToInt16(menu_exit.v.Y+menu_exit_sprite.Height/2),1.3,10,255);
				}
				else if(menu_exit_expander.deflate_activated==true)
				{
					menu_exit_expander.deflate(spriteBatch,screen_x_offset+screen_width/2,
					        Convert.ToInt16(menu_exit.v.Y+menu_exit_sprite.Height/2),10,255);
				}
				else
				{
					spriteBatch.Draw(menu_exit_sprite,menu_exit.v,Color.White);
				}

				// Credits is the only title item that centres its expander on its own X as well as
				// its Y.
				if(menu_credits_expander.expand_activated==true)
				{
					menu_credits_expander.expand(spriteBatch,
					        Convert.ToInt16(menu_credits.v.X+menu_credits_sprite.Width/2),
					        Convert.ToInt16(menu_credits.v.Y+menu_credits_sprite.Height/2),1.3,10,255);
				}
				else if(menu_credits_expander.deflate_activated==true)
				{
					menu_credits_expander.deflate(spriteBatch,
					        Convert.ToInt16(menu_credits.v.X+menu_credits_sprite.Width/2),
					        Convert.ToInt16(menu_credits.v.Y+menu_credits_sprite.Height/2),10,255);
				}
				else
				{				
					spriteBatch.Draw(menu_credits_sprite,menu_credits.v,Color.White);
				}
				spriteBatch.Draw(ng_sprite,ng.v,Color.White);

				// menu bounce
				blockhead_bounce.bounce(spriteBatch,blockhead_logo_sprite,
				        Convert.ToInt16(blockhead_logo.v.X),
				        Convert.ToInt16(blockhead_logo.v.Y),20,4,4);
				
				break;
				// Both instruction states fall through to one block, which draws the shared
				// blurred background and then picks the page.
				case INSTRUCT1:
				case INSTRUCT2:
				// instructions background
				spriteBatch.Draw(instructions_blur,Vector2.Zero,Color.White);
				
				// instructions images
				if(GameState==INSTRUCT1)
				{
					spriteBatch.Draw(instructions1,Vector2.Zero,Color.White);
				}
				else if(GameState==INSTRUCT2)
				{
					spriteBatch.Draw(instructions2,Vector2.Zero,Color.White);
				}

				break;
				case CREDITS:
				// The hypno image rotates about its own centre, placed at the screen centre.
				// credits_screen is then drawn over it at the top-left of the play area.
				v.X=screen_x_offset+screen_width/2;
				v.Y=screen_y_offset+screen_height/2;
				origin.X = credits_hypno.Width/2;
				origin.Y = credits_hypno.Height/2;
				dest_v.X=screen_x_offset;
				dest_v.Y=screen_y_offset;

				// This overload takes rotation in radians and a scale of 1. The layer depth of 1
				// has no effect in Immediate mode, where order alone decides layering.
				spriteBatch.Draw(credits_hypno,v,null,Color.White,
				        credits_rotation,origin,1,SpriteEffects.None,1);
				spriteBatch.Draw(credits_screen,dest_v,Color.White);
				// The rotation grows by 0.005 on each call, and 360 is subtracted once it reaches
				// 360.
				credits_rotation += 0.005f;
				if(credits_rotation>=360f)
				{
					credits_rotation -= 360f;
				}

				break;
			}

			// Inside the batch and after the state drawing, either Fade_Control runs or the wait
			// counter ticks, so fades are held while a wait is running and anything they draw lies
			// on top.
			if (wait.running==false)
			{
				Fade_Control(game_time);
			}
			else
			{
				wait.counter();
			}
			
			// End flushes the batch. Begin and End must stay paired within each Draw call.
			spriteBatch.End();

			}
		#endregion
    }
}
