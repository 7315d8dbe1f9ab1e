/*
 * Plays a looping tutorial with a Spine finger, where each TutorialItem sets the finger's start
 * position, animation, optional path, layer and sorting. Initialize must run before items are
 * added, since it creates the list. It also resets the step, rebinds the Spine Complete handler
 * and kills the previous run's tweens. Play starts at step 0. After the last step, NewCycle either
 * stops, if Stop asked to finish the current cycle, or waits m_Delay before restarting. Static
 * actions announce each Play and each time the finger has to be shown again.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Tutorial
{

    /// <summary>
    /// Plays the items in order and then repeats from the first after m_Delay. A step with a path
    /// advances when its DOPath tween finishes; a step without one, or any step while paths are
    /// skipped, advances when Spine reports its animation complete, so a looping animation moves
    /// on after one loop.
    /// </summary>
    public class TutorialController
    {
        public enum TurnDirection { Left, Right }
        /// <summary>
        /// Raised by each Play that has at least one item.
        /// </summary>
        public static Action FirstStart;
        /// <summary>
        /// Raised by Init whenever it has to activate the finger: on the first step if the finger
        /// was inactive, and after a hidden delay between cycles.
        /// </summary>
        public static Action StartNewCycle;
        public static Action FinishCurrentCycle;

        private SkeletonAnimation m_Finger;
        private Renderer m_FingerRenderer;
        /// <summary>
        /// When true, paths are skipped, every step advances on Spine completion, and
        /// TutorialManager moves the finger instead.
        /// </summary>
        private bool m_IsMove;
        /// <summary>
        /// Seconds between the end of a cycle's last step and the restart.
        /// </summary>
        private float m_Delay;
        /// <summary>
        /// Whether the finger is deactivated during that delay; when it is, Init raises
        /// StartNewCycle on restart.
        /// </summary>
        private bool m_IsHideInDelay;

        private List<TutorialItem> m_AnimationList;
        /// <summary>
        /// Index into m_AnimationList of the step being shown; Initialize, Play and NewCycle reset
        /// it to 0.
        /// </summary>
        private int m_CurrentStep;
        /// <summary>
        /// The pending delay call between cycles; while it is active, OnFingerComplete ignores
        /// completions.
        /// </summary>
        private Tween m_Cycle;
        /// <summary>
        /// Set by Stop(true), so the next cycle end calls Stop() instead of restarting.
        /// </summary>
        private bool m_IsFinishCurrentCycle;

        public void Initialize(SkeletonAnimation _Finger, bool _IsMove = false, float _Delay = 0f, bool _IsHideInDelay = true)
        {
            m_CurrentStep = 0;
            m_IsFinishCurrentCycle = false;
            m_Finger = _Finger;
            // Cached once and not refreshed if a different finger is passed later.
            if (m_FingerRenderer == null)
            {
                m_FingerRenderer = m_Finger.GetComponent<Renderer>();
            }
            // Builds the Spine state when it does not exist yet, so state can be used below.
            if (m_Finger.state == null)
            {
                m_Finger.Initialize(false);
            }
            // Removing before adding keeps the handler from being attached twice when Initialize
            // runs again.
            m_Finger.state.Complete -= OnFingerComplete;
            m_Finger.state.Complete += OnFingerComplete;
            // The previous run's path tween and cycle delay would advance this run's steps.
            m_Finger.transform.DOKill();
            if (m_Cycle != null && m_Cycle.IsActive())
            {
                m_Cycle.Kill();
            }
            // A new list on every run, so items from an earlier run are dropped and items must be
            // added after this call.
            m_AnimationList = new List<TutorialItem>();
            m_IsMove = _IsMove;
            m_Delay = _Delay;
            m_IsHideInDelay = _IsHideInDelay;
        }

        public void AddTutorialItem(TutorialItem _tutorial) {
            m_AnimationList.Add(_tutorial);
        }

        /// <summary>
        /// Builds the item here; its default sorting order is 25, while TutorialItem's own defaults
        /// use 50.
        /// </summary>
        public void AddTutorialItem(FingerAnimations _AnimationName, int _TrackIndex, Vector3 _StartPosition, Vector3[] _Path, bool _Loop, float _Time, int _SortingOrder = 25, int _Layer = 0, string _SortingLayerName = "Default")
        {
            m_AnimationList.Add(new TutorialItem(_AnimationName, _TrackIndex, _StartPosition, _Path, _Loop, _Time, _SortingOrder, _Layer, _SortingLayerName));
        }

        private void OnFingerComplete(TrackEntry trackEntry)
        {
            // Completions while the finger is hidden or the delay between cycles runs are
            // ignored.
            if (m_Finger.gameObject.activeInHierarchy && (m_Cycle == null || !m_Cycle.IsActive()))
            {
                // Only the current step's animation counts, and only for steps without a path or
                // with paths skipped, since path steps advance from the tween instead.
                if (trackEntry.animation.name == m_AnimationList[m_CurrentStep].m_AnimationName.ToString() && (m_IsMove || m_AnimationList[m_CurrentStep].m_Path == null || m_AnimationList[m_CurrentStep].m_Path.Length == 0))
                {
                    // Reaching the count means every step has played once. For example, with 3
                    // items, completing step 2 makes this 3 and ends the cycle.
                    m_CurrentStep++;
                    if (m_CurrentStep == m_AnimationList.Count)
                    {
                       NewCycle();
                    }
                    else
                    {
                        Init();
                    }
                }
            }
        }

        /// <summary>
        /// With true, only records that the tutorial should end when the current cycle ends, and
        /// lets that cycle run on. With false, it stops at once.
        /// </summary>
        public void Stop(bool _IsFinishCurrentCycle = false)
        {
            m_IsFinishCurrentCycle = _IsFinishCurrentCycle;
            if (!m_IsFinishCurrentCycle)
            {
                if (m_Finger != null)
                {
                    Debug.Log(m_Finger.state);
                    if (m_Finger.state != null)
                    {
                        // Unhooked so no later completion can advance a stopped tutorial.
                        m_Finger.state.Complete -= OnFingerComplete;
                      
                        for (int i = 0; i < m_AnimationList.Count; i++)
                        {
                            // Clears the track of every item with zero mix time; a track shared by
                            // several items is cleared once per item.
                            m_Finger.state.SetEmptyAnimation(m_AnimationList[i].m_TrackIndex, 0f);
                        }
                    }
                    
                    // The next Init will see the finger inactive, so it reactivates it and raises
                    // StartNewCycle.
                    m_Finger.gameObject.SetActive(false);
                    m_Finger.DOKill();
                    // Killing the transform's tweens ends a running path tween before its
                    // OnComplete can advance a step.
                    m_Finger.transform.DOKill();
                }
                if (m_Cycle != null && m_Cycle.IsActive())
                {
                    m_Cycle.Kill();
                }   
            }
        }

        public void Play()
        {
            // Needs Initialize and at least one item; with an empty list it only logs an error.
            if (m_AnimationList.Count > 0)
            {
                if (FirstStart != null)
                {
                    FirstStart();
                }
                m_CurrentStep = 0;
                Init();
            }
            else
            {
                Debug.LogError("Tutorial item list is EMPTY. Add TutorialItem");
            }
        }

        /// <summary>
        /// Shows step m_CurrentStep: activates the finger if needed, moves it to the step's start
        /// position, sets its animation unless it is None, starts the path tween when paths are not
        /// skipped, then applies layer and sorting.
        /// </summary>
        private void Init()
        {
            if (!m_Finger.gameObject.activeInHierarchy)
            {
                m_Finger.gameObject.SetActive(true);
                if (StartNewCycle != null)
                {
                    StartNewCycle();
                }
            }
            m_Finger.transform.position = m_AnimationList[m_CurrentStep].m_StartPosition;
            // With None no animation is started, so a step without a path can advance only if a
            // completion named None arrives.
            if (m_AnimationList[m_CurrentStep].m_AnimationName != FingerAnimations.None)
            {
                m_Finger.state.SetAnimation(m_AnimationList[m_CurrentStep].m_TrackIndex, m_AnimationList[m_CurrentStep].m_AnimationName.ToString(), m_AnimationList[m_CurrentStep].m_Loop);
            }

            if (!m_IsMove && m_AnimationList[m_CurrentStep].m_Path != null && m_AnimationList[m_CurrentStep].m_Path.Length > 0)
            {
                // Moves along a Catmull-Rom curve through the path points over m_Time seconds at
                // constant speed. The tween starts from the finger's current position, which was
                // just set to the step's start position.
                m_Finger.transform.DOPath(m_AnimationList[m_CurrentStep].m_Path, m_AnimationList[m_CurrentStep].m_Time, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.Linear).OnComplete(() =>
                {
                    // The same advance as in OnFingerComplete, which ignores path steps, so each
                    // step advances only once.
                    m_CurrentStep++;
                    if (m_CurrentStep == m_AnimationList.Count)
                    {
                        NewCycle();
                    }
                    else
                    {
                        Init();
                    }
                });
            }
            
            m_Finger.gameObject.layer = m_AnimationList[m_CurrentStep].m_Layer;
            m_FingerRenderer.sortingOrder = m_AnimationList[m_CurrentStep].m_SortingOrder;
            m_FingerRenderer.sortingLayerName = m_AnimationList[m_CurrentStep].m_SortingLayerName;
        }

        /// <summary>
        /// Runs when the last step finishes.
        /// </summary>
        private void NewCycle()
        {
            // Reset before the stop check, so a stopped tutorial also sits at step 0.
            m_CurrentStep = 0;
            if (m_IsFinishCurrentCycle)
            {
                // Stop() with its default false stops fully: it clears the tracks, hides the
                // finger and kills the delay.
                Stop();
                return;
            }
            if (m_IsHideInDelay)
            {
                m_Finger.gameObject.SetActive(false);
            }
            // While this delay is active, OnFingerComplete ignores completions, so a looping
            // animation left on the finger cannot advance steps during the wait. SetUpdate(false)
            // runs the delay on scaled time, so it pauses while timeScale is 0.
            m_Cycle = DOVirtual.DelayedCall(m_Delay, () => {
                Init();
            }).SetUpdate(false);
        }

    }

    /// <summary>
    /// One tutorial step; its public fields are serialized by Unity and can be set in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class TutorialItem 
    {
        public FingerAnimations m_AnimationName;
        public int m_TrackIndex;
        public Vector3 m_StartPosition;
        /// <summary>
        /// Null or empty means the step advances on Spine completion instead of on a tween.
        /// </summary>
        public Vector3[] m_Path;
        public bool m_Loop;
        /// <summary>
        /// Duration of the path tween in seconds; only used when there is a path.
        /// </summary>
        public float m_Time;
        public int m_Layer;
        public int m_SortingOrder;
        public string m_SortingLayerName;

        public TutorialItem(FingerAnimations _AnimationName, int _TrackIndex, Vector3 _StartPosition, Vector3[] _Path, bool _Loop, float _Time, int _SortingOrder = 50, int _Layer = 0, string _SortingLayerName = "Default") {
            this.m_AnimationName = _AnimationName;
            this.m_TrackIndex = _TrackIndex;
            this.m_StartPosition = _StartPosition;
            this.m_Path = _Path;
            this.m_Loop = _Loop;
            this.m_Time = _Time;
            this.m_Layer = _Layer;
            this.m_SortingOrder = _SortingOrder;
            this.m_SortingLayerName = _SortingLayerName;
        }

        /// <summary>
        /// A step without a path that loops by default; it advances after its first loop completes.
        /// </summary>
        public TutorialItem(FingerAnimations _AnimationName, Vector3 _StartPosition, int _TrackIndex = 0, bool _Loop = true, int _SortingOrder = 50, int _Layer = 0, string _SortingLayerName = "Default")
        {
            this.m_AnimationName = _AnimationName;
            this.m_TrackIndex = _TrackIndex;
            this.m_StartPosition = _StartPosition;
            this.m_Path = null;
            this.m_Loop = _Loop;
            this.m_Time = 0;
            this.m_Layer = _Layer;
            this.m_SortingOrder = _SortingOrder;
            this.m_SortingLayerName = _SortingLayerName;
        }

        public TutorialItem(FingerAnimations _AnimationName, Vector3 _StartPosition)
        {
            this.m_AnimationName = _AnimationName;
            this.m_TrackIndex = 0;
            this.m_StartPosition = _StartPosition;
            this.m_Path = null;
            this.m_Loop = true;
            this.m_Time = 0;
            this.m_Layer = 0;
            this.m_SortingOrder = 50;
            this.m_SortingLayerName = "Default";
        }

        public TutorialItem(FingerAnimations _AnimationName, Vector3 _StartPosition, Vector3[] _Path, bool _Loop, float _Time)
        {
            this.m_AnimationName = _AnimationName;
            this.m_TrackIndex = 0;
            this.m_StartPosition = _StartPosition;
            this.m_Path = _Path;
            this.m_Loop = _Loop;
            this.m_Time = _Time;
            this.m_Layer = 0;
            this.m_SortingOrder = 50;
            this.m_SortingLayerName = "Default";
        }

        /// <summary>
        /// A step with a path that loops its animation for the whole tween.
        /// </summary>
        public TutorialItem(FingerAnimations _AnimationName, Vector3 _StartPosition, Vector3[] _Path, float _Time)
        {
            this.m_AnimationName = _AnimationName;
            this.m_TrackIndex = 0;
            this.m_StartPosition = _StartPosition;
            this.m_Path = _Path;
            this.m_Loop = true;
            this.m_Time = _Time;
            this.m_Layer = 0;
            this.m_SortingOrder = 50;
            this.m_SortingLayerName = "Default";
        }
    }

}
