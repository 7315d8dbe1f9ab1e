/*
 * Scene-wide entry point that feeds TutorialItems to a single TutorialController for one Spine
 * finger. Play configures the controller and restarts it. When a target Transform is given, paths
 * are skipped and Update moves the finger toward the target at m_MoveSpeed units per second while
 * the finger is active. Awake stores the instance in the static Instance, so the manager that woke
 * last is the one stored.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

namespace Tutorial
{
    public class TutorialManager : MonoBehaviour
    {
        public static TutorialManager Instance;
        [SerializeField] private SkeletonAnimation m_Finger;
        public List<TutorialItem> m_AllTutorials;
        /// <summary>
        /// Overwritten by every Play, so a target set in the inspector or by SetTarget lasts only
        /// until the next Play.
        /// </summary>
        public Transform m_Target;

        private bool m_IsMove;
        private float m_Delay;
        private bool m_IsHideInDelay;
        private float m_MoveSpeed;

        /// <summary>
        /// Created with the component; Play also recreates it if it is null.
        /// </summary>
        TutorialController tutorial = new TutorialController();

        public void Play(TutorialItem[] _Tutorials, float _Delay = 0f, bool _IsHideInDelay = true, Transform _Target = null, float _MoveSpeed = 3f)
        {
            if (tutorial == null)
            {
                tutorial = new TutorialController();
            }
            m_Delay = _Delay;
            m_Target = _Target;
            if (m_Target == null)
            {
                m_IsMove = false;
            }
            else
            {
                m_IsMove = true;
                m_MoveSpeed = _MoveSpeed;
            }
            m_IsHideInDelay = _IsHideInDelay;
            tutorial.Initialize(m_Finger, m_IsMove, m_Delay, m_IsHideInDelay);

            // A null entry logs an error and returns before Play, leaving the controller
            // initialized with only the items added so far and not started.
            for (int i = 0; i < _Tutorials.Length; i++)
            {
                if (_Tutorials[i] != null)
                {
                   tutorial.AddTutorialItem(_Tutorials[i]);
                }
                else
                {
                    Debug.LogError("Tutorial " + i + " is null in TutorialItem list");
                    return;
                }
            }

            tutorial.Play();
        }

        /// <summary>
        /// With complete set to true, the current cycle finishes before the tutorial stops.
        /// </summary>
        public void Stop(bool complete = false)
        {
            Debug.Log(tutorial);
            if (tutorial != null)
            {
                tutorial.Stop(complete);
            }
        }

        private void Awake()
        {
           Instance = this;
        }

        private void Update()
        {
            if (m_Finger.gameObject.activeInHierarchy)
            {
                if (m_IsMove)
                {
                    // Vector2.MoveTowards works in XY, so each moving frame sets the finger's z to
                    // 0.
                    m_Finger.transform.position = Vector2.MoveTowards(m_Finger.transform.position, m_Target.position, m_MoveSpeed * Time.deltaTime);
                } 
            }
        }

        /// <summary>
        /// Affects only the movement in Update; the controller keeps the value it got from
        /// Initialize until the next Play.
        /// </summary>
        public void SetIsMove(bool _IsMove)
        {
            m_IsMove = _IsMove;
        }

        public void SetTarget(Transform _Target)
        {
            m_Target = _Target;
        }

        public void SetDelay(float _Delay)
        {
            m_Delay = _Delay;
        }
    }
}
