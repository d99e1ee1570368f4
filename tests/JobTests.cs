using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Blockhead.Tests
{
    /// <summary>
    /// One test a job of ../shared/JOBS.md, each against both programs.
    /// </summary>
    public class JobTests
    {
        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        public void Start_reads_settings_and_passes_from_the_intro_to_the_title_menu(string program)
        {
            Play.Run(program, Start);
        }

        static IEnumerable<object> Start(Play p)
        {
            List<int> states = new List<int>();
            Assert.Equal(950, p.game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(560, p.game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            states.Add(p.State);
            yield return p.Until(() => { states.Add(p.State); return p.State == 2; });
            // Defaults on a first run.
            Assert.Equal(3, p.Get<int>("option_height"));
            Assert.Equal(4, p.Get<int>("option_difficulty"));
            Assert.True(p.Get<bool>("option_sound") && p.Get<bool>("option_music") && p.Get<bool>("option_timer"));
            p.rnd.strike = true;
            yield return p.Until(() => { states.Add(p.State); return p.State == Play.MENU; });
            p.rnd.strike = false;
            yield return p.Reach(Play.MENU);
            Assert.Equal(new[] { 1, 2, 3 }, states.Distinct());
            // Lightning struck again and again, with one thunder clap.
            Assert.Single(p.cues.Where(c => c == "thunder1"));
            Assert.Single(p.cues.Where(c => c.StartsWith("blockhead")));
            Assert.Equal("Title", p.Music("cue_title").Name);
            Assert.True(p.Music("cue_title").IsPlaying);
            Assert.True(Play.Member<bool>(p.Get<object>("blockhead_bounce"), "active"));
        }
    }
}
