/*
 * Drives a menu character's Animator. InitSpeakerPerson caches the Animator and its controller's
 * clips, and must run before the other methods. PlayRandomAnimation starts one of those clips on
 * layer 0. The Speak coroutine plays a mouth animation on layer 1 for as long as the voice audio
 * lasts, then switches that layer to an empty state.
 */
using OBTAVEL;
using OBTAVEL.Audio;
using System.Collections;
using UnityEngine;

public class MenuSpeakerPerson : MonoBehaviour
{
    public enum MenuPersonType
    {
        TaxiDriver,
        Fireman,
        Policeman
    }

    [SerializeField] private MenuPersonType _personType;

    private Animator _animator;
    private AnimationClip[] _avaliableClips;
    private Coroutine _speechCoroutine;

    private int _nextAnimationIndex;

    public MenuPersonType PersonType
    {
        get { return _personType; }
    }

    public void InitSpeakerPerson()
    {
        _animator = GetComponent<Animator>();

        _avaliableClips = _animator.runtimeAnimatorController.animationClips;
    }

    public void PlayRandomAnimation(float normalizedTime = 0.0f)
    {
        // The int form of Random.Range excludes its upper bound, so every index it returns is a
        // valid clip index.
        AnimationClip randomClip = _avaliableClips[Random.Range(0, _avaliableClips.Length)];

        _animator.Play(randomClip.name, 0, normalizedTime);
    }

    public IEnumerator Speak(string phraseToSpeak)
    {
        _animator.Play("talk_only_mouth", 1);

        // The length of the started audio sets the wait, so the mouth animation ends when the
        // phrase ends.
        float speechDuration = AudioControllerBase.Play(phraseToSpeak).Group(StreamGroup.VOICE).Start().Length();

        yield return new WaitForSeconds(speechDuration);

        _animator.Play("EmptyState", 1);
    }
}
