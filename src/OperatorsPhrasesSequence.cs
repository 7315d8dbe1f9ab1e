/*
 * Holds an ordered list of operator phrases and can hand out random ones through RandomList.
 * PlaySequence plays the phrases in order on the VOICE group, optionally lowering the MUSIC group
 * first. For each phrase it waits the clip length plus DelayAfterPhrase and fires callbacks around
 * the clip. It then restores the music volume and calls onSequenceEnd. The counter it advances is
 * what IsWholeSequencePlayed checks.
 */
using Game;
using System;
using System.Collections;
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.Audio;
using UnityEngine;

public class OperatorsPhrasesSequence {

    public List<OperatorsPhrase> Phrases { get; private set; }

    int countOfSpeakedPhrases = 0;
    RandomList<OperatorsPhrase> randomizedPhrases;

    public OperatorsPhrasesSequence(List<OperatorsPhrase> phrases) {
        Phrases = phrases;
        randomizedPhrases = new RandomList<OperatorsPhrase>(phrases);
    }

    public OperatorsPhrase GetRandomizedPhrase()
    {
        return randomizedPhrases.Get();
    }

    public bool IsWholeSequencePlayed()
    {
        return Phrases.Count == countOfSpeakedPhrases;
    }

    public IEnumerator PlaySequence(Action onSequenceEnd, Action onStartPhrase = null, Action onEndPhrase = null,
        bool needToLowMusicVolume = false, float musicVolumeLoweringCoeficient = 0.5f)
    {
        // Captured before lowering so the exact original volume is restored after the loop.
        var startMusicValue = AudioController.GetGroup(StreamGroup.MUSIC).Volume;         
        if(needToLowMusicVolume)
            AudioController.SetStreamsVolume(StreamGroup.MUSIC, startMusicValue * musicVolumeLoweringCoeficient);
       
        // Reset so the sequence can be replayed; with an empty list the loop is skipped and the
        // coroutine goes straight to restoring music and onSequenceEnd.
        countOfSpeakedPhrases = 0;
        while(!IsWholeSequencePlayed())
        {
            var phrase = Phrases[countOfSpeakedPhrases];
            var clip_length = AudioController.Play(phrase.PhraseName).Group(StreamGroup.VOICE).Start().Length();
            var delay_length = phrase.DelayAfterPhrase;
            
            if (onStartPhrase != null)
                onStartPhrase();

            // onStartPhrase runs after Start, so the clip is already playing when it fires.
            yield return new WaitForSeconds(clip_length);

            if (onEndPhrase != null)
                onEndPhrase();

            yield return new WaitForSeconds(delay_length);

            // Advanced only after the trailing delay, so IsWholeSequencePlayed stays false until
            // the last phrase's delay has passed.
            ++countOfSpeakedPhrases;
        }

        if (needToLowMusicVolume)
            AudioController.SetStreamsVolume(StreamGroup.MUSIC, startMusicValue);

        if (onSequenceEnd != null)
            onSequenceEnd();
    }
}
