/*
 * Deactivates its GameObject once the particle system's duration has passed after each enable. If
 * the object is disabled first, it kills the pending DOTween call, so a later enable starts a
 * fresh timer.
 */
using DG.Tweening;
using UnityEngine;

public class TurnOffParticle : MonoBehaviour
{
    private ParticleSystem particle;
    private float particleDuration = 1;
    private Tween hideCall;

    private void Awake()
    {
        particle = GetComponent<ParticleSystem>();
        // Read once, so a duration changed later is not used.
        particleDuration = particle.main.duration;
    }

    private void OnEnable()
    {
        hideCall = DOVirtual.DelayedCall(particleDuration, () => gameObject.SetActive(false));
    }

    private void OnDisable()
    {
        hideCall.Kill();
    }
}
