// What a player, the inspector and UI buttons do, typed as one command a line:
// "N [KeyCode ...] [Axis=value ...]", "call Component.Method [int]", "set Component {json}".
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace CALBERIA.Example
{
    public static class Commands
    {
        /// <summary>
        /// Runs one command; returns a short message when the line can't be read, else null.
        /// </summary>
        public static string Run(string line, bool paced = false)
        {
            // Splits once: the verb, then the rest whole, so JSON with spaces stays together in
            // words[1].
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "type: N [KeyCode ...] [Axis=value ...] | call Component.Method [int] | set Component {json} | quit";
            try
            {
                if (words[0] == "call")
                    return Call(words.Length > 1 ? words[1] : "");
                // A bare "set" falls through to Frames, whose int parse fails with "can't read".
                if (words[0] == "set" && words.Length > 1)
                {
                    string[] parts = words[1].Split(' ', 2);
                    MonoBehaviour target = Find(parts[0]);
                    if (target == null)
                        return "no component " + parts[0];
                    // Only fields named in the JSON change; with no JSON, "{}" changes nothing.
                    JsonUtility.FromJsonOverwrite(parts.Length > 1 ? parts[1] : "{}", target);
                    return null;
                }
                return Frames(line, paced);
            }
            catch (Exception e)
            {
                // Parse errors and exceptions from an invoked method come back as this message
                // instead of escaping to the caller.
                return "can't read '" + line + "': " + e.Message;
            }
        }

        private static string Frames(string line, bool paced)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Zero is accepted; "-1" or a non-number is refused before any input is touched.
            if (!int.TryParse(words[0], out int frames) || frames < 0)
                return "can't read '" + line + "'";
            foreach (string word in words.Skip(1))
            {
                // Parsed with the invariant culture, so "Horizontal=-0.5" reads the same in any
                // locale; a missing value throws and Run reports it.
                if (word.Contains('='))
                {
                    string[] axis = word.Split('=');
                    Input.SetAxis(axis[0], float.Parse(axis[1], CultureInfo.InvariantCulture));
                }
                else if (Enum.TryParse(word, out KeyCode key))
                    Input.SetKey(key, true);
                else
                {
                    // A word that is no KeyCode name (matched case-sensitively, so "space" fails
                    // where "Space" works) first releases keys pressed by earlier words.
                    Input.ReleaseAll();
                    return "no key " + word;
                }
            }
            // The keys and axes set above hold for every frame, then are released before the next
            // command.
            Engine.RunFrames(frames, paced);
            Input.ReleaseAll();
            return null;
        }

        private static string Call(string text)
        {
            string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Exactly one dot is needed: "Entity.Die" passes, while "Die" or "A.B.C" gets the
            // usage text.
            string[] names = parts.Length > 0 ? parts[0].Split('.') : new string[0];
            if (names.Length != 2)
                return "call Component.Method [int]";
            MonoBehaviour target = Find(names[0]);
            if (target == null)
                return "no component " + names[0];
            object[] arguments = parts.Length > 1 ? new object[] { int.Parse(parts[1]) } : new object[0];
            // Private methods count too; the first with a matching name and parameter count wins,
            // and parameter types are not checked.
            MethodInfo method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == names[1] && m.GetParameters().Length == arguments.Length);
            if (method == null)
                return "no method " + parts[0];
            method.Invoke(target, arguments);
            return null;
        }

        private static MonoBehaviour Find(string type)
        {
            // Destroyed objects are skipped by Unity's bool test; the first component whose short
            // type name matches wins.
            return Engine.Objects.Where(o => o)
                .SelectMany(o => o.GetComponents<MonoBehaviour>())
                .FirstOrDefault(c => c && c.GetType().Name == type);
        }
    }
}
