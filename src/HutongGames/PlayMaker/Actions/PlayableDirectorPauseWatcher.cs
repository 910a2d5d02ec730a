/*
 * Turns changes of a PlayableDirector's PlayState into FSM events. OnEnter caches the director,
 * records its current state as a baseline and can fire the event matching that state at once;
 * OnUpdate then calls CheckForChange, which compares each frame's state with lastState and passes
 * real transitions to FireForState. FireForState sends pausedEvent on a change into Paused,
 * optionally ignoring a director sitting at its end, and unpausedEvent on a change from Paused to
 * Playing. storeIsPaused is refreshed on every check.
 */
using UnityEngine;
using UnityEngine.Playables;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Timeline")]
    [Tooltip("Watches a PlayableDirector and sends an event when it becomes Paused, and another when it becomes Unpaused (resumes Playing). Optionally stores the current paused state in a Bool variable.")]
    public class PlayableDirectorPauseWatcher : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(PlayableDirector))]
        [Tooltip("The GameObject that has the PlayableDirector to watch.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("Sent the moment the Director changes to Paused.")]
        public FsmEvent pausedEvent;

        [Tooltip("Sent the moment the Director changes from Paused back to Playing (unpaused / resumed).")]
        public FsmEvent unpausedEvent;

        [UIHint(UIHint.Variable)]
        [Tooltip("Optional. Set TRUE while the Director is Paused, FALSE otherwise. Updated every frame.")]
        public FsmBool storeIsPaused;

        [Tooltip("On entering the state, immediately fire the event matching the Director's CURRENT state (Paused -> Paused Event, Playing -> Unpaused Event). Leave OFF to only react to changes that happen from now on.")]
        public bool fireOnEnter;

        [Tooltip("Don't treat a Timeline reaching its end (natural completion) as a pause. Some wrap modes leave a finished Director in the Paused state, which would otherwise fire the Paused Event. Turn this ON if natural completion is wrongly firing Paused.")]
        public bool ignoreEndOfTimeline;

        [Tooltip("Keep watching every frame (normally ON). If OFF, the action only evaluates once on enter — pair with Fire On Enter for a one-shot 'what state is it in now?' check.")]
        public bool everyFrame;

        /// <summary>
        /// lastState means something only while hasBaseline is true; the first successful read sets
        /// it, so that read never fires an event.
        /// </summary>
        private PlayableDirector director;
        private PlayState lastState;
        private bool hasBaseline;

        public override void Reset()
        {
            gameObject = null;
            pausedEvent = null;
            unpausedEvent = null;
            storeIsPaused = null;
            fireOnEnter = false;
            ignoreEndOfTimeline = false;
            everyFrame = true;
        }

        public override void OnEnter()
        {
            CacheDirector();
            // Cleared on every enter so a state left over from an earlier visit cannot produce a
            // change event.
            hasBaseline = false;

            if (director != null)
            {
                PlayState current = director.state;
                UpdateStoredBool(current);
                lastState = current;
                hasBaseline = true;

                if (fireOnEnter)
                {
                    // A made-up previous state makes FireForState see a transition: a Paused
                    // director is paired with Playing to send pausedEvent, and any other state
                    // with Paused, which sends unpausedEvent only when the current state is
                    // Playing.
                    FireForState(current, current == PlayState.Paused ? PlayState.Playing : PlayState.Paused);
                }
            }

            // Once finished, the action no longer receives OnUpdate, so later changes are not
            // watched.
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            CheckForChange();
        }

        // Re-find the director in case it was (re)assigned after enter.
        void CacheDirector()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            director = go != null ? go.GetComponent<PlayableDirector>() : null;
        }

        void CheckForChange()
        {
            // A director missing at enter is looked up again each frame until found, and the first
            // read after that becomes the baseline instead of firing.
            if (director == null)
            {
                CacheDirector();
                if (director == null) return;
            }

            PlayState current = director.state;
            UpdateStoredBool(current);

            if (!hasBaseline)
            {
                lastState = current;
                hasBaseline = true;
                return;
            }

            // Only a state that differs from the last frame's counts, so a director staying paused
            // sends pausedEvent once.
            if (current == lastState) return;

            PlayState previous = lastState;
            lastState = current;

            FireForState(current, previous);
        }

        // Only react to genuine user-driven pauses/unpauses, not natural Timeline completion
        // (some wrap modes leave a finished director in the Paused state).
        void FireForState(PlayState state, PlayState previous)
        {
            // Double check the end of the timeline has been reached.
            // So if it was paused for any other reason, the event will be called.
            if (state == PlayState.Paused && previous != PlayState.Paused)
            {
                // A pause swallowed here still leaves lastState at Paused, so no pausedEvent
                // follows for it later, while the next change to Playing still sends
                // unpausedEvent.
                if (ignoreEndOfTimeline && IsAtEnd()) return;
                SendSafe(pausedEvent);
            }
            else if (previous == PlayState.Paused && state == PlayState.Playing)
            {
                SendSafe(unpausedEvent);
            }
        }

        // True when playback has reached (or passed) the Director's end.
        bool IsAtEnd()
        {
            // A director with no positive duration is never treated as being at its end.
            if (director == null || director.duration <= 0) return false;
            // The 0.02-second tolerance treats a time just short of the end as finished; for
            // example, duration 10 and time 9.985 give true because 9.985 is at least 9.98.
            return director.time >= director.duration - 0.02;
        }

        void UpdateStoredBool(PlayState state)
        {
            if (storeIsPaused != null && !storeIsPaused.IsNone)
            {
                storeIsPaused.Value = (state == PlayState.Paused);
            }
        }

        void SendSafe(FsmEvent evt)
        {
            // Unassigned events are skipped rather than sent.
            if (evt != null) Fsm.Event(evt);
        }
    }
}
