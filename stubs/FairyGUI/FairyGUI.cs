// Stand-in for FairyGUI, the UI renderer: nothing is drawn. Views are read from the plain XML files that
// the game ships under Assets/Resources/<package>/, and the host's GObject.Click() stands for a tap.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();

    public delegate void EventCallback1(EventContext context);

    public delegate void TimerCallback(object param);

    public class EventContext
    {
        public object data;
    }

    public class EventListener
    {
        readonly List<EventCallback1> callbacks = new List<EventCallback1>();

        public void Add(EventCallback0 callback) => callbacks.Add(context => callback());
        public void Add(EventCallback1 callback) => callbacks.Add(callback);

        internal void Call(object data)
        {
            var context = new EventContext { data = data };
            callbacks.ToList().ForEach(c => c(context));
        }
    }

    public class GObject
    {
        public string name = string.Empty;
        public string text = string.Empty;
        public bool visible = true;
        public Vector3 position;
        public float width, height;
        public readonly EventListener onClick = new EventListener();
        internal string resourceURL;

        public GComponent parent { get; internal set; }
        public GComponent asCom => this as GComponent;
        public GButton asButton => this as GButton;
        public GList asList => this as GList;
        public GTextField asTextField => this as GTextField;
        public GGraph asGraph => this as GGraph;

        /// <summary>
        /// Only adds positions up the parent chain, unlike FairyGUI, where scale, rotation and
        /// pivot also count.
        /// </summary>
        public Vector2 LocalToGlobal(Vector2 point)
        {
            var global = new Vector2(point.x + position.x, point.y + position.y);
            return parent == null ? global : parent.LocalToGlobal(global);
        }

        public void MakeFullScreen()
        {
            width = GRoot.inst.width;
            height = GRoot.inst.height;
        }

        /// <summary>Host: a tap. On a list item the list's onClickItem follows, with the item as data.</summary>
        public void Click()
        {
            onClick.Call(null);
            (parent as GList)?.onClickItem.Call(this);
        }
    }

    public class GTextField : GObject
    {
    }

    public class GGraph : GObject
    {
        public Color color = Color.white;
    }

    public class Container
    {
        public Vector3 position;
    }

    public class Controller
    {
        int _selectedIndex;
        internal string name;
        internal int pageCount;

        public int selectedIndex
        {
            get => _selectedIndex;
            set => _selectedIndex = value >= 0 && value < pageCount ? value : throw new ArgumentOutOfRangeException(nameof(value), "Invalid selected index");
        }
    }

    public class GComponent : GObject
    {
        readonly List<GObject> children = new List<GObject>();
        internal readonly List<Controller> controllers = new List<Controller>();
        public readonly Container container = new Container();

        public int numChildren => children.Count;
        public GObject[] GetChildren() => children.ToArray();
        public GObject GetChild(string name) => children.Find(c => c.name == name);
        public GObject GetChildAt(int index) => children[index];
        public Controller GetController(string name) => controllers.Find(c => c.name == name);

        public GObject AddChild(GObject child)
        {
            child.parent?.RemoveChild(child);
            children.Add(child);
            child.parent = this;
            return child;
        }

        public GObject RemoveChild(GObject child)
        {
            children.Remove(child);
            child.parent = null;
            return child;
        }
    }

    public class GButton : GComponent
    {
        public bool selected;
    }

    public class GList : GComponent
    {
        readonly List<GObject> pool = new List<GObject>();
        public readonly EventListener onClickItem = new EventListener();

        public GObject AddItemFromPool(string url)
        {
            var item = pool.Find(o => o.resourceURL == url) ?? UIPackage.CreateObjectFromURL(url);
            pool.Remove(item);
            return AddChild(item);
        }

        public void RemoveChildrenToPool()
        {
            foreach (var child in GetChildren())
            {
                pool.Add(RemoveChild(child));
            }
        }
    }

    public class GRoot : GComponent
    {
        public static float contentScaleFactor = 1;
        /// <summary>
        /// Fixed at 640 by 1136, unlike FairyGUI, where GRoot takes its size from the screen.
        /// </summary>
        public static readonly GRoot inst = new GRoot { width = 640, height = 1136 };
    }

    public class Stage
    {
        public static readonly Stage inst = new Stage();
        /// <summary>
        /// Fixed, unlike FairyGUI, where stageHeight follows the screen.
        /// </summary>
        public int stageHeight = 1136;
    }

    public static class StageCamera
    {
        public static Camera main = new Camera();
    }

    public static class UIConfig
    {
        public static string defaultFont = string.Empty;
    }

    public static class UIPackage
    {
        public static string GetItemURL(string pkgName, string resName) => "ui://" + pkgName + "/" + resName;

        internal static GObject CreateObjectFromURL(string url)
        {
            var item = url.Substring("ui://".Length).Split('/');
            return CreateObject(item[0], item[1]);
        }

        /// <summary>
        /// Reads Assets/Resources/pkgName/resName.xml: a component (a button where extention="Button"), its
        /// controllers with their page count, and its named children: text, graph, button, list or component.
        /// </summary>
        public static GObject CreateObject(string pkgName, string resName)
        {
            // A missing file throws here, unlike FairyGUI, which creates objects from packages
            // already added and gives null for an unknown package.
            var view = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", pkgName, resName + ".xml"));
            var component = (string)view.Attribute("extention") == "Button" ? new GButton() : new GComponent();
            component.resourceURL = GetItemURL(pkgName, resName);
            foreach (var element in view.Elements())
            {
                if (element.Name == "controller")
                {
                    component.controllers.Add(new Controller { name = (string)element.Attribute("name"), pageCount = (int)element.Attribute("pages") });
                    continue;
                }
                GObject child = element.Name.LocalName switch
                {
                    "text" => new GTextField(),
                    "graph" => new GGraph(),
                    "button" => new GButton(),
                    "list" => new GList(),
                    _ => new GComponent()
                };
                child.name = (string)element.Attribute("name");
                child.text = (string)element.Attribute("text") ?? string.Empty;
                component.AddChild(child);
            }
            return component;
        }
    }

    public class UIPanel : MonoBehaviour
    {
        GComponent _ui;
        public string packageName;
        public string componentName;

        public GComponent ui => _ui ??= UIPackage.CreateObject(packageName, componentName).asCom;
    }

    public class Window : GComponent
    {
        GComponent _contentPane;
        bool inited;

        public bool isShowing => parent != null;

        public GComponent contentPane
        {
            get => _contentPane;
            set => _contentPane = (GComponent)AddChild(value);
        }

        public void Show()
        {
            if (!inited)
            {
                inited = true;
                OnInit();
            }
            GRoot.inst.AddChild(this);
            OnShown();
        }

        public void Hide()
        {
            GRoot.inst.RemoveChild(this);
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnShown()
        {
        }
    }

    /// <summary>Driven by a hidden object kept across scene loads, as FairyGUI does.</summary>
    public class Timers
    {
        class Timer
        {
            public float interval, elapsed;
            public int repeat;
            public TimerCallback callback;
        }

        static Timers _inst;
        readonly List<Timer> timers = new List<Timer>();
        readonly TimersEngine engine;

        public static Timers inst => _inst ??= new Timers();

        Timers()
        {
            var gameObject = new GameObject("[FairyGUI.Timers]");
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            engine = gameObject.AddComponent<TimersEngine>();
        }

        /// <summary>Calls back after interval seconds, repeat times (0: for ever).</summary>
        public void Add(float interval, int repeat, TimerCallback callback) =>
            timers.Add(new Timer { interval = interval, repeat = repeat, callback = callback });

        public void CallLater(TimerCallback callback) => Add(0, 1, callback);

        public void StartCoroutine(IEnumerator routine) => engine.StartCoroutine(routine);

        internal void Update()
        {
            foreach (var timer in timers.ToList())
            {
                timer.elapsed += Time.deltaTime;
                if (timer.elapsed < timer.interval)
                {
                    continue;
                }
                timer.elapsed = 0;
                if (--timer.repeat == 0)
                {
                    timers.Remove(timer);
                }
                timer.callback(null);
            }
        }
    }

    class TimersEngine : MonoBehaviour
    {
        void Update() => Timers.inst.Update();
    }
}
