// Stand-in for Unity's animation: the Animator with its parameters and a state machine read from a host-built controller, clip events, Animation and AnimationCurve.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its parameters and plays the states of its <see cref="AnimatorController"/>: a state is entered when its
    /// conditions hold, by <see cref="Play(string)"/>, or when the state before it ends; its events are sent like
    /// SendMessage to the object's MonoBehaviours as the state's time passes them.
    /// </summary>
    public class Animator : Behaviour
    {
        private const int MAX_STATES_A_STEP = 100;

        [NonSerialized] private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        [NonSerialized] private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        [NonSerialized] private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        [NonSerialized] private readonly HashSet<string> _triggers = new HashSet<string>();
        [NonSerialized] private AnimatorController _playing;
        [NonSerialized] private AnimatorState _state;
        [NonSerialized] private readonly HashSet<AnimatorState> _held = new HashSet<AnimatorState>();
        [NonSerialized] private float _time;
        [NonSerialized] private bool _entering;
        [NonSerialized] private int _entries;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        /// <summary>The current state's name (the entry state before the first step); null without a controller.</summary>
        public string CurrentState
        {
            get
            {
                var controller = Controller;
                if (controller == null)
                    return null;
                return ReferenceEquals(_playing, controller) ? _state.name : controller.states.FirstOrDefault()?.name;
            }
        }

        internal Vector3 LookAtPosition { get; private set; }

        internal (float weight, float body, float head, float eyes, float clamp) LookAtWeight { get; private set; }

        private AnimatorController Controller => runtimeAnimatorController is AnimatorController c && c ? c : null;

        private bool Alive => !destroyed && isActiveAndEnabled;

        public void SetBool(string name, bool value) => _bools[name] = value;

        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;

        public void SetFloat(string name, float value) => _floats[name] = value;

        public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0f;

        public void SetInteger(string name, int value) => _ints[name] = value;

        public int GetInteger(string name) => _ints.TryGetValue(name, out var value) ? value : 0;

        public void SetTrigger(string name) => _triggers.Add(name);

        public void ResetTrigger(string name) => _triggers.Remove(name);

        internal bool GetTrigger(string name) => _triggers.Contains(name);

        public void Play(string stateName) => Play(stateName, -1);

        /// <summary>Enters the state at once, at its start. A name may carry its layer ("Base Layer.Idle").</summary>
        public void Play(string stateName, int layer)
        {
            var controller = Controller;
            if (controller == null)
                return;
            var state = controller.Find(stateName);
            if (state == null)
            {
                Debug.LogWarning($"Animator.GotoState: State could not be found ({stateName} on {name})");
                return;
            }
            Enter(controller, state);
        }

        public void SetLookAtPosition(Vector3 lookAtPosition) => LookAtPosition = lookAtPosition;

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
            => LookAtWeight = (weight, bodyWeight, headWeight, eyesWeight, clampWeight);

        /// <summary>One frame of every enabled animator on an active object in the world.</summary>
        internal static void StepAll()
        {
            foreach (var animator in Engine.WorldComponents(false).OfType<Animator>().ToList())
            {
                if (animator.Alive)
                    animator.Step();
            }
        }

        /// <summary>As Unity does by default, a disabled animator starts again from its entry state.</summary>
        private void OnDisable() => _playing = null;

        private void Step()
        {
            var controller = Controller;
            if (controller == null || controller.states.Count == 0)
                return;
            if (!ReferenceEquals(_playing, controller) || !controller.states.Contains(_state))
                Enter(controller, controller.states[0]);
            var taken = controller.states.FirstOrDefault(s => s != _state && Holds(s));
            _held.Clear();
            _held.UnionWith(controller.states.Where(s => s.conditions.Count > 0 && BoolsHold(s)));
            if (taken != null)
            {
                foreach (var condition in taken.conditions.Where(c => c.isTrigger))
                    _triggers.Remove(condition.parameter);
                Enter(controller, taken);
            }
            Advance(controller, Time.deltaTime * speed);
            if (Alive)
                Send("OnAnimatorIK", 0, true);
        }

        /// <summary>
        /// All its conditions hold. A state of bools alone is entered when they come to hold, not again while they
        /// stay set (Death → Dead while IsDead stays true); a set trigger is a new request.
        /// </summary>
        private bool Holds(AnimatorState state)
        {
            if (state.conditions.Count == 0 || !BoolsHold(state))
                return false;
            return state.conditions.Any(c => c.isTrigger)
                ? state.conditions.Where(c => c.isTrigger).All(c => _triggers.Contains(c.parameter))
                : !_held.Contains(state);
        }

        private bool BoolsHold(AnimatorState state) => state.conditions.Where(c => !c.isTrigger).All(c => GetBool(c.parameter) == c.value);

        private void Enter(AnimatorController controller, AnimatorState state)
        {
            _playing = controller;
            _state = state;
            _time = 0f;
            _entering = true;
            _entries++;
        }

        /// <summary>Moves the state's time on, sending each event it passes; at the end it wraps, goes on or holds.</summary>
        private void Advance(AnimatorController controller, float delta)
        {
            for (var i = 0; i < MAX_STATES_A_STEP; i++)
            {
                var state = _state;
                var length = Mathf.Max(0f, state.length);
                var from = _time;
                var to = Mathf.Max(0f, from + delta);
                var end = Mathf.Min(to, length);
                var fromStart = _entering;
                var mark = _entries;
                _entering = false;
                var due = state.events.Where(e => (fromStart ? e.time >= from : e.time > from) && e.time <= end).OrderBy(e => e.time);
                foreach (var animationEvent in due.ToList())
                {
                    Send(animationEvent.functionName, animationEvent.hasInt ? (object)animationEvent.intParameter : null, false);
                    if (!Alive || _entries != mark)
                        return;
                }
                if (to < length)
                {
                    _time = to;
                    return;
                }
                delta = to - length;
                if (state.loop && length > 0f)
                {
                    _time = 0f;
                    _entering = true;
                    continue;
                }
                var next = state.loop ? null : controller.Find(state.next);
                if (next == null)
                {
                    _time = length;
                    return;
                }
                Enter(controller, next);
            }
        }

        private void Send(string message, object argument, bool enabledOnly)
        {
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.destroyed && (!enabledOnly || behaviour.isActiveAndEnabled))
                    Engine.Send(behaviour, message, argument);
            }
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>
    /// The stand-in of an animator-controller asset, built by the host. The first state is the entry state.
    /// <code>controller.State("Idle", 1f, true).State("Death", 2.5f).When("IsDead", true).Event(1.2f, "OnDeathEnd").Then("Dead")</code>
    /// </summary>
    public sealed class AnimatorController : RuntimeAnimatorController
    {
        public AnimatorController() : this("AnimatorController")
        {
        }

        public AnimatorController(string name) => this.name = name;

        public List<AnimatorState> states { get; } = new List<AnimatorState>();

        /// <summary>Adds a state and returns it, to be described further.</summary>
        public AnimatorState State(string name, float length, bool loop = false)
        {
            var state = new AnimatorState(this, name, length, loop);
            states.Add(state);
            return state;
        }

        public AnimatorState Find(string name)
            => name == null ? null : states.FirstOrDefault(s => s.name == name) ?? states.FirstOrDefault(s => name.EndsWith("." + s.name));
    }

    public sealed class AnimatorState
    {
        private readonly AnimatorController _controller;

        internal AnimatorState(AnimatorController controller, string name, float length, bool loop)
        {
            _controller = controller;
            this.name = name;
            this.length = length;
            this.loop = loop;
        }

        public string name { get; set; }

        public float length { get; set; }

        public bool loop { get; set; }

        /// <summary>The state entered when this one (not looping) ends; null to hold at the end.</summary>
        public string next { get; set; }

        /// <summary>All must hold for the state to be entered; with none, only Play, the entry or a state before it lead here.</summary>
        public List<AnimatorCondition> conditions { get; } = new List<AnimatorCondition>();

        public List<AnimationEvent> events { get; } = new List<AnimationEvent>();

        public AnimatorState When(string boolName, bool value)
        {
            conditions.Add(new AnimatorCondition { parameter = boolName, value = value });
            return this;
        }

        /// <summary>Entered when the trigger is set; the trigger is reset when the state is taken.</summary>
        public AnimatorState OnTrigger(string triggerName)
        {
            conditions.Add(new AnimatorCondition { parameter = triggerName, isTrigger = true });
            return this;
        }

        public AnimatorState Then(string nextState)
        {
            next = nextState;
            return this;
        }

        public AnimatorState Event(float time, string functionName)
        {
            events.Add(new AnimationEvent { time = time, functionName = functionName });
            return this;
        }

        public AnimatorState Event(float time, string functionName, int intParameter)
        {
            events.Add(new AnimationEvent { time = time, functionName = functionName, intParameter = intParameter, hasInt = true });
            return this;
        }

        /// <summary>Adds the controller's next state, so that a whole controller is one chain of calls.</summary>
        public AnimatorState State(string name, float length, bool loop = false) => _controller.State(name, length, loop);

        public override string ToString() => name;
    }

    public sealed class AnimatorCondition
    {
        public string parameter { get; set; }

        public bool value { get; set; }

        public bool isTrigger { get; set; }
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }

        public string functionName { get; set; }

        public int intParameter { get; set; }

        public bool hasInt { get; set; }
    }

    /// <summary>The legacy Animation component: it only records that it was played.</summary>
    public class Animation : Behaviour
    {
        [NonSerialized] private bool _isPlaying;

        public bool isPlaying => _isPlaying;

        public bool Play()
        {
            _isPlaying = true;
            return true;
        }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }

        public float value { get; set; }
    }

    /// <summary>A curve through its keys, linear between them and flat beyond the first and the last.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) => _keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time)
        {
            if (_keys.Length == 0)
                return 0f;
            if (time <= _keys[0].time)
                return _keys[0].value;
            for (var i = 1; i < _keys.Length; i++)
            {
                var (a, b) = (_keys[i - 1], _keys[i]);
                if (time <= b.time)
                    return b.time > a.time ? Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
            }
            return _keys[_keys.Length - 1].value;
        }
    }
}
