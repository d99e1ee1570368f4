extern alias B1;
extern alias B2;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Blockhead.Tests
{
    /// <summary>
    /// Runs one program's Game1 as Program does (new Game1, Run, Dispose) under the real loop,
    /// with a script stepped once per update by a component. A script yields null for one frame,
    /// an int for that many frames, a Func&lt;bool&gt; to wait for it (Until), or another script.
    /// </summary>
    public class Play
    {
        public const int MENU = 3, GAME = 4, INSTRUCT1 = 5, INSTRUCT2 = 6, CREDITS = 7;

        public readonly Game game;
        public readonly string settings;
        /// <summary>Names of the cues started, in order.</summary>
        public readonly List<string> cues = new List<string>();
        public readonly Strikes rnd = new Strikes();
        IntPtr pad;

        Play(Game game, string settings)
        {
            this.game = game;
            this.settings = settings;
        }

        public static string NewSettingsFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "blockhead-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs the program ("001" or "002") with the script, a static method, in a process of its
        /// own (MonoGame does not survive a second game in one process), with an empty settings
        /// folder unless one is given. The child's failure fails the caller.
        /// </summary>
        public static void Run(string program, Func<Play, IEnumerable<object>> script, string settings = null, string display = null)
        {
            MethodInfo m = script.Method;
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (string arg in new[] { typeof(Play).Assembly.Location, m.DeclaringType.FullName, m.Name, program })
            {
                info.ArgumentList.Add(arg);
            }
            // The save device keeps its files under the local application data folder.
            info.Environment["XDG_DATA_HOME"] = settings ?? NewSettingsFolder();
            if (display != null)
            {
                info.Environment["DISPLAY"] = display;
            }
            using (Process child = Process.Start(info))
            {
                System.Threading.Tasks.Task<string> err = child.StandardError.ReadToEndAsync();
                string output = child.StandardOutput.ReadToEnd();
                if (!child.WaitForExit(240000))
                {
                    child.Kill();
                    throw new TimeoutException(program + " " + m.Name + " ran over four minutes");
                }
                if (child.ExitCode != 0)
                {
                    throw new Xunit.Sdk.XunitException(program + " " + m.Name + " failed (exit " + child.ExitCode + "):\n" + output + err.Result);
                }
            }
        }

        /// <summary>
        /// The child's side: runs Game1 as Program does, with the script's component added.
        /// </summary>
        public static int Main(string[] args)
        {
            MethodInfo m = Type.GetType(args[0]).GetMethod(args[1], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            Exception failure;
            xdotool("mousemove 0 0 mouseup 1");
            using (Game game = args[2] == "001" ? new B1::Blockhead.Game1() : (Game)new B2::Blockhead.Game1())
            {
                Play play = new Play(game, Environment.GetEnvironmentVariable("XDG_DATA_HOME"));
                game.GetType().GetField("rnd").SetValue(game, play.rnd);
                play.pad = Sdl.AttachPad();
                Driver driver = new Driver(game, play, (IEnumerable<object>)m.Invoke(null, new object[] { play }));
                game.Components.Add(driver);
                game.Run();
                failure = driver.failure;
                if (failure == null && !driver.finished && !play.exiting)
                {
                    failure = new Exception("the game ended before the script did");
                }
            }
            if (failure != null)
            {
                Console.Error.WriteLine(failure);
                return 1;
            }
            return 0;
        }

        /* --- state --- */

        public FieldInfo field(string name)
        {
            FieldInfo f = game.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null)
            {
                throw new MissingFieldException(game.GetType().FullName, name);
            }
            return f;
        }

        public T Get<T>(string name)
        {
            return (T)field(name).GetValue(game);
        }

        public void Set(string name, object value)
        {
            field(name).SetValue(game, value);
        }

        public object Call(string name, params object[] args)
        {
            MethodInfo m = game.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return m.Invoke(game, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>A field of a struct or object field, such as Of("grabber", "gx").</summary>
        public T Of<T>(string name, string member)
        {
            return Member<T>(Get<object>(name), member);
        }

        /// <summary>Writes a field of a struct field, such as SetOf("timer", "time", 1).</summary>
        public void SetOf(string name, string member, object value)
        {
            object o = Get<object>(name);
            o.GetType().GetField(member).SetValue(o, value);
            Set(name, o);
        }

        public static T Member<T>(object o, string member)
        {
            return (T)o.GetType().GetField(member).GetValue(o);
        }

        public int State
        {
            get { return Get<int>("GameState"); }
        }

        public char[,] Grid
        {
            get { return Get<char[,]>("grid"); }
        }

        public int[,] Num
        {
            get { return Get<int[,]>("num"); }
        }

        public int Block(int i, string member)
        {
            return Member<int>(Get<Array>("block").GetValue(i), member);
        }

        public void SetBlock(int i, string member, object value)
        {
            Array blocks = Get<Array>("block");
            object b = blocks.GetValue(i);
            b.GetType().GetField(member).SetValue(b, value);
            blocks.SetValue(b, i);
        }

        public List<int> GoalBlocks()
        {
            List<int> list = new List<int>();
            for (int i = 0; i < 60; i++)
            {
                if (Block(i, "status") == 1 && Block(i, "goal_block") == 1)
                {
                    list.Add(i);
                }
            }
            return list;
        }

        /* --- input, as a player gives it --- */

        public IEnumerable<object> Key(Keys key)
        {
            Sdl.Key(key, true);
            yield return 3;
            Sdl.Key(key, false);
            yield return 2;
        }

        /// <summary>Gamepad buttons in SDL's order: 0 A, 1 B, 3 Y, 6 Start, 11-14 D-pad up, down, left, right.</summary>
        public IEnumerable<object> Button(int button)
        {
            Sdl.SDL_JoystickSetVirtualButton(pad, button, 1);
            yield return 3;
            Sdl.SDL_JoystickSetVirtualButton(pad, button, 0);
            yield return 2;
        }

        public const int A = 0, B = 1, Y = 3, START = 6, DPAD_UP = 11, DPAD_DOWN = 12, DPAD_LEFT = 13, DPAD_RIGHT = 14;

        /// <summary>Left stick: axis 0 is X, axis 1 is Y (-32768 is up).</summary>
        public IEnumerable<object> Stick(int axis, short value)
        {
            Sdl.SDL_JoystickSetVirtualAxis(pad, axis, value);
            yield return 3;
            Sdl.SDL_JoystickSetVirtualAxis(pad, axis, 0);
            yield return 2;
        }

        /// <summary>Moves the pointer to a point of the window's client area.</summary>
        public IEnumerable<object> Hover(float x, float y)
        {
            Rectangle r = game.Window.ClientBounds;
            xdotool("mousemove " + (r.X + (int)x) + " " + (r.Y + (int)y));
            yield return 2;
        }

        public IEnumerable<object> Click(float x, float y)
        {
            yield return Hover(x, y);
            xdotool("mousedown 1");
            yield return 3;
            xdotool("mouseup 1");
            yield return 2;
        }

        /// <summary>Clicks the middle of a texture drawn at the position held by an Object field.</summary>
        public IEnumerable<object> ClickOn(string obj, string sprite)
        {
            Vector2 v = Of<Vector2>(obj, "v");
            Microsoft.Xna.Framework.Graphics.Texture2D t = Get<Microsoft.Xna.Framework.Graphics.Texture2D>(sprite);
            return Click(v.X + t.Width / 2, v.Y + t.Height / 2);
        }

        /// <summary>Set before an action that must end the game by itself.</summary>
        public bool exiting;

        /// <summary>
        /// Seconds on the clock for each goal block: by difficulty in 001 (7 up to 3, 6 up to 6,
        /// then 5), five at any difficulty in 002.
        /// </summary>
        public static int SecondsPerGoal(Play p, int difficulty)
        {
            if (p.game.GetType().Assembly.GetName().Name == "002_Blockhead")
            {
                return 5;
            }
            return difficulty <= 3 ? 7 : difficulty <= 6 ? 6 : 5;
        }

        public Func<bool> Until(Func<bool> condition)
        {
            return condition;
        }

        /// <summary>Waits for a state and for its fade-in to end.</summary>
        public IEnumerable<object> Reach(int state)
        {
            yield return Until(() => State == state && !Of<bool>("fader", "running"));
        }

        static void xdotool(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
            {
                p.WaitForExit();
            }
        }

        internal void observe()
        {
            List<Cue> active = (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Get<AudioEngine>("audioEngine"));
            foreach (Cue cue in active)
            {
                if (seen.Add(cue))
                {
                    cues.Add(cue.Name);
                }
            }
        }

        readonly HashSet<Cue> seen = new HashSet<Cue>();
    }

    /// <summary>
    /// The game's Random, with lightning strikes on demand: while strike is set, the intro's
    /// one-in-35 draw always hits.
    /// </summary>
    public class Strikes : Random
    {
        public bool strike;

        public override int Next(int minValue, int maxValue)
        {
            if (strike && minValue == 0 && maxValue == 35)
            {
                return 0;
            }
            return base.Next(minValue, maxValue);
        }
    }

    class Driver : GameComponent
    {
        readonly Play play;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int wait;
        Func<bool> condition;
        int budget;
        int frames;
        public Exception failure;
        public bool finished;

        public Driver(Game game, Play play, IEnumerable<object> script)
            : base(game)
        {
            this.play = play;
            stack.Push(script.GetEnumerator());
        }

        public override void Update(GameTime gameTime)
        {
            try
            {
                play.observe();
                if (++frames > 4000)
                {
                    throw new TimeoutException("the script ran over 4000 frames");
                }
                if (wait > 0)
                {
                    wait--;
                    return;
                }
                if (condition != null)
                {
                    if (!condition())
                    {
                        if (--budget < 0)
                        {
                            throw new TimeoutException("waited 900 frames in vain, at state " + play.State);
                        }
                        return;
                    }
                    condition = null;
                }
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    object current = top.Current;
                    if (current == null)
                    {
                        return;
                    }
                    if (current is int n)
                    {
                        wait = n - 1;
                        return;
                    }
                    if (current is Func<bool> f)
                    {
                        condition = f;
                        budget = 900;
                        return;
                    }
                    stack.Push(((IEnumerable)current).GetEnumerator());
                }
                finished = true;
                Game.Exit();
            }
            catch (Exception e)
            {
                failure = e;
                stack.Clear();
                Game.Exit();
            }
        }
    }

    /// <summary>
    /// SDL calls for input: key events pushed into the queue MonoGame's loop pumps, and SDL's
    /// virtual joystick as a gamepad.
    /// </summary>
    static class Sdl
    {
        const string lib = "libSDL2-2.0.so.0";

        [DllImport(lib)]
        static extern int SDL_PushEvent(byte[] ev);

        [DllImport(lib)]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

        [DllImport(lib)]
        static extern IntPtr SDL_JoystickOpen(int index);

        [DllImport(lib)]
        public static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(lib)]
        public static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        public static IntPtr AttachPad()
        {
            return SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
        }

        public static void Key(Keys key, bool down)
        {
            int scancode;
            int sym;
            switch (key)
            {
                case Keys.Escape: scancode = 41; sym = 27; break;
                case Keys.Space: scancode = 44; sym = 32; break;
                case Keys.Right: scancode = 79; sym = 0x4000004F; break;
                case Keys.Left: scancode = 80; sym = 0x40000050; break;
                case Keys.Down: scancode = 81; sym = 0x40000051; break;
                case Keys.Up: scancode = 82; sym = 0x40000052; break;
                default: throw new ArgumentException(key.ToString());
            }
            byte[] ev = new byte[56];
            BitConverter.GetBytes(down ? 0x300 : 0x301).CopyTo(ev, 0);
            ev[12] = (byte)(down ? 1 : 0);
            BitConverter.GetBytes(scancode).CopyTo(ev, 16);
            BitConverter.GetBytes(sym).CopyTo(ev, 20);
            SDL_PushEvent(ev);
        }
    }
}
