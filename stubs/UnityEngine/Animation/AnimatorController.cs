// Engine stand-in for UnityEngine.RuntimeAnimatorController: the state graph that an Animator runs.
// Graphs come from one plain description file, Assets/Resources/animators.txt, a block per controller:
//
//   [GachaResult]                          a controller; an Animator on an object of this name uses it
//   state Idle 1 loop                      a state and its length in seconds; the first state is the default
//   state GachaStart 2 then StartEndIdle   when its time is up it moves on to StartEndIdle
//   state StartEndIdle 1 loop              (layer 1 states: "state 1:Name ...")
//   when GachaStart: any -> GachaStart     a transition: conditions, from state ("any" = every state), to state
//   when State=1, !Hidden: Idle -> Show    conditions: a trigger name, name=value, name>value, name<value, name, !name
//
// A set trigger whose name is a state's name also moves there; without a controller every trigger does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string name;
            public int layer;
            public float length = 1f;
            public bool loop;
            public string next;
        }

        internal sealed class Condition
        {
            public string parameter;
            public char op;      // 't' trigger, '=', '>', '<', 'b' bool true, '!' bool false
            public float value;
        }

        internal sealed class Transition
        {
            public string from;  // null = any state
            public string to;
            public List<Condition> conditions = new List<Condition>();
        }

        internal readonly List<State> states = new List<State>();
        internal readonly List<Transition> transitions = new List<Transition>();

        // A blank placeholder (an asset named by the game): no states.
        internal RuntimeAnimatorController() { }

        internal State Find(int layer, string stateName)
        {
            foreach (var s in states) if (s.layer == layer && s.name == stateName) return s;
            return null;
        }

        internal State DefaultState(int layer)
        {
            foreach (var s in states) if (s.layer == layer) return s;
            return null;
        }

        // Library ---------------------------------------------------------------------------------

        static Dictionary<string, RuntimeAnimatorController> library;

        static RuntimeAnimatorController() { PlayerLoop.OnReset += () => library = null; }

        public static string DescriptionFile { get { return Path.Combine(Application.dataPath, "Resources", "animators.txt"); } }

        /// <summary>The described controller of that name (an object's name, "(Clone)" dropped), or null.</summary>
        internal static RuntimeAnimatorController Named(string controllerName)
        {
            if (library == null)
            {
                library = new Dictionary<string, RuntimeAnimatorController>();
                if (File.Exists(DescriptionFile))
                    foreach (var c in Parse(File.ReadAllText(DescriptionFile))) library[c.name] = c;
            }
            if (controllerName == null) return null;
            while (controllerName.EndsWith("(Clone)")) controllerName = controllerName.Substring(0, controllerName.Length - 7).TrimEnd();
            RuntimeAnimatorController found;
            return library.TryGetValue(controllerName, out found) ? found : null;
        }

        /// <summary>Reads controllers in the description format (see the file's header).</summary>
        internal static List<RuntimeAnimatorController> Parse(string text)
        {
            var result = new List<RuntimeAnimatorController>();
            RuntimeAnimatorController current = null;
            int lineNumber = 0;
            foreach (var raw in text.Split('\n'))
            {
                lineNumber++;
                var line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                line = line.Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new RuntimeAnimatorController { name = line.Substring(1, line.Length - 2).Trim() };
                    result.Add(current);
                    continue;
                }
                if (current == null) throw new FormatException("animators.txt:" + lineNumber + ": a line before the first [controller]");
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "state") current.states.Add(ParseState(words, lineNumber));
                else if (words[0] == "when") current.transitions.Add(ParseTransition(line.Substring(4), lineNumber));
                else throw new FormatException("animators.txt:" + lineNumber + ": expected 'state' or 'when'");
            }
            return result;
        }

        static State ParseState(string[] words, int lineNumber)
        {
            if (words.Length < 2) throw new FormatException("animators.txt:" + lineNumber + ": a state needs a name");
            var s = new State();
            ParseLayered(words[1], out s.layer, out s.name);
            for (int i = 2; i < words.Length; i++)
            {
                float seconds;
                if (words[i] == "loop") s.loop = true;
                else if (words[i] == "then" && i + 1 < words.Length) { string n; int l; ParseLayered(words[++i], out l, out n); s.next = n; }
                else if (float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) s.length = Math.Max(0.0001f, seconds);
                else throw new FormatException("animators.txt:" + lineNumber + ": unknown word '" + words[i] + "'");
            }
            return s;
        }

        static void ParseLayered(string word, out int layer, out string stateName)
        {
            layer = 0;
            stateName = word;
            int colon = word.IndexOf(':');
            if (colon > 0 && int.TryParse(word.Substring(0, colon), out layer)) stateName = word.Substring(colon + 1);
            else layer = 0;
        }

        static Transition ParseTransition(string rest, int lineNumber)
        {
            int colon = rest.IndexOf(':');
            int arrow = rest.IndexOf("->", StringComparison.Ordinal);
            if (colon < 0 || arrow < colon) throw new FormatException("animators.txt:" + lineNumber + ": expected 'when conditions: from -> to'");
            var t = new Transition();
            var from = rest.Substring(colon + 1, arrow - colon - 1).Trim();
            t.from = from == "any" ? null : from;
            t.to = rest.Substring(arrow + 2).Trim();
            foreach (var part in rest.Substring(0, colon).Split(','))
            {
                var c = part.Trim();
                if (c.Length == 0) continue;
                int op = c.IndexOfAny(new[] { '=', '>', '<' });
                if (op > 0)
                {
                    t.conditions.Add(new Condition
                    {
                        parameter = c.Substring(0, op).Trim(),
                        op = c[op],
                        value = ParseValue(c.Substring(op + 1).Trim(), lineNumber)
                    });
                }
                else if (c.StartsWith("!")) t.conditions.Add(new Condition { parameter = c.Substring(1).Trim(), op = '!' });
                else t.conditions.Add(new Condition { parameter = c, op = 't' });
            }
            return t;
        }

        static float ParseValue(string s, int lineNumber)
        {
            if (s == "true") return 1f;
            if (s == "false") return 0f;
            float v;
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                throw new FormatException("animators.txt:" + lineNumber + ": bad value '" + s + "'");
            return v;
        }
    }
}
