// A stand-in for the Unity engine (no engine on these machines): the frame loop the engine runs,
// with a small public API for the player host and for tests. Each frame advances simulated time by
// a fixed step without sleeping, so runs are fast and repeat exactly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// A running routine: a stack of IEnumerators, so a yielded IEnumerator runs to its end before
    /// the routine that yielded it goes on.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingFor;
        private int _steppedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }
        internal bool Done { get; set; }

        internal bool IsReady(bool endOfFrame)
        {
            switch (_waitingFor)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case Coroutine other: return !endOfFrame && other.Done;
                default: return !endOfFrame && _steppedFrame < Time.frameCount;
            }
        }

        internal void Step()
        {
            _steppedFrame = Time.frameCount;
            try
            {
                while (_stack.Count > 0)
                {
                    IEnumerator top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator nested)
                    {
                        _stack.Push(nested);
                        continue;
                    }
                    _waitingFor = top.Current;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Coroutine on {Owner.GetType().Name} failed: {e}");
            }
            Done = true;
        }
    }

    /// <summary>
    /// What the engine does around the client's scripts: the frame (Update, coroutines, LateUpdate,
    /// OnGUI, end of frame, pending Destroy), the start-up hooks, scripted input and
    /// the texts the UI shows.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Simulated seconds per frame.</summary>
        public static float FrameStep { get; } = 1f / 60f;
        /// <summary>The player's -nographics: no graphics device, so a screen capture has no frame.</summary>
        public static bool NoGraphics { get; set; }
        public static bool QuitRequested { get; private set; }
        public static int ExitCode { get; private set; }

        /// <summary>
        /// Loads "the scene": one root object carrying the given components, which all exist before the
        /// first Awake; then each gets Awake and OnEnable in the order given.
        /// </summary>
        public static GameObject LoadScene(string rootName, params Type[] components)
        {
            var root = new GameObject(rootName);
            root.SetActive(false);
            foreach (Type type in components) root.AddComponent(type);
            root.SetActive(true);
            return root;
        }

        /// <summary>Calls the static [RuntimeInitializeOnLoadMethod] methods of the assembly, private ones included.</summary>
        public static void RunInitializeMethods(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && method.GetParameters().Length == 0)
                    {
                        Invoke(method, null, type.Name + "." + method.Name);
                    }
                }
            }
        }

        public static void RunFrame()
        {
            Time.Advance(FrameStep);
            Input.BeginFrame();
            MonoBehaviour[] scripts = RunningScripts();
            SendToRunning(scripts, "Update");
            ResumeCoroutines(false);
            SendToRunning(scripts, "LateUpdate");
            SendToRunning(scripts, "OnGUI");
            ResumeCoroutines(true);
            FlushDestroyed();
        }

        /// <summary>Destroys every object and starts time, input, screen size, quit state and Random afresh.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.transform.Parent == null) Object.DestroyImmediate(go);
            }
            FlushDestroyed();
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            QuitRequested = false;
            ExitCode = 0;
            NoGraphics = false;
            Time.Reset();
            Input.Reset();
            Screen.SetResolution(Screen.DefaultWidth, Screen.DefaultHeight, false);
            Random.Seed(0);
        }

        /// <summary>The key is down during the next frame only.</summary>
        public static void PressKey(KeyCode key) => Input.PressOnce(key);

        /// <summary>Moves the pointer to the screen pixel (origin bottom left) and presses the button for the next frame.</summary>
        public static void PressMouse(Vector2 screenPosition, int button = 0) => Input.PressMouse(screenPosition, button);

        /// <summary>
        /// Clicks the first active, interactable Button whose label contains the text and returns true.
        /// </summary>
        public static bool ClickButton(string labelPart)
        {
            foreach (GameObject go in Shown())
            {
                Button button = go.GetComponent<Button>();
                if (button == null || !button.enabled || !button.interactable) continue;
                foreach (Text label in go.GetComponentsInChildren<Text>(false))
                {
                    if (label.enabled && label.text != null && label.text.Contains(labelPart, StringComparison.Ordinal))
                    {
                        try
                        {
                            button.onClick.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Click on {go.name} failed: {e}");
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>The texts on screen: enabled, non-empty UI Texts on active objects under enabled canvases.</summary>
        public static List<string> VisibleTexts()
        {
            var texts = new List<string>();
            foreach (GameObject go in Shown())
            {
                foreach (Component component in go.Components)
                {
                    if (component is Text text && !text.Destroyed && text.enabled && !string.IsNullOrEmpty(text.text)) texts.Add(text.text);
                }
            }
            return texts;
        }

        /// <summary>Active objects depth first from the roots, leaving out whatever sits under a disabled Canvas.</summary>
        private static List<GameObject> Shown()
        {
            var shown = new List<GameObject>();
            foreach (GameObject go in Objects)
            {
                if (!go.Destroyed && go.transform.Parent == null) AddShown(go, shown);
            }
            return shown;
        }

        private static void AddShown(GameObject go, List<GameObject> shown)
        {
            if (!go.activeSelf) return;
            Canvas canvas = go.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            shown.Add(go);
            foreach (Transform child in go.transform.Children) AddShown(child.gameObject, shown);
        }

        internal static void RequestQuit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            ExitCode = exitCode;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (Object.IsLive(obj)) DestroyQueue.Add(obj);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in Coroutines)
            {
                if (coroutine.Owner == (object)owner) coroutine.Done = true;
            }
        }

        /// <summary>Calls the named parameterless message (private ones too) if the script declares it; an exception is logged, as the engine does.</summary>
        internal static void Send(MonoBehaviour target, string message)
        {
            Type type = target.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type declaring = type; method == null && declaring != typeof(MonoBehaviour); declaring = declaring.BaseType)
                {
                    method = declaring.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Messages[(type, message)] = method;
            }
            if (method != null) Invoke(method, target, type.Name + "." + message);
        }

        private static void Invoke(MethodInfo method, object target, string label)
        {
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{label} failed: {e.InnerException}");
            }
        }

        private static MonoBehaviour[] RunningScripts()
        {
            var scripts = new List<MonoBehaviour>();
            foreach (Behaviour behaviour in Behaviours)
            {
                if (behaviour is MonoBehaviour script && IsRunning(script)) scripts.Add(script);
            }
            return scripts.ToArray();
        }

        private static bool IsRunning(MonoBehaviour script) => !script.Destroyed && script.Awoken && script.enabled && script.gameObject.activeInHierarchy;

        private static void SendToRunning(MonoBehaviour[] scripts, string message)
        {
            foreach (MonoBehaviour script in scripts)
            {
                if (IsRunning(script)) Send(script, message);
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (coroutine.Done) continue;
                if (!Object.IsLive(coroutine.Owner) || !coroutine.Owner.gameObject.activeInHierarchy) coroutine.Done = true;
                else if (coroutine.IsReady(endOfFrame)) coroutine.Step();
            }
            Coroutines.RemoveAll(coroutine => coroutine.Done);
        }

        private static void FlushDestroyed()
        {
            for (int i = 0; i < DestroyQueue.Count; i++)
            {
                if (Object.IsLive(DestroyQueue[i])) DestroyQueue[i].DestroyNow();
            }
            DestroyQueue.Clear();
            Objects.RemoveAll(go => go.Destroyed);
            Behaviours.RemoveAll(behaviour => behaviour.Destroyed);
        }
    }
}
