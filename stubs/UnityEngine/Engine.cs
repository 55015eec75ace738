// Stand-in for the engine's player loop: messages, activation, Destroy, Instantiate's copy, coroutines, scenes and
// the frame order. The host (host/) drives it; nothing of it is Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int SCENE_LOAD_FRAMES = 5;

        private static readonly List<GameObject> _world = new List<GameObject>();
        private static readonly List<(Object target, float time)> _destroyQueue = new List<(Object, float)>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<AsyncOperation> _operations = new List<AsyncOperation>();
        private static readonly Dictionary<int, (string name, Action build)> _scenes = new Dictionary<int, (string, Action)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static int _suspended;
        private static int? _pendingScene;

        /// <summary>Set while the host builds prefabs and assets: what is made then stays outside every scene.</summary>
        public static bool MakingAssets { get; set; }

        public static bool IsQuitting { get; private set; }

        /// <summary>Exceptions thrown by the game's messages, logged as Unity logs them and kept for the tests.</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        internal static Scene ActiveScene { get; private set; }

        /// <summary>Other stand-ins' per-frame work (tweens, network callbacks), run after the coroutines and before animators, agents and physics.</summary>
        internal static event Action Ticked;

        /// <summary>Other stand-ins' static state, cleared by <see cref="Reset"/>.</summary>
        internal static event Action Resetting;

        public static void RegisterScene(int buildIndex, string name, Action build) => _scenes[buildIndex] = (name, build);

        internal static int SceneIndex(string name) => _scenes.First(s => s.Value.name == name).Key;

        internal static string SceneName(int buildIndex) => _scenes.TryGetValue(buildIndex, out var scene) ? scene.name : null;

        /// <summary>Clears every object, timer and queue, as a new start of the program would.</summary>
        public static void Reset()
        {
            foreach (var root in Roots().ToList())
                DestroyNow(root);
            _world.Clear();
            _destroyQueue.Clear();
            _coroutines.Clear();
            _operations.Clear();
            _pendingScene = null;
            IsQuitting = false;
            Exceptions.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            Resources.Reset();
            QualitySettings.Reset();
            Physics.Reset();
            Screen.Reset();
            Resetting?.Invoke();
        }

        public static void Frame()
        {
            Time.Advance();
            foreach (var behaviour in LiveBehaviours())
            {
                if (!behaviour.started && behaviour.awoken && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            Broadcast("Update");
            foreach (var coroutine in _coroutines.ToList())
                Advance(coroutine);
            _coroutines.RemoveAll(c => c.done);
            Ticked?.Invoke();
            Animator.StepAll();
            UnityEngine.AI.NavMeshAgent.StepAll();
            // Physics steps here after Update and the coroutines, and no FixedUpdate message is
            // sent, whereas Unity runs its fixed steps and FixedUpdate before Update.
            Physics.Step();
            Broadcast("LateUpdate");
            foreach (var operation in _operations.ToList())
                Step(operation);
            _operations.RemoveAll(o => o.isDone);
            if (_pendingScene is int scene)
            {
                _pendingScene = null;
                LoadScene(scene);
            }
            foreach (var (target, _) in _destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                _destroyQueue.RemoveAll(d => ReferenceEquals(d.target, target));
                DestroyNow(target);
            }
            Input.EndFrame();
        }

        public static void Quit()
        {
            foreach (var behaviour in LiveBehaviours())
                Send(behaviour, "OnApplicationQuit");
            IsQuitting = true;
        }

        // Scenes

        internal static void RequestScene(int buildIndex) => _pendingScene = buildIndex;

        /// <summary>
        /// An asynchronous load here always takes five frames, with progress rising by an equal
        /// share each frame up to 1, unlike Unity, where the time and progress depend on the
        /// loading work.
        /// </summary>
        internal static AsyncOperation LoadSceneAsync(int buildIndex) => Operation(SCENE_LOAD_FRAMES, () => LoadScene(buildIndex));

        internal static AsyncOperation Operation(int frames, Action onDone, AsyncOperation operation = null)
        {
            operation ??= new AsyncOperation();
            operation.frames = frames;
            operation.onDone = onDone;
            _operations.Add(operation);
            return operation;
        }

        /// <summary>Destroys every object that is not kept, then builds the scene and wakes what it holds.</summary>
        public static void LoadScene(int buildIndex)
        {
            var (name, build) = _scenes[buildIndex];
            foreach (var root in Roots().Where(r => !r.keptOnLoad).ToList())
                DestroyNow(root);
            ActiveScene = new Scene(buildIndex, name);
            _suspended++;
            try
            {
                build();
            }
            finally
            {
                _suspended--;
            }
            foreach (var root in Roots().ToList())
                Activate(root);
        }

        private static void Step(AsyncOperation operation)
        {
            operation.step++;
            operation.progress = Mathf.Min(1f, (float)operation.step / operation.frames);
            if (operation.step >= operation.frames)
                operation.Finish();
        }

        // Objects

        internal static void Register(GameObject gameObject) => _world.Add(gameObject);

        public static IEnumerable<GameObject> Roots() => _world.Where(g => !g.destroyed && g.transform.parent == null);

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
            {
                foreach (var go in Hierarchy(child.gameObject))
                    yield return go;
            }
        }

        internal static IEnumerable<Component> WorldComponents(bool includeInactive)
            => Roots().ToList().SelectMany(Hierarchy).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.ToList());

        private static List<Behaviour> LiveBehaviours() => WorldComponents(false).OfType<Behaviour>().ToList();

        private static void Broadcast(string message)
        {
            foreach (var behaviour in LiveBehaviours())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled && !behaviour.destroyed)
                    Send(behaviour, message);
            }
        }

        /// <summary>Awake and OnEnable, as Unity sends them when an object becomes active.</summary>
        internal static void Activate(GameObject gameObject)
        {
            if (_suspended > 0 || !gameObject.activeInHierarchy)
                return;
            // Every object active when the activation begins is woken, even one that an earlier Awake turns off.
            foreach (var go in Hierarchy(gameObject).Where(g => g.activeInHierarchy).ToList())
            {
                foreach (var behaviour in go.components.OfType<Behaviour>().ToList())
                {
                    if (behaviour.destroyed)
                        continue;
                    if (!behaviour.awoken)
                    {
                        behaviour.awoken = true;
                        Send(behaviour, "Awake");
                    }
                    if (behaviour.enabled && !behaviour.enableSent && go.activeInHierarchy && !behaviour.destroyed)
                    {
                        behaviour.enableSent = true;
                        Send(behaviour, "OnEnable");
                    }
                }
            }
        }

        internal static void Deactivate(GameObject gameObject)
        {
            foreach (var behaviour in Hierarchy(gameObject).SelectMany(g => g.components.OfType<Behaviour>()).ToList())
            {
                StopCoroutines(behaviour as MonoBehaviour, null);
                if (behaviour.enableSent)
                    Disable(behaviour);
            }
        }

        internal static void Disable(Behaviour behaviour)
        {
            behaviour.enableSent = false;
            Send(behaviour, "OnDisable");
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target)
                _destroyQueue.Add((target, Time.time + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (!target)
                return;
            switch (target)
            {
                case GameObject gameObject:
                    foreach (var go in Hierarchy(gameObject).ToList())
                    {
                        foreach (var component in go.components.ToList())
                            DestroyComponent(component);
                        go.destroyed = true;
                        _world.Remove(go);
                    }
                    gameObject.transform.parent?.children.Remove(gameObject.transform);
                    break;
                // Destroying a Transform destroys its whole game object here, whereas Unity
                // refuses to destroy a Transform and logs an error.
                case Transform _:
                    DestroyNow(((Component)target).gameObject);
                    break;
                case Component component:
                    DestroyComponent(component);
                    component.gameObject.components.Remove(component);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is Behaviour behaviour)
            {
                StopCoroutines(behaviour as MonoBehaviour, null);
                if (behaviour.enableSent)
                    Disable(behaviour);
                if (behaviour.awoken)
                    Send(behaviour, "OnDestroy");
            }
            component.destroyed = true;
        }

        // Messages

        internal static void Send(Component target, string message, object argument = null)
        {
            var method = FindMessage(target.GetType(), message);
            if (method == null)
                return;
            var parameters = method.GetParameters().Length == 0 ? null : new[] { argument };
            try
            {
                method.Invoke(target, parameters);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                Exceptions.Add(e.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (_messages.TryGetValue((type, message), out var found))
                return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(Declared).FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
            return _messages[(type, message)] = found;
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var coroutine in _coroutines.Where(c => c.owner == owner && (routine == null || c.routines.Last() == routine)))
                coroutine.Stop();
        }

        private static void Advance(Coroutine coroutine)
        {
            while (!coroutine.done)
            {
                if (coroutine.ready != null && !coroutine.ready())
                    return;
                coroutine.ready = null;
                var top = coroutine.routines.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Exceptions.Add(e);
                    coroutine.Stop();
                    return;
                }
                if (!moved)
                {
                    coroutine.routines.Pop();
                    if (coroutine.routines.Count == 0)
                        coroutine.Stop();
                    continue;
                }
                var frame = Time.frameCount;
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        var until = Time.time + wait.seconds;
                        coroutine.ready = () => Time.time >= until;
                        return;
                    case CustomYieldInstruction custom:
                        coroutine.ready = () => !custom.keepWaiting;
                        break;
                    case IEnumerator nested:
                        coroutine.routines.Push(nested);
                        break;
                    case Coroutine other:
                        coroutine.ready = () => other.done;
                        break;
                    case AsyncOperation operation:
                        coroutine.ready = () => operation.isDone;
                        break;
                    default:
                        coroutine.ready = () => Time.frameCount > frame;
                        return;
                }
            }
        }

        // Instantiate

        internal static T Clone<T>(T original, Transform parent, (Vector3 position, Quaternion rotation)? pose, bool worldSpace) where T : Object
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject root;
            _suspended++;
            try
            {
                root = CloneTree(source, map);
                foreach (var (from, to) in map.Where(p => p.Key is Component).ToList())
                    CopyFields(from, to, map, 0);
                root.name = source.name + "(Clone)";
                root.transform.SetParent(parent, false);
                if (pose is var (position, rotation))
                {
                    root.transform.position = position;
                    root.transform.rotation = rotation;
                }
                else if (worldSpace)
                {
                    root.transform.position = source.transform.position;
                    root.transform.rotation = source.transform.rotation;
                }
            }
            finally
            {
                _suspended--;
            }
            Activate(root);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform.GetType()) { tag = source.tag, layer = source.layer };
            clone.SetActive(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Skip(1))
                map[component] = clone.AddComponent(component.GetType());
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (var type = from.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                var engineType = type.Assembly == typeof(Engine).Assembly;
                foreach (var field in type.GetFields(Declared))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(field.FieldType) && !engineType)
                        continue;
                    if (engineType || (field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && IsSerialized(field.FieldType))
                        field.SetValue(to, CopyValue(field.GetValue(from), map, depth));
                }
            }
        }

        private static bool IsSerialized(Type type)
            => type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
               || type.IsArray && IsSerialized(type.GetElementType())
               || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsSerialized(type.GetGenericArguments()[0])
               || type.Assembly == typeof(Engine).Assembly && !type.IsInterface
               || type.IsDefined(typeof(SerializableAttribute)) && type.Namespace?.StartsWith("System") != true && !typeof(Delegate).IsAssignableFrom(type);

        /// <summary>Unity's copy of a serialized value: references into the copied hierarchy point at the copy.</summary>
        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                // A null array, list or serializable-class field stays null in the copy, where
                // Unity's serializer gives the copy an empty array or list or a new instance.
                case null:
                case string _:
                    return value;
                case Object asset:
                    return map.TryGetValue(asset, out var mapped) ? mapped : asset;
                case Delegate call:
                    return call.Target != null && map.TryGetValue(call.Target, out var target)
                        ? Delegate.CreateDelegate(call.GetType(), target, call.Method) : call;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        listCopy.Add(CopyValue(item, map, depth));
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth >= 10 || !IsSerialized(type))
                return value;
            var copy = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal Func<bool> ready;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal void Stop() => done = true;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// This falls to the default case in Advance, so the coroutine resumes in the next frame's
    /// coroutine pass, unlike Unity, which resumes it at the end of the same frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => _predicate();
    }

    /// <summary>
    /// Has no allowSceneActivation, unlike Unity's AsyncOperation, so an operation always finishes
    /// once its frame count is reached.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal int frames;
        internal int step;
        internal Action onDone;
        private Action<AsyncOperation> _completed;

        public float progress { get; internal set; }

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                    value(this);
                else
                    _completed += value;
            }
            remove => _completed -= value;
        }

        internal void Finish()
        {
            progress = 1f;
            onDone?.Invoke();
            isDone = true;
            _completed?.Invoke(this);
        }
    }
}
