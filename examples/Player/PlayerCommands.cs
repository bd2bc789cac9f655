/*
 * Runs one typed command against the live scene. Execute splits the line into words, picks a
 * command by its first word and word count, and hands the remaining words to helpers. Those
 * helpers find objects by name, fill in fields or toggles, call public methods through reflection
 * with arguments converted from text, or print the active hierarchy. Index lookups, Call and Look
 * walk only the active objects under Engine.roots, each object before its children. Mistakes in
 * the input print a short console line, while other failures are logged with their stack trace.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Scenes.Splash;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The user's actions, one a line: set, click, drag, key, call, wait, look, quit
/// </summary>
public static class PlayerCommands
{
    /// <summary>
    /// Look prints an object's position only when at least one of its components comes from this
    /// assembly.
    /// </summary>
    private static readonly Assembly m_Scripts = typeof(SplashController).Assembly;

    public static void Execute(string line)
    {
        // A blank or all-space line gives no words and is skipped without an echo, but a line
        // holding only "" gives one empty word.
        List<string> words = Split(line);
        if (words.Count == 0)
        {
            return;
        }
        // The command is echoed first, so any output or error it produces appears under it.
        Console.WriteLine("> " + line.Trim());
        try
        {
            // The case guards check the word count, so a known command with the wrong number of
            // arguments falls to default. For example, "click Button left" has three words and its
            // third is not "right".
            switch (words[0].ToLowerInvariant())
            {
                case "set" when words.Count >= 3:
                    Set(Find(words[1]), string.Join(" ", words.Skip(2)));
                    break;
                // && binds tighter than ||, so this matches two words, or three words whose last
                // is exactly "right" (case-sensitive).
                case "click" when words.Count == 2 || words.Count == 3 && words[2] == "right":
                    EventSystem.Click(Find(words[1]), words.Count == 3 ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
                    break;
                case "drag" when words.Count == 4:
                    EventSystem.Drag(Find(words[1]), new Vector2(Number(words[2]), Number(words[3])));
                    break;
                case "key" when words.Count == 2:
                    // "key LeftControl+S" presses LeftControl and S together. Key names match
                    // KeyCode case-insensitively, and an unknown name makes Enum.Parse throw
                    // ArgumentException, which is printed.
                    Input.Press(words[1].Split('+').Select(key => Enum.Parse<KeyCode>(key, true)).ToArray());
                    break;
                // The dot is required because Call splits the type from the method at the last
                // dot.
                case "call" when words.Count >= 2 && words[1].Contains('.'):
                    Call(words[1], words.Skip(2).ToArray());
                    break;
                case "wait" when words.Count == 2:
                    Engine.Run(Number(words[1]));
                    break;
                // look and quit ignore any further words.
                case "look":
                    Look();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    throw new ArgumentException("unknown command or arguments; commands: set <object> <value>, click <object> [right], "
                        + "drag <object> <dx> <dy>, key <Key>[+<Key>...], call <Component>.<Method> [arg...], wait <seconds>, look, quit");
            }
        }
        catch (TargetInvocationException exception)
        {
            // Invoke wraps a failure thrown inside the called method, so the inner exception is
            // logged to point at that code.
            Debug.LogException(exception.InnerException);
        }
        catch (Exception exception) when (exception is ArgumentException || exception is FormatException || exception is OverflowException)
        {
            // These exception types are treated as input mistakes and printed with the command
            // word but no stack trace.
            Console.WriteLine("[Player] " + words[0] + ": " + exception.Message);
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    // Words split at spaces; double quotes hold spaces and may make an empty word
    private static List<string> Split(string line)
    {
        // A null word means no word has started yet. This keeps "no word" apart from an empty
        // word.
        List<string> words = new List<string>();
        StringBuilder word = null;
        bool quoted = false;
        foreach (char c in line)
        {
            if (c == '"')
            {
                // A quote toggles quoting and starts a word even if nothing follows. So a"b c"d
                // yields one word, ab cd, and an unclosed quote keeps the rest of the line in one
                // word.
                quoted = !quoted;
                word = word ?? new StringBuilder();
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (word != null)
                {
                    words.Add(word.ToString());
                }
                word = null;
            }
            else
            {
                (word = word ?? new StringBuilder()).Append(c);
            }
        }
        // The last word has no trailing space to close it, so it is added here.
        if (word != null)
        {
            words.Add(word.ToString());
        }
        return words;
    }

    private static float Number(string text)
    {
        // Parsing uses the invariant culture, so the decimal separator is '.' whatever the
        // machine's locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    // An object by name, or "<name>[n]": the n-th active object with that name
    private static GameObject Find(string name)
    {
        // The pattern captures a name and a trailing bracketed number, as in "Row[2]".
        Match indexed = Regex.Match(name, @"^(.*)\[(\d+)\]$");
        // An exact GameObject.Find match comes first, so an object literally named "Row[2]" wins.
        // Otherwise the index is 1-based among same-named active objects: [2] takes the second,
        // and [0] maps to -1, which ElementAtOrDefault turns into null.
        GameObject found = GameObject.Find(name) ?? (indexed.Success
            ? ActiveObjects().Where(gameObject => gameObject.name == indexed.Groups[1].Value).ElementAtOrDefault(int.Parse(indexed.Groups[2].Value) - 1)
            : null);
        return found ?? throw new ArgumentException("no active object named '" + name + "'");
    }

    private static void Set(GameObject target, string value)
    {
        // An object with both components is treated as an input field. A toggle accepts only the
        // exact words on or off.
        InputField input = target.GetComponent<InputField>();
        Toggle toggle = target.GetComponent<Toggle>();
        if (input == null && (toggle == null || value != "on" && value != "off"))
        {
            throw new ArgumentException("'" + target.name + "' takes no such value (InputField text, or Toggle on|off)");
        }
        // The interactable check runs on whichever component will be changed.
        if (!(input ?? (Selectable)toggle).IsInteractable())
        {
            throw new ArgumentException("'" + target.name + "' is not interactable");
        }
        if (input != null)
        {
            input.text = value;
            // Setting text does not raise onEndEdit, so it is raised here and listeners see the
            // value as if the user had finished typing.
            input.onEndEdit.Invoke(input.text);
        }
        else
        {
            toggle.isOn = value == "on";
        }
    }

    private static void Call(string name, string[] arguments)
    {
        // The text is split at the last dot, so "Game.Menu.Open" gives type "Game.Menu" and method
        // "Open".
        string typeName = name.Substring(0, name.LastIndexOf('.'));
        string methodName = name.Substring(typeName.Length + 1);
        // This takes the first component, in walk order, whose class or any base class matches by
        // short or full name. A base-class name such as MonoBehaviour therefore matches the first
        // script found.
        Component target = ActiveObjects().SelectMany(gameObject => gameObject.GetComponents<Component>())
            .FirstOrDefault(component => IsOfType(component.GetType(), typeName))
            ?? throw new ArgumentException("no active " + typeName);
        Exception conversionError = null;
        // Each public instance method with the right name and parameter count is tried in
        // reflection order, including inherited ones. The first whose arguments all convert is
        // invoked.
        foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
        {
            ParameterInfo[] parameters = method.GetParameters();
            if (method.Name != methodName || parameters.Length != arguments.Length)
            {
                continue;
            }
            object[] values = new object[arguments.Length];
            try
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = Convert(arguments[i], parameters[i].ParameterType);
                }
            }
            catch (Exception exception)
            {
                // another overload of the same arity may take these arguments
                conversionError = exception;
                continue;
            }
            object result = method.Invoke(target, values);
            if (method.ReturnType != typeof(void))
            {
                // Only non-void results are printed, through ToString, and a null result prints as
                // "null".
                Console.WriteLine("[Player] " + name + " returned " + (result ?? "null"));
            }
            return;
        }
        // If an overload had the right count but its arguments didn't convert, the last conversion
        // error is rethrown; otherwise a no-such-method error is thrown.
        throw conversionError ?? new ArgumentException("no public " + methodName + " with " + arguments.Length + " argument(s) on " + typeName);
    }

    private static bool IsOfType(Type type, string name)
    {
        // This walks up the base types until it passes object.
        for (; type != null; type = type.BaseType)
        {
            if (type.Name == name || type.FullName == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks run in order: text, enum names (case-insensitive), dates, scene objects by Find name,
    /// components on a found object, and finally ChangeType for numbers and bool.
    /// </summary>
    private static object Convert(string text, Type type)
    {
        if (type == typeof(string))
        {
            return text;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        if (type == typeof(DateTime))
        {
            // Only year-month-day is accepted, optionally followed by T and hour:minute.
            return DateTime.ParseExact(text, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
        if (type == typeof(GameObject))
        {
            return Find(text);
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            Component component = Find(text).GetComponent(type);
            return component != null ? component : throw new ArgumentException("'" + text + "' has no " + type.Name);
        }
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static IEnumerable<GameObject> ActiveObjects()
    {
        return Engine.roots.SelectMany(root => ActiveObjects(root.transform));
    }

    private static IEnumerable<GameObject> ActiveObjects(Transform transform)
    {
        // An inactive object hides its whole subtree, because its children are not active in the
        // hierarchy either.
        if (!transform.gameObject.activeSelf)
        {
            return Enumerable.Empty<GameObject>();
        }
        // The object comes first, then each child's subtree in child order.
        return new[] { transform.gameObject }.Concat(transform.Cast<Transform>().SelectMany(ActiveObjects));
    }

    private static void Look()
    {
        foreach (GameObject gameObject in ActiveObjects())
        {
            StringBuilder line = new StringBuilder(Path(gameObject.transform));
            Text text = gameObject.GetComponent<Text>();
            TMP_Text textPro = gameObject.GetComponent<TMP_Text>();
            InputField input = gameObject.GetComponent<InputField>();
            Toggle toggle = gameObject.GetComponent<Toggle>();
            if (text != null || textPro != null)
            {
                // When an object has both, the legacy Text is shown rather than the TMP text.
                line.Append("  text=\"" + (text != null ? text.text : textPro.text) + "\"");
            }
            if (input != null)
            {
                line.Append("  input=\"" + input.text + "\"");
            }
            if (toggle != null)
            {
                line.Append(toggle.isOn ? "  [on]" : "  [off]");
            }
            if (gameObject.transform is RectTransform rect && gameObject.GetComponents<Component>().Any(component => component.GetType().Assembly == m_Scripts))
            {
                // "0.##" keeps at most two decimals: 10.5 prints as 10.5 and 3 as 3. The z angle
                // comes from localEulerAngles, so it is 0 to 360, and a -90 turn prints as 270.
                line.Append(string.Format(CultureInfo.InvariantCulture, "  at ({0:0.##}, {1:0.##}) rot {2:0.##}",
                    rect.anchoredPosition.x, rect.anchoredPosition.y, rect.localEulerAngles.z));
            }
            Console.WriteLine(line);
        }
    }

    private static string Path(Transform transform)
    {
        // Recurses to the root, giving paths like "Canvas/Panel/Button".
        return transform.parent == null ? transform.name : Path(transform.parent) + "/" + transform.name;
    }
}
