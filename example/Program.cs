// The host's part: starts the main-menu scene, runs frames and takes one host event per input line
// (see README). Each command-line argument, <Component> or <object>:<Component>, adds an object.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Frame length in seconds. It sets each Host.Frame step and the input wait: with no input,
    /// 0.02 * 1000 gives 20 ms per wait, or about 50 frames a second.
    /// </summary>
    const float Step = 0.02f;

    public static void Main(string[] args)
    {
        // Loading the menu builds it again; the empty level between a race and the menu goes on to it.
        Host.LevelLoaded = level =>
        {
            if (level == "MainMenu") MainMenuScene.Build();
            else if (level == "Track_Empty") Application.LoadLevel("MainMenu");
        };
        MainMenuScene.Build();
        // Splits each argument on ':'. The first piece names the object and the last piece the
        // component type, so "Car" alone adds an object named Car with a Car component.
        foreach (string extra in args) MainMenuScene.Add(extra.Split(':')[0], GameType(extra.Split(':').Last()));
        // One frame runs before any input is read.
        Host.Frame(Step);

        var lines = new BlockingCollection<string>();
        // ReadLine blocks, so input is read on its own background thread, and the main loop keeps
        // running frames. CompleteAdding at end of input makes IsCompleted true once the queue
        // drains, which ends the loop.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();

        while (!Host.QuitRequested && !lines.IsCompleted)
        {
            // With no event waiting, the game runs on in real time.
            if (!lines.TryTake(out string line, (int)(Step * 1000))) { Host.Frame(Step); continue; }
            // Blank lines are skipped without running a frame.
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line);
            // A failing command is printed and the loop goes on. For reflective calls, the invoked
            // method's own exception message is shown.
            try { Handle(line.Trim()); }
            catch (Exception e) { Console.WriteLine("host: " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
            // One frame follows every command, so its effects show before the next line is read.
            Host.Frame(Step);
        }
    }

    static Type GameType(string name)
    {
        // A name that resolves to nothing becomes an ArgumentException naming the missing class.
        return MainMenuScene.Game.GetType(name) ?? throw new ArgumentException("no game class " + name);
    }

    static void Handle(string line)
    {
        // Splits once only, so "type hello world" passes "hello world" whole.
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "open":
                Type state = GameType(rest);
                // Before the store opens, the current state's type is saved in exitState, or null
                // when there is no current state.
                if (state == typeof(StoreState)) StoreState.exitState = StateMachine.currentState?.GetType();
                StateMachine.LoadSpawnedState(state);
                break;
            case "click": Host.Click(rest); break;
            case "type": Host.Type(rest); break;
            case "mouse":
                string[] xy = rest.Split(' ');
                // Takes two numbers separated by a space. The invariant culture makes "1.5" parse
                // the same on any machine.
                Host.MouseUp(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                break;
            case "wait": Host.Run(float.Parse(rest, CultureInfo.InvariantCulture), Step); break;
            case "screen":
                Host.Frame(Step);
                // The Unity object's boolean test is false for a missing or destroyed state, which
                // then prints "none".
                Console.WriteLine("---- screen (current state: " + (StateMachine.currentState ? StateMachine.currentState.name : "none") + ")");
                foreach (string shown in Host.ScreenLines()) Console.WriteLine("  " + shown);
                Console.WriteLine("----");
                break;
            // Any other first word is an object name. The rest is split into a method name and its
            // arguments; an empty rest gives no words, which Call rejects.
            default: Call(words[0], rest.Length == 0 ? new string[0] : rest.Split(' ')); break;
        }
    }

    /// <summary>Calls a public method of a component on the named object, as a wired button would.</summary>
    static void Call(string objectName, string[] args)
    {
        GameObject target = Named(objectName) ?? throw new ArgumentException("no object " + objectName);
        string method = args.Length > 0 ? args[0] : throw new ArgumentException("no method given");
        string[] values = args.Skip(1).ToArray();
        foreach (Component c in target.GetComponents(typeof(Component)))
        {
            // Components are searched in GetComponents order. Within a component, the first public
            // method with a matching name and argument count wins, and after one call no further
            // components are tried.
            MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == values.Length);
            if (m == null) continue;
            // No wired button can start a coroutine or grant a product; only the billing store's answer grants one.
            if (m.ReturnType == typeof(IEnumerator)) throw new ArgumentException("refused: " + method + " is a coroutine, which only the game's own code starts");
            if (m.DeclaringType == typeof(StoreState) && method == "ApplyProduct") throw new ArgumentException("refused: a product is granted only by the billing store's answer");
            // Static methods are invoked without a target. Each text argument is converted to its
            // parameter's type by Parse.
            m.Invoke(m.IsStatic ? null : c, m.GetParameters().Select((p, i) => Parse(values[i], p.ParameterType)).ToArray());
            return;
        }
        throw new ArgumentException("no method " + method + " with " + values.Length + " arguments on " + objectName);
    }

    static GameObject Named(string name)
    {
        // Inactive objects are included, and every GameObject has a Transform, so every object is
        // searched. With duplicate names, the first one found is used.
        return Object.FindObjectsOfType(typeof(Transform), true).Cast<Transform>().Select(t => t.gameObject)
            .FirstOrDefault(g => g.name == name);
    }

    static object Parse(string value, Type type)
    {
        if (type == typeof(string)) return value;
        // Enum names are matched without regard to case.
        if (type.IsEnum) return Enum.Parse(type, value, true);
        if (typeof(Component).IsAssignableFrom(type))
            return (Named(value) ?? throw new ArgumentException("no object " + value)).GetComponent(type);
        // Other types go through Convert with the invariant culture, so "3" becomes 3 for an int
        // parameter.
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}
