// The Unity player's part, and no more: it builds the game's scenes and prefabs (blank placeholders, no
// art), runs frames of 1/50 s and turns typed commands into taps. Start: dotnet run --project example
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Game;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Player
{
    /// <summary>
    /// Each simulated frame advances Time by 0.02 s, and Wait turns seconds into a whole number of
    /// such frames.
    /// </summary>
    const float FrameTime = 1 / 50f;

    /// <summary>
    /// Reads one command per line until input ends. "wait S" runs frames, while "click NAME" and
    /// "tap N" press a button or a colour slot and then settle. Anything else is reported, and the
    /// screen is printed again before the next prompt.
    /// </summary>
    public static void Main()
    {
        Boot();
        while (true)
        {
            PrintScreen();
            Console.Write("> ");
            Console.Out.Flush();
            var line = Console.ReadLine();
            if (line == null)
            {
                return;
            }
            // RemoveEmptyEntries lets extra spaces through, so "tap  2" still gives two words,
            // while a third word makes every command unknown.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var argument = words.Length == 2 ? words[1] : null;
            if (words.Length == 2 && words[0] == "wait" && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
            {
                Wait(seconds);
            }
            else if (words.Length == 2 && (words[0] == "click" && Click(argument) || words[0] == "tap" && int.TryParse(argument, out var slot) && Tap(slot)))
            {
                // A click or tap may call LoadScene, which only takes effect at the end of a
                // frame. Settling runs frames until a frame ends without a load, and that frame is
                // the one that gives the new scene's scripts their Start.
                Settle();
            }
            else
            {
                Console.WriteLine("unknown command or name: " + line.Trim());
            }
        }
    }

    /// <summary>Registers the scenes and prefabs, then starts the Init scene.</summary>
    public static void Boot()
    {
        // The lambda captures the single loop variable shared by every pass. It still builds Obj1
        // to Obj20 because Resources.Add calls it at once; deferring the call would make every
        // prefab Shape(21).
        for (var type = 1; type <= 20; type++)
        {
            Resources.Add("Prefabs/Obj" + type, () => Shape(type));
        }
        Resources.Add("Prefabs/ClearParticle", () =>
        {
            var particle = new GameObject("ClearParticle");
            // Half a second: ParticleAutoFreePools schedules the particle's return to the pool
            // after this duration.
            particle.AddComponent<ParticleSystem>().duration = 0.5f;
            particle.AddComponent<ParticleAutoFreePools>();
            return particle;
        });
        // Scenes are only registered here. Each builder runs when its scene loads, inside
        // SceneManager.Build, so no Awake runs before the whole scene exists.
        SceneManager.AddScene("Init", () => new GameObject("InitGameEngine").AddComponent<InitGameEngine>());
        SceneManager.AddScene("Menu", () => Panel("Menu").AddComponent<MenuUI>());
        SceneManager.AddScene("Main", BuildMain);
        // LoadScene only marks Init as pending. The Settle below runs the frame that builds it and
        // the following frame that starts its scripts.
        SceneManager.LoadScene("Init");
        Settle();
    }

    /// <summary>A root with ObjActor and one to five parts, each a sprite with a collider.</summary>
    static GameObject Shape(int type)
    {
        var shape = new GameObject("Obj" + type);
        shape.AddComponent<ObjActor>();
        // The part count cycles from 1 to 5: type 1 gives 1 part, type 5 gives 5, type 6 gives 1
        // again and type 20 gives 5. Parts sit one unit apart along x, starting at 0.
        for (var i = 1; i <= 1 + (type - 1) % 5; i++)
        {
            var part = new GameObject("part" + i);
            part.AddComponent<SpriteRenderer>();
            part.AddComponent<PolygonCollider2D>();
            part.transform.parent = shape.transform;
            part.transform.localPosition = new Vector3(i - 1, 0, 0);
        }
        return shape;
    }

    /// <summary>
    /// The panel's view is read from UI/&lt;componentName&gt;.xml the first time its ui is asked
    /// for.
    /// </summary>
    static GameObject Panel(string componentName)
    {
        var gameObject = new GameObject(componentName);
        var panel = gameObject.AddComponent<UIPanel>();
        panel.packageName = "UI";
        panel.componentName = componentName;
        return gameObject;
    }

    /// <summary>
    /// Setting fields after AddComponent works because this builder runs inside SceneManager.Build,
    /// which holds back every Awake until it returns. As a result, ParticleManager.Awake already
    /// finds clearParticlePrefab set when it creates the pool.
    /// </summary>
    static void BuildMain()
    {
        var role = new GameObject("role");
        role.AddComponent<SpriteRenderer>();
        var colorManager = new GameObject("ColorManager").AddComponent<ColorManager>();
        // The role sprite hangs under ColorManager, so its world position is the manager's
        // position plus its own.
        role.transform.parent = colorManager.transform;
        colorManager.roleTransform = role.transform;
        colorManager.colorBtns = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta };
        colorManager.speed = 2;
        new GameObject("ParticleManager").AddComponent<ParticleManager>().clearParticlePrefab =
            Resources.Load<GameObject>("Prefabs/ClearParticle");
        var main = Panel("Main");
        main.AddComponent<AudioSource>();
        main.AddComponent<MainUI>();
        var ground = new GameObject("Ground").AddComponent<GroundMove>();
        ground.ground1Transform = new GameObject("ground1").transform;
        ground.ground2Transform = new GameObject("ground2").transform;
        // ground2 starts 14.5 units right of ground1, which stays at the origin.
        ground.ground2Transform.position = new Vector3(14.5f, 0, 0);
    }

    /// <summary>Runs frames until one ends without loading a scene, so that a loaded scene has started.</summary>
    public static void Settle()
    {
        // RunFrame returns true only for a frame that ended by loading a scene, so a scene that
        // loads another on every frame would keep this loop going.
        while (Application.RunFrame(FrameTime))
        {
        }
    }

    public static void Wait(float seconds)
    {
        // Math.Round rounds half to even, so "wait 1" runs 50 frames and "wait 0.01" (0.5 frames)
        // runs none. A scene loaded during the wait is started by the wait's next frame.
        for (var i = 0; i < Math.Round(seconds / FrameTime); i++)
        {
            Application.RunFrame(FrameTime);
        }
    }

    /// <summary>The scene's panel, then the windows over it.</summary>
    static IEnumerable<GObject> Views() => Object.FindObjectsOfType<UIPanel>().Select(p => (GObject)p.ui).Append(GRoot.inst);

    /// <summary>
    /// Walks the view tree depth first. A hidden object hides its whole subtree, and a button is
    /// returned without looking inside it.
    /// </summary>
    static IEnumerable<GButton> Buttons(GObject view) => !view.visible ? Enumerable.Empty<GButton>()
        : view is GButton button ? new[] { button }
        : view is GComponent component ? component.GetChildren().SelectMany(Buttons)
        : Enumerable.Empty<GButton>();

    /// <summary>Clicks the visible button called name in the topmost view that has one.</summary>
    public static bool Click(string name)
    {
        // Views lists panels first and GRoot last, with GRoot's windows in the order they were
        // last shown, so the last match is the one on top. A name that matches no visible button
        // returns false.
        var button = Views().SelectMany(Buttons).LastOrDefault(b => b.name == name);
        button?.Click();
        return button != null;
    }

    /// <summary>
    /// Null when no active MainUI exists, which is the case outside the Main scene; if there are
    /// several, the first one found is used.
    /// </summary>
    static GList Slots() => Object.FindObjectsOfType<MainUI>().Select(m => m.GetComponent<UIPanel>().ui.GetChild("btnList").asList).FirstOrDefault();

    /// <summary>Taps a colour slot of the Main screen, as a finger would.</summary>
    public static bool Tap(int slot)
    {
        var slots = Slots();
        // Returning false for these cases lets Main report the command as unknown instead of
        // throwing.
        if (slots == null || slot < 0 || slot >= slots.numChildren)
        {
            return false;
        }
        slots.GetChildAt(slot).Click();
        return true;
    }

    /// <summary>The colour a slot shows, or null when it is empty.</summary>
    public static Color? Slot(int slot) => Slot(Slots().GetChildAt(slot).asCom);

    /// <summary>
    /// Page 1 of the item's status controller marks a filled slot, whose colour is taken from its
    /// colorBtn graph; every other page counts as empty.
    /// </summary>
    static Color? Slot(GComponent item) =>
        item.GetController("status").selectedIndex == 1 ? item.GetChild("colorBtn").asGraph.color : null;

    public static void PrintScreen()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (var view in Views())
        {
            Print(view);
        }
        // Only active objects in a loaded scene are found, so prefabs registered with
        // Resources.Add never appear here.
        foreach (var sprite in Object.FindObjectsOfType<SpriteRenderer>())
        {
            Console.WriteLine("sprite " + sprite.gameObject.name + ": " + sprite.color);
        }
    }

    static void Print(GObject view)
    {
        if (!view.visible)
        {
            return;
        }
        switch (view)
        {
            // Items with a status controller are colour slots. Others, such as ranking rows, print
            // their children's texts on one line.
            case GList list:
                var items = list.GetChildren();
                for (var i = 0; i < items.Length; i++)
                {
                    var item = items[i].asCom;
                    Console.WriteLine(item.GetController("status") == null
                        ? string.Join(" ", item.GetChildren().Select(c => c.text))
                        : "slot " + i + ": " + (Slot(item)?.ToString() ?? "empty"));
                }
                break;
            // GButton and GList derive from GComponent, so their cases must come before it;
            // otherwise they would be printed as plain containers.
            case GButton button:
                Console.WriteLine("[" + button.name + "]" + (button.selected ? " on" : string.Empty));
                break;
            case GComponent component:
                Array.ForEach(component.GetChildren(), Print);
                break;
            case GTextField text:
                Console.WriteLine(text.name + ": " + text.text);
                break;
        }
    }
}
