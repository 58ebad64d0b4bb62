// The start: the typed lines that a user's taps and looks stand for, read between frames:
//   [<object name>/]<Component>.<Method> [args]  calls that public method on the active component of that type;
//   open <Window>                                 opens it through WindowManager.Open<T>();
//   tap                                           a tap on the screen (the next frame sees the mouse button down);
//   pause | resume | focus | unfocus              sends OnApplicationPause / OnApplicationFocus to the active components;
//   type <text>                                   types the text into the selected input field, as the keyboard would;
//   screen                                        prints the active objects with the text that they show;
//   wait <seconds>                                lets the frames run before the next line (for piped runs);
//   quit                                          ends the program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace Host
{
    public class Commands
    {
        /// <summary>
        /// The real-time moment until which Waiting is true. Only "wait" sets it, and it starts at
        /// 0, so nothing waits at first.
        /// </summary>
        float waitUntil;

        public bool Quit { get; private set; }

        public bool Waiting { get { return Time.realtimeSinceStartup < waitUntil; } }

        public void Run(string line)
        {
            // Quoted text stays one word, so an empty or blank line gives no words and does
            // nothing.
            var words = Split(line);
            if (words.Count == 0) return;
            try
            {
                // The first word picks the command. Any word that is not a keyword is taken as a
                // [<object>/]<Component>.<Method> call.
                switch (words[0])
                {
                    case "quit": Quit = true; break;
                    case "screen": Console.Write(Screen()); break;
                    // "wait 1.5" sets waitUntil 1.5 s ahead. The invariant culture makes a dot the
                    // decimal separator. A missing number throws, and the catch below reports it
                    // as a "?" line.
                    case "wait": waitUntil = Time.realtimeSinceStartup + float.Parse(words[1], CultureInfo.InvariantCulture); break;
                    case "open": Open(words[1]); break;
                    case "tap": Input.Tap(); break;
                    // This takes the raw line rather than the split words, so inner spaces and
                    // quotes survive: "type  hello  world" types "hello  world". Substring(4)
                    // drops the word "type".
                    case "type": Type(line.Trim().Substring(4).TrimStart()); break;
                    // "pause" sends true and "resume" sends false. Likewise "focus" sends true and
                    // "unfocus" sends false.
                    case "pause": case "resume": Send("OnApplicationPause", words[0] == "pause"); break;
                    case "focus": case "unfocus": Send("OnApplicationFocus", words[0] == "focus"); break;
                    default: Call(words[0], words.Skip(1).ToList()); break;
                }
            }
            catch (Exception e)
            {
                // An error thrown inside an invoked method arrives wrapped in
                // TargetInvocationException and is logged with its stack. The host's own errors,
                // such as bad syntax or an unknown type, print one "? message" line.
                var inner = e is TargetInvocationException ? e.InnerException : e;
                if (e is TargetInvocationException) Debug.LogException(inner);
                else Console.WriteLine("? " + inner.Message);
            }
        }

        static List<string> Split(string line)
        {
            // Each match is either a quoted run without its quotes or a run of non-space
            // characters. For example, Shop.Buy "big pack" 3 gives Shop.Buy, big pack and 3.
            return Regex.Matches(line.Trim(), "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
        }

        /// <summary>The game's type of that name, else the engine's.</summary>
        static Type FindType(string name)
        {
            // Only the simple name is compared, not the namespace, and the first match wins.
            // Because the game's assembly comes first, a game type hides an engine type of the
            // same name.
            var type = typeof(App).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).FirstOrDefault(t => t.Name == name);
            if (type == null) throw new ArgumentException("no type " + name);
            return type;
        }

        static void Open(string windowName)
        {
            // A named type that does not derive from Window fails the generic constraint in
            // MakeGenericMethod with an ArgumentException.
            var open = typeof(WindowManager).GetMethod("Open").MakeGenericMethod(FindType(windowName));
            open.Invoke(SingletonMonoBehaviour<WindowManager>.Instance, null);
        }

        static void Type(string text)
        {
            if (InputField.selected == null) throw new ArgumentException("no selected input field");
            InputField.selected.Type(text);
        }

        static void Send(string message, bool value)
        {
            // FindObjectsOfType returns only active components. Each one that has a method of that
            // name taking a single bool gets the call, private methods included.
            foreach (var component in Object.FindObjectsOfType<MonoBehaviour>())
            {
                var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(bool) }, null);
                if (method != null) method.Invoke(component, new object[] { value });
            }
        }

        static void Call(string target, List<string> args)
        {
            // For "Shop/Panel.Refresh", the last slash gives the object name "Shop", the text
            // between the slash and the last dot gives the component "Panel", and the method is
            // "Refresh". Without a slash, slash is -1 and the component name starts at 0.
            var slash = target.LastIndexOf('/');
            var objectName = slash < 0 ? null : target.Substring(0, slash);
            var dot = target.LastIndexOf('.');
            if (dot < slash) throw new ArgumentException("expected [<object>/]<Component>.<Method>");
            var type = FindType(target.Substring(slash + 1, dot - slash - 1));
            var methodName = target.Substring(dot + 1);
            // The object name is compared with each component's own game object name.
            var candidates = Object.FindObjectsOfType(type).Cast<Component>().Where(c => objectName == null || c.gameObject.name == objectName).ToList();
            if (candidates.Count == 0) throw new ArgumentException("no active " + type.Name + (objectName == null ? "" : " on " + objectName));
            // With several active matches and no object name, they are listed and the first one in
            // FindObjectsOfType order is used.
            if (candidates.Count > 1 && objectName == null)
                Console.WriteLine("(" + candidates.Count + " active " + type.Name + ": " + string.Join(", ", candidates.Select(c => c.gameObject.name)) + "; using the first)");
            var component = candidates[0];
            // This takes the first public overload whose required parameters are at most the given
            // arguments and whose total parameters are at least that many. So Buy(string id, int
            // count = 1) accepts one or two arguments.
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Count && m.GetParameters().Length >= args.Count);
            if (method == null) throw new ArgumentException("no public " + type.Name + "." + methodName + " taking " + args.Count + " argument(s)");
            var parameters = method.GetParameters();
            // Missing trailing arguments take the parameters' default values.
            var values = parameters.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            var result = method.Invoke(component, values);
            // An IEnumerator result is run as a coroutine on that component instead of being
            // printed.
            if (result is IEnumerator && component is MonoBehaviour) ((MonoBehaviour)component).StartCoroutine((IEnumerator)result);
            else if (method.ReturnType != typeof(void)) Console.WriteLine("= " + result);
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string)) return text;
            // Enum names are matched case-insensitively.
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                // Items are comma-separated and empty entries are dropped, so "1,,2" for int[]
                // gives {1, 2}. A List<T> is built from the typed array through its collection
                // constructor.
                var items = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => Convert(t.Trim(), element)).ToList();
                var array = Array.CreateInstance(element, items.Count);
                for (var i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            // For a Nullable<T> parameter the text is converted to T.
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            return System.Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture);
        }

        /// <summary>The active objects, as a tree, with the text that each shows; branches that show no text and hold none of the game's components are left out.</summary>
        public static string Screen()
        {
            // Only top-level objects without hide flags are shown, which leaves out the pump's
            // HideAndDontSave object.
            var roots = Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null && g.hideFlags == HideFlags.None);
            var lines = new List<string>();
            foreach (var root in roots) Print(root.transform, 0, lines, root.name == "Boot");
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        /// <summary>Of the boot objects (the services kept across scenes), only those that show a text.</summary>
        static bool Print(Transform t, int depth, List<string> lines, bool boot)
        {
            if (!t.gameObject.activeInHierarchy) return false;
            // This takes the first non-empty text among the object's Text components.
            var text = t.GetComponents<Text>().Select(x => x.text).FirstOrDefault(x => !string.IsNullOrEmpty(x));
            // Children print before their parent is known to be kept, so the parent's line is
            // inserted at this earlier position above them.
            var at = lines.Count;
            var shown = false;
            foreach (Transform child in t) shown |= Print(child, depth + 1, lines, boot);
            // A branch with no shown child and no text is dropped unless it is a non-boot root or
            // carries a component from the game's assembly.
            if (!shown && text == null && (depth > 0 || boot) && (boot || !t.GetComponents<MonoBehaviour>().Any(c => c.GetType().Assembly == typeof(App).Assembly))) return false;
            // Each level indents two spaces and prints as "name: text".
            lines.Insert(at, new string(' ', depth * 2) + t.gameObject.name + (text == null ? "" : ": " + text));
            return true;
        }
    }
}
