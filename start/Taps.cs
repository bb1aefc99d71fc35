// The start's taps: a line names a component type and one of its public instance methods with at most
// one literal argument, as a scene button's On Click entry does ("FactionSelectionScreenUIManager.FactionButtonPressed 1").
// "Type[n].Method" picks the n-th live object holding that component; "key Escape" presses a key for one frame;
// "pause" and "resume" send the app to the background and back; "screen" logs what is on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Taps
{
    /// <summary>Carries out one line of input on the live scene, and logs and returns what it did.</summary>
    public static string Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0) return null;
        if (line == "pause" || line == "resume")
        {
            Say("tap: " + line);
            EngineHost.SendApplicationPause(line == "pause");
            return line;
        }
        if (line == "screen") return ShowScreen();
        string[] words = Split(line);
        if (words[0] == "key")
        {
            KeyCode key;
            if (words.Length < 2 || !Enum.TryParse(words[1], out key)) return Say("tap: no key " + (words.Length < 2 ? "" : words[1]));
            EngineHost.PressKey(key);
            return Say("tap: key " + key);
        }
        int dot = words[0].LastIndexOf('.');
        if (dot <= 0) return Say("tap: '" + line + "' names no Component.Method");
        string typeName = words[0].Substring(0, dot), methodName = words[0].Substring(dot + 1);
        int index = 0;
        int bracket = typeName.IndexOf('[');
        if (bracket > 0)
        {
            int.TryParse(typeName.Substring(bracket + 1).TrimEnd(']'), out index);
            typeName = typeName.Substring(0, bracket);
        }
        Type type = typeof(Taps).Assembly.GetType(typeName) ?? typeof(GameObject).Assembly.GetType(typeName);
        if (type == null || !typeof(Component).IsAssignableFrom(type)) return Say("tap: no component type " + typeName);
        UnityEngine.Object[] live = UnityEngine.Object.FindObjectsOfType(type);
        if (index >= live.Length) return Say("tap: no live " + typeName + (index > 0 ? "[" + index + "]" : ""));
        string[] args = words.Skip(1).ToArray();
        if (args.Length > 1) return Say("tap: a button calls one method with at most one argument, not " + args.Length);
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == methodName && !m.IsGenericMethodDefinition && m.GetParameters().Length == args.Length);
        if (method == null) return Say("tap: " + typeName + " has no public instance method " + methodName + " taking " + args.Length + " argument(s)");
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            try { values[i] = Convert(args[i], parameters[i].ParameterType); }
            catch (Exception) { return Say("tap: '" + args[i] + "' is not a " + parameters[i].ParameterType.Name); }
        }
        string said = "tap: " + typeName + (index > 0 ? "[" + index + "]" : "") + "." + methodName + "(" + string.Join(", ", args) + ")";
        Say(said);
        try { method.Invoke(live[index], values); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        return said;
    }

    // What Unity would draw, as text: the scene, each shown panel that a behaviour's "...Panel" field holds,
    // and each shown text that a field holds, with its owner and field (the owner indexed as taps index it).
    static string ShowScreen()
    {
        var lines = new List<string> { "screen: scene " + Application.loadedLevel + " " + Application.loadedLevelName };
        foreach (Type type in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.GetType()).Distinct().OrderBy(t => t.Name))
        {
            UnityEngine.Object[] live = UnityEngine.Object.FindObjectsOfType(type);
            for (int i = 0; i < live.Length; i++)
            {
                if (live[i].GetType() != type) continue;
                string owner = type.Name + (live.Length > 1 ? "[" + i + "]" : "");
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    object value = field.GetValue(live[i]);
                    if (value is GameObject panel && panel != null && field.Name.EndsWith("Panel") && panel.activeInHierarchy)
                        lines.Add("panel: " + owner + "." + field.Name);
                    else if (value is Text text && text != null && text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
                        lines.Add(owner + "." + field.Name + ": " + text.text.Replace("\n", "\\n"));
                }
            }
        }
        foreach (string shown in lines) Debug.Log(shown);
        return string.Join("\n", lines);
    }

    static string Say(string said)
    {
        Debug.Log(said);
        return said;
    }

    static object Convert(string word, Type type)
    {
        if (type == typeof(string)) return word;
        if (type.IsEnum) return Enum.Parse(type, word);
        return System.Convert.ChangeType(word, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    // Words split at spaces; a "quoted string" is one word.
    static string[] Split(string line)
    {
        var words = new System.Collections.Generic.List<string>();
        int i = 0;
        while (i < line.Length)
        {
            if (line[i] == ' ') { i++; continue; }
            if (line[i] == '"')
            {
                int end = line.IndexOf('"', i + 1);
                if (end < 0) end = line.Length;
                words.Add(line.Substring(i + 1, end - i - 1));
                i = end + 1;
            }
            else
            {
                int end = line.IndexOf(' ', i);
                if (end < 0) end = line.Length;
                words.Add(line.Substring(i, end - i));
                i = end;
            }
        }
        return words.ToArray();
    }
}
