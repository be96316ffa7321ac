// Engine stand-in for UnityEngine.Animator and AnimatorStateInfo: nothing moves, but parameters are kept
// and the state graph of its controller (see RuntimeAnimatorController) runs on simulated time: Play or a
// matching trigger or transition changes the state, and normalizedTime grows by speed / state length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string stateName;
        internal int stateLayer;
        internal float stateLength;
        internal float stateTime;

        /// <summary>True for the state's name or its "Layer.Name" path ("Base Layer" is layer 0).</summary>
        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(name) || stateName == null) return false;
            if (name == stateName) return true;
            // Layers after the first get the path prefix "Layer " plus their index here, whereas
            // Unity builds the full path from the layer's own name in the controller.
            string layerName = stateLayer == 0 ? "Base Layer" : "Layer " + stateLayer;
            return name == layerName + "." + stateName;
        }

        public float normalizedTime { get { return stateTime; } }
        public float length { get { return stateLength; } }
    }

    public class Animator : Behaviour
    {
        sealed class LayerState
        {
            public RuntimeAnimatorController.State state;
            public string name;
            public float length = 1f;
            public bool loop;
            public float normalizedTime;
        }

        // Parameters (readonly: an Instantiate copy starts fresh, as parameters come from the controller).
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();

        RuntimeAnimatorController controller;
        bool controllerLooked;
        float playbackSpeed = 1f;

        public float speed { get { return playbackSpeed; } set { playbackSpeed = value; } }

        /// <summary>The controller; until set, the described one named after this object (if any).</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return Controller; }
            set
            {
                // A blank placeholder controller stands for the described one of its name, if there is one.
                controller = value != null && value.states.Count == 0 ? (RuntimeAnimatorController.Named(value.name) ?? value) : value;
                controllerLooked = true;
                layers.Clear();
            }
        }

        RuntimeAnimatorController Controller
        {
            get
            {
                // With no controller assigned, this stub looks up a described controller named
                // after the object; in Unity an Animator only has the controller it was given.
                if (!controllerLooked && gameObject != null)
                {
                    controllerLooked = true;
                    controller = RuntimeAnimatorController.Named(gameObject.name);
                }
                return controller;
            }
        }

        // Parameters ------------------------------------------------------------------------------

        public void SetTrigger(string name) { triggers.Add(name); }

        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }

        public void SetInteger(string name, int value) { ints[name] = value; }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }

        // States -----------------------------------------------------------------------------------

        LayerState Layer(int layer)
        {
            LayerState s;
            if (layers.TryGetValue(layer, out s)) return s;
            s = new LayerState();
            var c = Controller;
            var first = c == null ? null : c.DefaultState(layer);
            if (first != null) Enter(s, first, 0f);
            layers[layer] = s;
            return s;
        }

        static void Enter(LayerState s, RuntimeAnimatorController.State state, float normalizedTime)
        {
            s.state = state;
            s.name = state.name;
            s.length = state.length;
            s.loop = state.loop;
            s.normalizedTime = normalizedTime;
        }

        void Enter(int layer, string stateName, float normalizedTime)
        {
            var s = Layer(layer);
            var c = Controller;
            var known = c == null ? null : c.Find(layer, stateName);
            if (known != null) { Enter(s, known, normalizedTime); return; }
            if (c != null && c.states.Count > 0)
            {
                Debug.LogWarning("Animator on '" + name + "' has no state '" + stateName + "' in layer " + layer);
                return;
            }
            // No described graph: the state is known only by its name (1 s, not looping).
            s.state = null;
            s.name = stateName;
            s.length = 1f;
            s.loop = false;
            s.normalizedTime = normalizedTime;
        }

        /// <summary>Switches to the state now; normalizedTime as given (negative infinity = from the start).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // The state changes at once, so GetCurrentAnimatorStateInfo shows it right away; Unity
            // applies Play on the next update. Layer -1 always means layer 0 here, while Unity
            // picks the first layer that has a state of that name.
            Enter(layer < 0 ? 0 : layer, stateName, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = Layer(layerIndex);
            return new AnimatorStateInfo
            {
                stateName = s.name,
                stateLayer = layerIndex,
                stateLength = s.length,
                stateTime = s.normalizedTime
            };
        }

        // Running ----------------------------------------------------------------------------------

        void Update() { Advance(Time.deltaTime); }

        // When the object is switched off, the states return to their defaults (parameters stay).
        void OnDisable() { layers.Clear(); }

        internal void Advance(float dt)
        {
            Layer(0);
            foreach (var pair in new List<KeyValuePair<int, LayerState>>(layers))
            {
                var s = pair.Value;
                if (s.name != null && s.length > 0f) s.normalizedTime += dt * playbackSpeed / s.length;
                Transit(pair.Key, s);
            }
            // Triggers that no layer used stay set (as Unity keeps them) unless a state is named after them.
        }

        void Transit(int layer, LayerState s)
        {
            var c = Controller;
            for (int guard = 0; guard < 8; guard++)
            {
                if (c != null && c.states.Count > 0)
                {
                    var fired = FirstTransition(c, layer, s);
                    if (fired != null)
                    {
                        var target = c.Find(layer, fired.to);
                        if (target == null) { Debug.LogWarning("Animator: no state '" + fired.to + "'"); return; }
                        foreach (var cond in fired.conditions) if (cond.op == 't') triggers.Remove(cond.parameter);
                        Enter(s, target, 0f);
                        continue;
                    }
                    string byTrigger = null;
                    // Any set trigger whose name matches a state on this layer moves the layer to
                    // that state and is consumed; in Unity a trigger acts only through a
                    // transition condition.
                    foreach (var t in triggers) if (c.Find(layer, t) != null) { byTrigger = t; break; }
                    if (byTrigger != null)
                    {
                        triggers.Remove(byTrigger);
                        Enter(s, c.Find(layer, byTrigger), 0f);
                        continue;
                    }
                    if (s.state != null && !s.loop && s.state.next != null && s.normalizedTime >= 1f)
                    {
                        var next = c.Find(layer, s.state.next);
                        if (next == null) return;
                        float over = (s.normalizedTime - 1f) * s.length;
                        Enter(s, next, next.length > 0f ? over / next.length : 0f);
                        continue;
                    }
                    return;
                }
                // No described graph: a trigger makes the state of its name current (on the base layer).
                if (layer != 0 || triggers.Count == 0) return;
                string first = null;
                foreach (var t in triggers) { first = t; break; }
                triggers.Remove(first);
                Enter(0, first, 0f);
                return;
            }
        }

        RuntimeAnimatorController.Transition FirstTransition(RuntimeAnimatorController c, int layer, LayerState s)
        {
            foreach (var t in c.transitions)
            {
                if (t.from != null && t.from != s.name) continue;
                if (t.from == null && t.to == s.name && HasTriggerCondition(t) == false) continue;
                var target = c.Find(layer, t.to);
                if (target == null) continue;
                bool ok = true;
                foreach (var cond in t.conditions) if (!Holds(cond)) { ok = false; break; }
                if (ok) return t;
            }
            return null;
        }

        static bool HasTriggerCondition(RuntimeAnimatorController.Transition t)
        {
            foreach (var cond in t.conditions) if (cond.op == 't') return true;
            return false;
        }

        bool Holds(RuntimeAnimatorController.Condition cond)
        {
            switch (cond.op)
            {
                case 't': return triggers.Contains(cond.parameter) || GetBool(cond.parameter);
                case '!': return !GetBool(cond.parameter);
                default:
                    float v = Value(cond.parameter);
                    if (cond.op == '=') return Math.Abs(v - cond.value) < 1e-4f;
                    if (cond.op == '>') return v > cond.value;
                    return v < cond.value;
            }
        }

        float Value(string parameter)
        {
            int i;
            if (ints.TryGetValue(parameter, out i)) return i;
            float f;
            if (floats.TryGetValue(parameter, out f)) return f;
            bool b;
            if (bools.TryGetValue(parameter, out b)) return b ? 1f : 0f;
            return 0f;
        }
    }
}
