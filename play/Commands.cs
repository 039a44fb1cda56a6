/*
 * Turns one text line into what a player would do, or into a reflective method call on a scene
 * object, and returns the text to print. Run splits the line on spaces and tabs and handles the
 * built-in verbs through EngineHost. Any other first word is an object path, and Call runs a
 * public method on one of that object's components, converting the remaining words to its
 * parameter types. Find resolves slash-separated paths against EngineHost.AllObjects, and Look
 * walks the same list for visible labels and the lit balls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Play
{
    /// <summary>The console's commands: what a player's taps, keys and swipes would do, and a look at the labels.</summary>
    public static class Commands
    {
        /// <summary>Runs one command line; returns what it prints (an error is one line, never an exception).</summary>
        public static string Run(string line)
        {
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // A blank or whitespace-only line gives empty output, so the caller prints nothing.
            if (w.Length == 0) return "";
            try
            {
                switch (w[0])
                {
                    case "look": return Look();
                    case "quit": EngineHost.quitRequested = true; return "";
                    // A missing argument raises IndexOutOfRangeException, which the catch below
                    // turns into a "bad command" line.
                    case "wait": EngineHost.Run(Num(w[1])); return "";
                    // Key names match KeyCode ignoring case, so "space" and "Space" both work;
                    // only a key-up is sent.
                    case "key": EngineHost.KeyUp((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); return "";
                    case "pause":
                    // Both verbs broadcast OnApplicationPause: true for "pause", false for
                    // "resume".
                    case "resume": EngineHost.SendMessageToAll("OnApplicationPause", w[0] == "pause"); return "";
                    case "click":
                        GameObject target = Find(w[1]);
                        if (target == null) return "no active object " + w[1];
                        target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                        return "";
                    case "swipe":
                        // "swipe 100 200 300 200" sends Began at (100,200), then Moved at the
                        // midpoint (200,200), then Ended at (300,200). A frame runs between phases
                        // so each phase is seen in its own frame. Program.Main runs the frame
                        // after the command, and that frame sees the Ended touch.
                        float x1 = Num(w[1]), y1 = Num(w[2]), x2 = Num(w[3]), y2 = Num(w[4]);
                        EngineHost.SetTouches(Touch(TouchPhase.Began, x1, y1));
                        EngineHost.Frame();
                        EngineHost.SetTouches(Touch(TouchPhase.Moved, (x1 + x2) / 2, (y1 + y2) / 2));
                        EngineHost.Frame();
                        EngineHost.SetTouches(Touch(TouchPhase.Ended, x2, y2));
                        return "";
                }
                // Any other first word is taken as "<path> <Method> [args]".
                return Call(w);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                // Only these parse and lookup exception types become a message; any other
                // exception escapes Run.
                return "bad command '" + line.Trim() + "': " + e.Message;
            }
        }

        /// <summary>
        /// Components are searched in GetComponents order, and the first public instance method
        /// with a matching name and a fitting argument count is invoked. Overloads are not ranked
        /// further.
        /// </summary>
        static string Call(string[] w)
        {
            GameObject go = Find(w[0]);
            if (go == null) return "no active object " + w[0];
            if (w.Length < 2) return "usage: <path> <Method> [args]";
            string[] args = w.Skip(2).ToArray();
            foreach (Component c in go.GetComponents<Component>())
                foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    // The word count must lie between the number of required parameters and the
                    // total. For Foo(int a, int b = 3), one or two words match; zero or three do
                    // not.
                    if (m.Name != w[1] || args.Length > ps.Length || args.Length < ps.Count(p => !p.IsOptional)) continue;
                    // Unsupplied trailing parameters take their declared defaults. A word that
                    // fails to convert throws out to Run's catch.
                    object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                    object result;
                    try { result = m.Invoke(c, values); }
                    catch (TargetInvocationException e)
                    {
                        // An exception inside the game method is recorded in EngineHost.exceptions
                        // and logged, and the command prints nothing, so the session goes on.
                        EngineHost.exceptions.Add(e.InnerException);
                        Debug.LogException(e.InnerException);
                        return "";
                    }
                    // Void methods and null results print nothing; anything else prints through
                    // ToString.
                    return m.ReturnType == typeof(void) || result == null ? "" : result.ToString();
                }
            // Reached when no component has the name with a fitting arity, even if the name exists
            // with another arity.
            return "no method " + w[1] + " with " + args.Length + " argument(s) on " + w[0];
        }

        static object Convert(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            // A GameObject argument is resolved as a path and is null when nothing active matches.
            if (t == typeof(GameObject)) return Find(s);
            // Invariant culture makes "1.5" parse the same in every locale. A type that cannot be
            // converted throws InvalidCastException, which Run reports.
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static Touch Touch(TouchPhase phase, float x, float y)
        {
            return new Touch { fingerId = 0, phase = phase, position = new Vector2(x, y), tapCount = 1 };
        }

        /// <summary>Names joined by '/', each the first active object (in creation order) below the one before.</summary>
        public static GameObject Find(string path)
        {
            // Starts from no parent, so the first segment may match an object anywhere; an empty
            // path returns null.
            GameObject at = null;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                GameObject below = at;
                // A match only has to be a descendant of the previous one, not a direct child. The
                // g != below test is needed because IsChildOf is true for the transform itself.
                // Only the first match is kept with no backtracking: if the first "Dialog" lacks
                // an "okButton", "Dialog/okButton" is null even when a later Dialog has one.
                at = EngineHost.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy
                    && (below == null || (g != below && g.transform.IsChildOf(below.transform))));
                if (at == null) return null;
            }
            return at;
        }

        /// <summary>Every label the player can see, with its path and text (labels in a row with one path on one line), then the balls lit on the number board.</summary>
        public static string Look()
        {
            StringBuilder sb = new StringBuilder();
            string last = null;
            foreach (GameObject g in EngineHost.AllObjects())
            {
                UILabel label = g.GetComponent<UILabel>();
                Vector3 scale = g.transform.lossyScale;
                // Labels on disabled components, on inactive objects or squashed to zero scale are
                // skipped as invisible.
                if (label == null || !label.enabled || !g.activeInHierarchy || scale.x == 0 || scale.y == 0) continue;
                // Newlines in the text are escaped so each entry stays on one output line.
                string path = PathOf(g.transform), text = (label.text ?? "").Replace("\n", "\\n");
                // Only labels that come one after another in AllObjects order share a line. The
                // previous line's newline is removed so the text continues as "path: a | b".
                if (path == last) sb.Length -= Environment.NewLine.Length;
                sb.Append(path == last ? " | " : path + ": ").AppendLine(text);
                last = path;
            }
            NumberPanel board = UnityEngine.Object.FindObjectOfType<NumberPanel>();
            if (board != null && board.cellSprite != null)
            {
                // Ball n is cellSprite[n - 1]: with cells 0 and 4 enabled, this prints
                // "NumberPanel lit: 1 5".
                IEnumerable<int> lit = Enumerable.Range(1, board.cellSprite.Length).Where(n => board.cellSprite[n - 1] != null && board.cellSprite[n - 1].enabled);
                sb.AppendLine("NumberPanel lit: " + string.Join(" ", lit));
            }
            // TrimEnd drops the final newline, and the whole text when nothing was found.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Builds the full path from the root, such as "GameManager/topPanel/coinsLabel", in the
        /// form Find accepts.
        /// </summary>
        static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
    }
}
