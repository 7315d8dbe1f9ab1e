using System;
using System.Collections;
using OBTAVEL;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The mission operator: plays voice sequences, optionally showing her portrait (a
/// SkeletonGraphic) that talks while a phrase plays. One sequence or speech loop runs at a time.
/// </summary>
public class Operator : MonoBehaviour
{
	[SerializeField] private SkeletonGraphic operatorGraphic;

	private Coroutine speechCoroutine;

	public void InitOperator()
	{
		operatorGraphic.gameObject.SetActive(false);
	}

	/// <summary>
	/// Stops any running sequence or loop, then plays the sequence. With showOperator the portrait
	/// appears in the given skin (None keeps the last one) for the whole sequence. lowerMusic
	/// scales the music by coefficient while it plays. onEnd runs when the sequence has ended.
	/// </summary>
	public void PlayOperatorsSequenceSpeech(OperatorSkin skin, OperatorsPhrasesSequence sequence, Action onEnd, bool lowerMusic, bool showOperator, float coefficient)
	{
		StopSpeech(false);
		speechCoroutine = StartCoroutine(SequenceSpeech(skin, sequence, onEnd, lowerMusic, showOperator, coefficient));
	}

	private IEnumerator SequenceSpeech(OperatorSkin skin, OperatorsPhrasesSequence sequence, Action onEnd, bool lowerMusic, bool showOperator, float coefficient)
	{
		if (showOperator)
		{
			operatorGraphic.gameObject.SetActive(true);
			if (skin != OperatorSkin.None)
				operatorGraphic.Skeleton.SetSkin(skin + "Operator");
			SetIdle();
		}
		yield return sequence.PlaySequence(null, showOperator ? (Action)SetTalk : null, showOperator ? (Action)SetIdle : null, lowerMusic, coefficient);
		operatorGraphic.gameObject.SetActive(false);
		speechCoroutine = null;
		if (onEnd != null)
			onEnd();
	}

	/// <summary>
	/// After firstDelay, while condition holds, says a random phrase of the sequence (unless
	/// another voice is playing) and waits minDelay..maxDelay seconds.
	/// </summary>
	public void PlayRandomSpeechInLoop(Func<bool> condition, OperatorsPhrasesSequence sequence, float minDelay, float maxDelay, float firstDelay)
	{
		StopSpeech(false);
		speechCoroutine = StartCoroutine(RandomSpeechLoop(condition, sequence, minDelay, maxDelay, firstDelay));
	}

	private IEnumerator RandomSpeechLoop(Func<bool> condition, OperatorsPhrasesSequence sequence, float minDelay, float maxDelay, float firstDelay)
	{
		yield return new WaitForSeconds(firstDelay);
		while (condition())
		{
			if (!AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny())
			{
				PlaySingleRandomSpeech(sequence, null);
			}
			yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
		}
		speechCoroutine = null;
	}

	/// <summary>
	/// Says one random phrase of the sequence; onEnd runs when it has been said. Does not stop a
	/// running sequence or loop.
	/// </summary>
	public void PlaySingleRandomSpeech(OperatorsPhrasesSequence sequence, Action onEnd)
	{
		AudioController.Play(sequence.GetRandomizedPhrase().PhraseName).Group(StreamGroup.VOICE).OnComplete(onEnd).Start();
	}

	/// <summary>
	/// Stops the running sequence or loop and hides the portrait; with stopVoice the phrase being
	/// said is cut off too.
	/// </summary>
	public void StopSpeech(bool stopVoice)
	{
		if (speechCoroutine != null)
		{
			StopCoroutine(speechCoroutine);
			speechCoroutine = null;
		}
		operatorGraphic.gameObject.SetActive(false);
		if (stopVoice)
			AudioController.Release(StreamGroup.VOICE);
	}

	private void SetTalk()
	{
		operatorGraphic.AnimationState.SetAnimation(0, "Talk" + Random.Range(1, 3), true);
	}

	private void SetIdle()
	{
		operatorGraphic.AnimationState.SetAnimation(0, "Idle", true);
	}
}
