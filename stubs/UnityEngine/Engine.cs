// Stand-in for Unity's player loop: activation, the component lifecycle, coroutines, deferred destroys and the frame clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        private class State
        {
            public bool Awakened;
            public bool Started;
            public int Order;
            public long Sequence;
        }

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Component> _components = new List<Component>();
        private static readonly Dictionary<Component, State> _states = new Dictionary<Component, State>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static long _sequence;

        internal static IEnumerable<GameObject> Objects() => _objects.Where(g => !g._destroyed).ToList();

        internal static IEnumerable<Component> LiveComponents()
            => _components.Where(c => !c._destroyed && c.gameObject.activeInHierarchy).ToList();

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static void Added(Component c)
        {
            var type = c.GetType();
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            // Components with equal execution order run in the order they were added, whereas
            // Unity does not guarantee any order among them.
            _states[c] = new State { Order = order?.order ?? 0, Sequence = _sequence++ };
            _components.Add(c);
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        internal static void ChangeActivation(GameObject go, Action change)
        {
            var subtree = new List<GameObject>();
            Subtree(go.transform, subtree);
            var before = subtree.Select(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                bool now = subtree[i].activeInHierarchy;
                if (now == before[i]) continue;
                foreach (var c in subtree[i]._components.ToList())
                {
                    if (now) Activate(c);
                    else Deactivate(c);
                }
            }
        }

        private static void Subtree(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (var child in t._children) Subtree(child, into);
        }

        private static void Activate(Component c)
        {
            if (c._destroyed || !_states.TryGetValue(c, out var state)) return;
            if (!state.Awakened)
            {
                state.Awakened = true;
                Call(c, "Awake");
            }
            if (!c._destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Call(c, "OnEnable");
        }

        private static void Deactivate(Component c)
        {
            if (c._destroyed || !_states.TryGetValue(c, out var state) || !state.Awakened) return;
            if (!(c is Behaviour b) || b.enabled) Call(c, "OnDisable");
            if (c is MonoBehaviour mb) StopAllCoroutines(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!_states.TryGetValue(b, out var state) || !state.Awakened || !b.gameObject.activeInHierarchy) return;
            Call(b, b.enabled ? "OnEnable" : "OnDisable");
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            _methods[(type, name)] = found;
            return found;
        }

        private static void Call(Component c, string name)
        {
            var method = Find(c.GetType(), name);
            if (method == null) return;
            try
            {
                object result = method.Invoke(c, null);
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static List<Component> Ordered()
            => _components.Where(c => !c._destroyed).OrderBy(c => _states[c].Order).ThenBy(c => _states[c].Sequence).ToList();

        private static bool Running(Component c) => !c._destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        /// <summary>
        /// Each frame runs Start, Update, the regular coroutines, LateUpdate and then the
        /// end-of-frame coroutines; unlike Unity's loop, there is no FixedUpdate step and no
        /// physics.
        /// </summary>
        internal static void Frame(float dt)
        {
            Time.Advance(dt);
            UnityEngine.InputSystem.InputAction.FireQueued();

            foreach (var c in Ordered())
            {
                var state = _states[c];
                if (state.Awakened && !state.Started && Running(c))
                {
                    state.Started = true;
                    Call(c, "Start");
                }
            }

            foreach (var c in Ordered())
            {
                if (_states[c].Started && Running(c)) Call(c, "Update");
            }

            RunCoroutines(false);

            foreach (var c in Ordered())
            {
                if (_states[c].Started && Running(c)) Call(c, "LateUpdate");
            }

            RunCoroutines(true);
            FlushDestroys();
            Input.EndFrame();
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed || _pendingDestroy.Contains(obj)) return;
            _pendingDestroy.Add(obj);
        }

        private static void FlushDestroys()
        {
            while (_pendingDestroy.Count > 0)
            {
                var obj = _pendingDestroy[0];
                _pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform._children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go._components.ToList()) DestroyComponent(c);
                go._destroyed = true;
                go.transform._parent?._children.Remove(go.transform);
                _objects.Remove(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject._components.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (_states.TryGetValue(c, out var state) && state.Awakened)
            {
                if (c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            if (c is MonoBehaviour mb) StopAllCoroutines(mb);
            c._destroyed = true;
            _components.Remove(c);
            _states.Remove(c);
        }

        internal static void Reset()
        {
            foreach (var go in _objects.Where(g => g.transform.parent is null).ToList()) DestroyNow(go);
            _objects.Clear();
            _components.Clear();
            _states.Clear();
            _pendingDestroy.Clear();
            _coroutines.Clear();
        }

        // Serialized fields Unity would have created when the component was added: empty strings,
        // arrays and lists, and instances of [Serializable] classes such as UnityEvents.
        internal static void FillSerializedDefaults(Component c)
        {
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.GetValue(c) != null) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !ft.IsAbstract && (ft.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Object).IsAssignableFrom(ft)
                             && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(c, Activator.CreateInstance(ft));
                }
            }
        }

        // ---------- Coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner);
            co.Stack.Push(routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.Done = true;
            _coroutines.Remove(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => ReferenceEquals(c.Owner, owner)).ToList()) StopCoroutine(co);
        }

        private static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(co);
                    return;
                }

                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) StopCoroutine(co);
                    continue;
                }

                if (top.Current is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    continue;
                }

                co.Wait = top.Current;
                co.WaitFrame = Time.frameCount;
                co.WaitUntil = top.Current is WaitForSeconds s ? Time.time + s.Seconds
                    : top.Current is WaitForSecondsRealtime r ? Time.unscaledTime + r.Seconds : 0f;
                return;
            }
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.Wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (co.Wait is Coroutine other) return other.Done;
            if (Time.frameCount <= co.WaitFrame) return false;
            switch (co.Wait)
            {
                case WaitForSeconds _: return Time.time >= co.WaitUntil;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= co.WaitUntil;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToList())
            {
                if (co.Done || co.Owner._destroyed || !co.Owner.gameObject.activeInHierarchy) continue;
                if (Ready(co, endOfFrame)) Step(co);
            }
        }
    }
}
