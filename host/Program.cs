/*
 * Drives the game from the console in fixed frames of game time, 30 per second. Main sets the
 * invariant culture, registers every scene, loads the one named by the first argument or Loader,
 * then reads one command per line until input ends or a quit is requested. A 'wait' line runs
 * frames for the given seconds; any other line goes to Input and then runs one frame. Print(false)
 * is handed to Engine.Run as its callback and Print(true) runs after each line; both share the
 * _seen and _printed tables, so a text is written once per change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Does Unity's part for the game's scripts: registers the scenes of the build settings, loads the first,
    /// runs the frame loop at 30 frames per second of game time, passes on the player's input lines and
    /// prints every visible text that changed.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Passed to every Engine.Step and Engine.Run call as the length of one frame.
        /// </summary>
        private const float FrameTime = 1f / 30f;

        /// <summary>
        /// Last text written for each component. An entry is dropped once its component shows no
        /// non-empty visible text, so the same text appearing again is written again.
        /// </summary>
        private static readonly Dictionary<Component, string> _printed = new Dictionary<Component, string>();
        /// <summary>
        /// Last text seen for each component, and how many Print calls in a row have seen it
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<Component, (string text, int frames)> _seen = new Dictionary<Component, (string, int)>();

        private static int Main(string[] args)
        {
            // Commands such as 'wait 0.5' and the level coordinates are parsed with float.Parse,
            // which then always reads '.' as the decimal point.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            RegisterScenes();
            SceneManager.LoadScene(args.Length > 0 ? args[0] : "Loader");
            Engine.Step(FrameTime);
            Engine.Focus(true);

            string line;
            // The loop ends at end of input, when ReadLine returns null, or once the game has
            // asked to quit.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                // At most three parts, so the last keeps its spaces: 'type Key two words' gives
                // type, Key and 'two words'.
                var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                // 'wait 2' runs two seconds of frames with no input; 'wait' given without a number
                // throws.
                if (parts[0] == "wait")
                    Run(float.Parse(parts[1]));
                else
                {
                    Input(parts);
                    Run(FrameTime);
                }
                // After every line, all changed visible texts are written, even those that have
                // not yet held still for three frames.
                Print(true);
            }

            // Quits here only when input ended first.
            if (!Engine.QuitRequested)
                Engine.Quit();
            return 0;
        }

        /// <summary>The scenes of Unity's build settings, in their order.</summary>
        internal static void RegisterScenes()
        {
            // Registered in the order of the build settings; the levels follow under their table
            // names.
            Engine.RegisterScene("Loader", Scenes.Loader);
            Engine.RegisterScene("Game", Scenes.Game);
            Engine.RegisterScene("Activation", Scenes.Activation);
            // Each lambda captures its own level, since a foreach variable is fresh on each
            // iteration, so every level scene builds its own table row.
            foreach (var level in Levels.All)
                Engine.RegisterScene(level.Name, () => Levels.Build(level));
        }

        /// <summary>
        /// With Print(false) as the callback, frames run during a wait write only texts that have
        /// settled.
        /// </summary>
        private static void Run(float seconds) => Engine.Run(seconds, FrameTime, () => Print(false));

        #region Input

        private static void Input(string[] parts)
        {
            switch (parts[0])
            {
                case "mouse":
                    Engine.SetMousePosition(float.Parse(parts[1]), float.Parse(parts[2]));
                    break;
                case "point":
                    // 'point x z' takes a world position on the y 0 plane, where levels put their
                    // tiles, and moves the mouse to that position's screen point as seen by
                    // Camera.main.
                    var screen = Camera.main.WorldToScreenPoint(new Vector3(float.Parse(parts[1]), 0, float.Parse(parts[2])));
                    Engine.SetMousePosition(screen.x, screen.y);
                    break;
                case "down":
                case "up":
                    // 'down 0' presses and 'up 0' releases the mouse button with that number.
                    Engine.SetMouseButton(int.Parse(parts[1]), parts[0] == "down");
                    break;
                case "key":
                case "keyup":
                    // The name must be a KeyCode member, as in 'key Escape'; an unknown name
                    // throws.
                    Engine.SetKey(Enum.Parse<KeyCode>(parts[1]), parts[0] == "key");
                    break;
                case "click":
                case "enter":
                case "exit":
                    // The whole rest of the line is the target; it is rejoined because the
                    // three-part split can break it at its first space.
                    var target = Find(string.Join(" ", parts.Skip(1)));
                    var type = parts[0] == "click" ? EventTriggerType.PointerClick : parts[0] == "enter" ? EventTriggerType.PointerEnter : EventTriggerType.PointerExit;
                    if (target == null || !Engine.SendPointerEvent(target, type))
                        Console.WriteLine("(nothing to " + parts[0] + ": " + string.Join(" ", parts.Skip(1)) + ")");
                    break;
                case "type":
                    // 'type Name text' sets an input field's text. The name is a single word, a
                    // missing text clears the field, and a name that matches no field does
                    // nothing.
                    var field = Find(parts[1])?.GetComponent<InputField>();
                    if (field != null)
                        field.text = parts.Length > 2 ? parts[2] : "";
                    break;
                default:
                    Console.WriteLine("(unknown input: " + string.Join(" ", parts) + ")");
                    break;
            }
        }

        /// <summary>The active object of that name, or the one whose text shows it.</summary>
        private static GameObject Find(string name)
        {
            // Three passes in order: exact object name, exact text, then text containing the name.
            // Within each pass the last match in AllGameObjects order wins.
            var active = Engine.AllGameObjects.Where(go => go.activeInHierarchy).ToList();
            return active.LastOrDefault(go => go.name == name)
                ?? active.LastOrDefault(go => go.GetComponent<Text>()?.text == name)
                ?? active.LastOrDefault(go => go.GetComponent<Text>()?.text?.Contains(name) == true);
        }

        #endregion

        #region Screen

        /// <summary>Prints the visible texts that changed and stood still for a few frames (or all, at the end of a line).</summary>
        private static void Print(bool all)
        {
            // Collects the components that show non-empty text, so that _printed can be pruned at
            // the end.
            var visible = new HashSet<Component>();
            foreach (var go in Engine.AllGameObjects.ToList())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (var component in go.GetComponents<Component>())
                {
                    string text;
                    // Text labels count only when enabled and not almost transparent; any other
                    // label is skipped without touching _seen. A TextMesh is always read.
                    if (component is Text label && label.enabled && label.color.a > 0.01f)
                        text = label.text;
                    else if (component is TextMesh mesh)
                        text = mesh.text;
                    else
                        continue;
                    // Line breaks become spaces, so each text is written as a single console line.
                    text = (text ?? "").Replace("\r", "").Replace('\n', ' ').Trim();
                    if (text.Length > 0)
                        visible.Add(component);
                    // A changed text restarts its count at 0. With all false, it is written on the
                    // fourth call in a row that sees it, when frames reaches 3.
                    var frames = _seen.TryGetValue(component, out var seen) && seen.text == text ? seen.frames + 1 : 0;
                    _seen[component] = (text, frames);
                    if ((all || frames >= 3) && text.Length > 0 && (!_printed.TryGetValue(component, out var printed) || printed != text))
                    {
                        _printed[component] = text;
                        Console.WriteLine(go.name + ": " + text);
                    }
                }
            }
            foreach (var gone in _printed.Keys.Where(c => !visible.Contains(c)).ToList())
                _printed.Remove(gone);
        }

        #endregion
    }
}
