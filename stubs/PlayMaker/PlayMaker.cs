// Stand-in for PlayMaker: PlayMakerFSM, Fsm, states with actions and transitions, FSM variables and events, and the attributes actions carry.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// This stub defines only one category, while PlayMaker's ActionCategory enum has many more.
    /// </summary>
    public enum ActionCategory { GameObject }

    public enum UIHint { None, Variable }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        /// <summary>
        /// These attribute constructors discard their arguments and expose no properties, unlike
        /// PlayMaker's attributes, which keep the category, tooltip text, hint or slider range they
        /// are given.
        /// </summary>
        public ActionCategoryAttribute(string category) { }
        public ActionCategoryAttribute(ActionCategory category) { }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HasFloatSliderAttribute : Attribute
    {
        public HasFloatSliderAttribute(float minValue, float maxValue) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public CheckForComponentAttribute(Type type) { }
    }

    public abstract class NamedVariable
    {
        public string Name { get; set; } = "";
        public bool UseVariable { get; set; }

        // A variable field that points at no FSM variable ("None" in the editor).
        public bool IsNone => UseVariable && string.IsNullOrEmpty(Name);
    }

    public class FsmString : NamedVariable
    {
        public string Value { get; set; } = "";

        public static implicit operator FsmString(string value) => new FsmString { Value = value };
    }

    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }

        public static implicit operator FsmInt(int value) => new FsmInt { Value = value };
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }

        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }

        public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
    }

    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }
    }

    public class FsmVector2 : NamedVariable
    {
        public Vector2 Value { get; set; }
    }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; } = new FsmGameObject();
    }

    public class FsmEvent
    {
        public string Name { get; }

        public FsmEvent(string name) { Name = name; }

        public static bool IsNullOrEmpty(FsmEvent fsmEvent) => fsmEvent == null || string.IsNullOrEmpty(fsmEvent.Name);
    }

    public class FsmVariables
    {
        internal readonly List<NamedVariable> All = new List<NamedVariable>();

        public FsmGameObject GetFsmGameObject(string name) => All.OfType<FsmGameObject>().FirstOrDefault(v => v.Name == name);

        public FsmString GetFsmString(string name) => All.OfType<FsmString>().FirstOrDefault(v => v.Name == name);
    }

    public class FsmState
    {
        public string Name { get; }
        internal readonly List<FsmStateAction> Actions = new List<FsmStateAction>();
        internal readonly Dictionary<string, string> Transitions = new Dictionary<string, string>();

        internal FsmState(string name) { Name = name; }
    }

    public class Fsm
    {
        private const int MaxLoops = 1000;
        private int _depth;

        internal readonly List<FsmState> States = new List<FsmState>();

        public PlayMakerFSM Owner { get; }
        public GameObject GameObject => Owner.gameObject;
        public FsmVariables Variables { get; } = new FsmVariables();
        public FsmState ActiveState { get; private set; }

        internal Fsm(PlayMakerFSM owner) { Owner = owner; }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null) return null;
            return ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject.Value;
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null) Event(fsmEvent.Name);
        }

        internal void Event(string eventName)
        {
            if (ActiveState == null || string.IsNullOrEmpty(eventName)) return;
            if (!ActiveState.Transitions.TryGetValue(eventName, out string target)) return;
            foreach (var action in ActiveState.Actions) action.OnExit();
            Enter(States.First(s => s.Name == target));
        }

        internal void Start()
        {
            foreach (var action in States.SelectMany(s => s.Actions)) action.Awake();
            // Enters the first state that was added, whereas PlayMaker enters the state set as the
            // FSM's start state.
            if (States.Count > 0) Enter(States[0]);
        }

        private void Enter(FsmState state)
        {
            if (++_depth > MaxLoops)
            {
                Debug.LogError($"{Owner.name}: loop count exceeded entering '{state.Name}'.");
                _depth = 0;
                return;
            }
            ActiveState = state;
            foreach (var action in state.Actions) action.Finished = false;
            foreach (var action in state.Actions)
            {
                action.OnEnter();
                if (ActiveState != state) return;
            }
            CheckFinished(state);
            _depth = 0;
        }

        internal void Update()
        {
            FsmState state = ActiveState;
            if (state == null) return;
            foreach (var action in state.Actions.Where(a => !a.Finished).ToList())
            {
                action.OnUpdate();
                if (ActiveState != state) return;
            }
            CheckFinished(state);
        }

        private void CheckFinished(FsmState state)
        {
            if (ActiveState == state && state.Actions.All(a => a.Finished)) Event("FINISHED");
        }
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public GameObject Owner => Fsm.GameObject;
        public bool Finished { get; internal set; }

        public virtual void Reset() { }
        public virtual void Awake() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }
        public virtual string ErrorCheck() => string.Empty;

        public void Finish() => Finished = true;

        public void LogWarning(string text) => Debug.LogWarning($"{Fsm.Owner.name} : {GetType().Name} : {text}");
        public void LogError(string text) => Debug.LogError($"{Fsm.Owner.name} : {GetType().Name} : {text}");
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    private HutongGames.PlayMaker.Fsm _fsm;

    public HutongGames.PlayMaker.Fsm Fsm => _fsm ??= new HutongGames.PlayMaker.Fsm(this);
    public HutongGames.PlayMaker.FsmVariables FsmVariables => Fsm.Variables;
    public string ActiveStateName => Fsm.ActiveState?.Name ?? "";

    public void SendEvent(string eventName) => Fsm.Event(eventName);

    private void Start() => Fsm.Start();

    private void Update() => Fsm.Update();
}
