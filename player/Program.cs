/*
 * Drives the game from text commands: Main either prints the help or registers the scenes, loads
 * the start screen and hands standard input and output to Run. Run steps one frame before reading,
 * then for each line that is not blank or a comment calls Execute and steps another frame, until
 * input ends or a quit is requested. Execute splits off the first word as the command and turns it
 * into engine input calls, gamepad verbs going on to Gamepad; numbers or key names that cannot be
 * read are reported and the loop goes on.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start: does the engine's part. Registers the game's scenes, loads the start screen, then
    /// reads the user's input a line at a time and runs frames.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Lists what Execute's switch accepts; a command added there belongs here too.
        /// </summary>
        public const string Help = @"commands, one a line (# starts a comment):
  click PATH | hover PATH          pointer click / hover on the active UI object at PATH
  key KEY | down KEY | up KEY      tap, press or release a key (UnityEngine.KeyCode name)
  mouse X Y                        move the mouse to a screen point
  mousedown N | mouseup N | mouseclick N   mouse button N (0 left, 1 right, 2 middle)
  scroll D                         scroll wheel by D for one frame
  type TEXT                        type TEXT into the focused input field (\b backspace, \n return)
  gamepad connect [NAME] | gamepad disconnect       plug in / unplug a gamepad
  gamepad tap|press|release BUTTON  a gamepad button (A, B, X, Y, Start, Back, D-Pad Up, Left Shoulder...)
  gamepad axis ELEMENT VALUE       a stick or trigger value (Left Stick X, Right Trigger...; -1..1)
  chat NICK TEXT                   a viewer's line in the Twitch chat
  wait N | waitsec S               run N frames / S seconds of frames
  screen                           print what the screen shows
  quit                             end the program";

        /// <summary>
        /// Every path returns 0. Register comes first because it ties each scene name to the method
        /// that builds it, which loading by name needs.
        /// </summary>
        public static int Main(string[] args)
        {
            // Help is recognised only as the first argument; other arguments are ignored.
            if (args.Length > 0 && (args[0] == "-h" || args[0] == "--help"))
            {
                Console.WriteLine(Help);
                return 0;
            }

            Scenes.Register();
            EngineHost.LoadFirstScene(Scenes.StartScreen);
            Run(Console.In, Console.Out);
            return 0;
        }

        /// <summary>Runs the input lines, one frame after each; ends at the end of input or on quit.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            // One frame before the first line, so the loaded start screen has run once before any
            // input reaches it.
            EngineHost.Step();
            string line;
            while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
            {
                // Only the line's start is trimmed: typed text may end in spaces.
                line = line.TrimStart().TrimEnd('\r', '\n');
                // Skipped lines do not step a frame, unlike every executed line.
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;

                // Only format, argument and index errors are caught (a bad number, an unknown key
                // name, mouse with one coordinate); any other exception leaves Run.
                try
                {
                    Execute(line, output);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    output.WriteLine($"[player] cannot read '{line}': {e.Message}");
                }
                // Runs even after a failed line, so each executed line costs at least one frame.
                EngineHost.Step();
            }
            Application.Quit();
        }

        public static void Execute(string line, TextWriter output)
        {
            // The command is everything up to the first space; rest is trimmed, so "click  A/B "
            // gives command "click" and rest "A/B".
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

            switch (command.ToLowerInvariant())
            {
                case "click":
                    if (!EngineHost.Click(rest))
                        output.WriteLine($"[player] nothing to click at {rest}");
                    break;
                case "hover":
                    if (!EngineHost.Hover(rest))
                        output.WriteLine($"[player] nothing to hover at {rest}");
                    break;
                case "key":
                    EngineHost.TapKey(ParseKey(rest));
                    break;
                case "down":
                    EngineHost.KeyDown(ParseKey(rest));
                    break;
                case "up":
                    EngineHost.KeyUp(ParseKey(rest));
                    break;
                case "mouse":
                    string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    EngineHost.MousePosition = new Vector3(ParseFloat(xy[0]), ParseFloat(xy[1]), 0);
                    break;
                case "mousedown":
                    EngineHost.MouseButton(int.Parse(rest), true);
                    break;
                case "mouseup":
                    EngineHost.MouseButton(int.Parse(rest), false);
                    break;
                case "mouseclick":
                    // Press, one frame, release; with the frame Run steps afterwards the click
                    // spans two frames.
                    EngineHost.MouseButton(int.Parse(rest), true);
                    EngineHost.Step();
                    EngineHost.MouseButton(int.Parse(rest), false);
                    break;
                case "scroll":
                    EngineHost.Scroll(ParseFloat(rest));
                    break;
                case "type":
                    // Uses the untrimmed text after the first space so trailing spaces survive;
                    // the two-character sequences \b and \n become backspace and return.
                    EngineHost.TypeText((space < 0 ? string.Empty : line.Substring(space + 1)).Replace("\\b", "\b").Replace("\\n", "\n"));
                    break;
                case "gamepad":
                    Gamepad(rest, output);
                    break;
                case "chat":
                    int nickEnd = rest.IndexOf(' ');
                    // The nick ends at the first space of rest: "chat viewer1 hello all" sends
                    // "hello all" as viewer1; with no space nothing is sent.
                    if (nickEnd < 0 || !Twitch.TwitchService.HostChat(rest.Substring(0, nickEnd), rest.Substring(nickEnd + 1)))
                        output.WriteLine($"[player] the chat line was not read: {line}");
                    break;
                case "wait":
                    // Starts at 1 because Run steps once more after the command: "wait 3" steps
                    // twice here, three frames in all; 0 or 1 gives only Run's frame.
                    for (int i = 1; i < int.Parse(rest); i++)
                        EngineHost.Step();
                    break;
                case "waitsec":
                    // t starts at one FrameStep to count Run's frame after the command: if
                    // FrameStep were 0.5, "waitsec 2" steps at t = 0.5, 1 and 1.5, plus Run's
                    // frame, four frames or 2 s.
                    for (float t = EngineHost.FrameStep; t < ParseFloat(rest); t += EngineHost.FrameStep)
                        EngineHost.Step();
                    break;
                case "screen":
                    output.WriteLine("[screen]");
                    output.Write(EngineHost.ScreenListing());
                    output.WriteLine("[/screen]");
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    output.WriteLine($"[player] unknown command: {line}");
                    break;
            }
        }

        private static void Gamepad(string rest, TextWriter output)
        {
            // The element keeps its inner spaces, as button names like "D-Pad Up" need.
            int space = rest.IndexOf(' ');
            string verb = space < 0 ? rest : rest.Substring(0, space);
            string element = space < 0 ? string.Empty : rest.Substring(space + 1).Trim();
            bool done;
            switch (verb.ToLowerInvariant())
            {
                case "connect":
                    done = Rewired.ReInput.ConnectJoystick(element.Length > 0 ? element : "Gamepad") != null;
                    break;
                case "disconnect":
                    done = Rewired.ReInput.DisconnectJoystick();
                    break;
                case "press":
                    done = Rewired.ReInput.JoystickButton(element, true);
                    break;
                case "release":
                    done = Rewired.ReInput.JoystickButton(element, false);
                    break;
                case "tap":
                    // Counts as done only if both the press and the release succeed.
                    done = Rewired.ReInput.JoystickButton(element, true);
                    EngineHost.Step();
                    done &= Rewired.ReInput.JoystickButton(element, false);
                    break;
                case "axis":
                    // The value is split off at the last space because element names contain
                    // spaces: "Left Stick X -0.5" gives "Left Stick X" and -0.5; last > 0 demands
                    // a name before it.
                    int last = element.LastIndexOf(' ');
                    done = last > 0 && Rewired.ReInput.JoystickAxis(element.Substring(0, last), ParseFloat(element.Substring(last + 1)));
                    break;
                default:
                    done = false;
                    break;
            }
            if (!done)
                output.WriteLine($"[player] no gamepad or no such element: gamepad {rest}");
        }

        /// <summary>
        /// Matches the KeyCode name ignoring case; an unknown name throws ArgumentException, which
        /// Run reports.
        /// </summary>
        private static KeyCode ParseKey(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        /// <summary>
        /// Invariant culture, so "0.5" reads the same whatever the system's decimal separator.
        /// </summary>
        private static float ParseFloat(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
