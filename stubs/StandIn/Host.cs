// Stand-in for the Unity player's part: runs frames, resets between runs, sets serialized fields as a scene file would,
// feeds simulated input and screen/path settings, keeps the log, and raises device-side events (teleports, a headset).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using UnityEngine.XR.Management;

namespace StandIn
{
    public static class Host
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // ---------- Frames ----------

        public static void Frame(float dt = 1f / 60f) => Engine.Frame(dt);

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += dt) Frame(dt);
        }

        public static void Reset()
        {
            Engine.Reset();
            UnityEngine.Time.Reset();
            Input.Reset();
            InputAction.Reset();
            Debug.Captured.Clear();
            Shader.Globals.Clear();
            Application.targetFrameRate = -1;
            Application.PersistentPath = null;
            QualitySettings.vSyncCount = 1;
            AudioListener.pause = false;
            GraphicsSettings.Current = null;
            VideoPlayer.Stalled = false;
            UnityEngine.XR.Management.XRGeneralSettings.Reset();
            SetScreen(1920, 1080);
            // The fixed seed makes every run draw the same numbers, whereas Unity seeds its
            // generator differently on each start.
            UnityEngine.Random.Source = new System.Random(1);
        }

        // ---------- Scene data ----------

        // Sets a field or property by name, public or private, as a scene file would.
        public static void Set(object target, string name, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
                PropertyInfo property = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
                if (property != null && property.SetMethod != null)
                {
                    property.SetValue(target, value);
                    return;
                }
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }

        // Reads a serialized field, e.g. a private UnityEvent to wire a listener to.
        public static T Get<T>(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (field != null) return (T)field.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }

        // Adds a component to an inactive object, sets its fields, then activates it, so Awake sees them.
        public static T Add<T>(GameObject go, params (string Name, object Value)[] fields) where T : Component
        {
            bool wasActive = go.activeSelf;
            // Unity calls Awake inside AddComponent when the object is active, so the object is
            // switched off first and Awake only runs on reactivation, after the fields are set.
            go.SetActive(false);
            T component = go.AddComponent<T>();
            foreach (var (name, value) in fields) Set(component, name, value);
            go.SetActive(wasActive);
            return component;
        }

        public static AudioClip Clip(string name, float seconds) => new AudioClip(name, seconds);

        public static void SetTexture(Material material, string property, Texture texture)
            => material.Textures[Shader.PropertyToID(property)] = texture;

        public static RenderPipelineAsset RenderPipeline { set => GraphicsSettings.Current = value; }

        // ---------- Screen, paths, log ----------

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        public static string PersistentDataPath { set => Application.PersistentPath = value; }

        public static IReadOnlyList<(LogType Type, string Message)> Log => Debug.Captured;

        public static bool Logged(LogType type, string fragment) => Debug.Captured.Any(l => l.Type == type && l.Message.Contains(fragment));

        // ---------- Input ----------

        public static Vector3 MousePosition { set => Input.Mouse = value; }

        public static void PressMouse(int button = 0)
        {
            Input.Buttons[button] = true;
            Input.ButtonsDown[button] = true;
        }

        public static void ReleaseMouse(int button = 0)
        {
            Input.Buttons[button] = false;
            Input.ButtonsUp[button] = true;
        }

        public static void PressKey(KeyCode key)
        {
            Input.Held.Add(key);
            Input.Down.Add(key);
        }

        public static void ReleaseKey(KeyCode key) => Input.Held.Remove(key);

        public static void SetAxis(string axis, float value) => Input.Axes[axis] = value;

        public static void Scroll(float y) => Input.Scroll = new Vector2(0f, y);

        // Touches last one frame, as each frame reports its own phases.
        public static void Touches(params Touch[] touches) => Input.Touches = touches;

        public static Touch Touch(int fingerId, Vector2 position, TouchPhase phase, Vector2 delta = default)
            => new Touch { fingerId = fingerId, position = position, phase = phase, deltaPosition = delta };

        // Fires `performed` at the next frame on every enabled Input System action bound to the path.
        public static void PressBinding(string path) => InputAction.Pressed.Add(path);

        public static bool PointerOverUI { set => Input.OverUI = value; }

        public static void Click(Button button)
        {
            if (button.isActiveAndEnabled && button.interactable) button.onClick.Invoke();
        }

        // ---------- Devices ----------

        public static bool HeadsetPresent { set => XRManagerSettings.HeadsetPresent = value; }

        public static bool VideoStalled { set => VideoPlayer.Stalled = value; }

        // A teleport toward a destination: refused while the provider is disabled.
        public static bool Teleport(TeleportationProvider provider, BaseTeleportationInteractable destination, Transform rig)
        {
            if (!provider.isActiveAndEnabled) return false;
            destination.teleporting.Invoke(new TeleportingEventArgs());
            rig.position = destination.transform.position;
            provider.RaiseLocomotionEnded();
            return true;
        }

        // ---------- PlayMaker ----------

        // Sets an action up as PlayMaker's saved data does: Reset, the given values, then None variables for unset fields.
        public static T Action<T>(Action<T> setup = null) where T : FsmStateAction, new()
        {
            var action = new T();
            action.Reset();
            setup?.Invoke(action);
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.GetValue(action) != null) continue;
                if (typeof(NamedVariable).IsAssignableFrom(field.FieldType))
                {
                    var none = (NamedVariable)Activator.CreateInstance(field.FieldType);
                    none.UseVariable = true;
                    field.SetValue(action, none);
                }
                else if (field.FieldType == typeof(FsmOwnerDefault))
                {
                    field.SetValue(action, new FsmOwnerDefault());
                }
            }
            return action;
        }

        public static FsmOwnerDefault Target(GameObject go)
            => new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = new FsmGameObject { Value = go } };

        public static void AddState(PlayMakerFSM fsm, string name, params FsmStateAction[] actions)
        {
            var state = new FsmState(name);
            foreach (var action in actions)
            {
                action.Fsm = fsm.Fsm;
                state.Actions.Add(action);
            }
            fsm.Fsm.States.Add(state);
        }

        public static void AddTransition(PlayMakerFSM fsm, string from, string eventName, string to)
            => fsm.Fsm.States.First(s => s.Name == from).Transitions[eventName] = to;

        public static void AddVariable(PlayMakerFSM fsm, NamedVariable variable) => fsm.FsmVariables.All.Add(variable);
    }
}
