using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL
{
	/// <summary>
	/// Kept one-line message over everything, created on first Show.
	/// </summary>
	public class ServiceMessage : MonoBehaviour
	{
		static ServiceMessage instance;
		
		Text label;
		
		/// <summary>
		/// A duration above 0 hides the message after that many seconds; 0 keeps it until Hide.
		/// </summary>
		public static ServiceMessage Show(string message, float duration)
		{
			if (!instance)
			{
				var obj = new GameObject("ServiceMessage", typeof(RectTransform));
				DontDestroyOnLoad(obj);
				instance = obj.AddComponent<ServiceMessage>();
				instance.label = obj.AddComponent<Text>();
			}
			instance.gameObject.SetActive(true);
			instance.StopAllCoroutines();
			instance.SetMessage(message);
			if (duration > 0)
				Hide(duration);
			return instance;
		}
		
		public static void Hide(float delay = 0)
		{
			if (!instance || !instance.gameObject.activeSelf) return;
			
			if (delay > 0)	instance.StartCoroutine(instance.HideAfter(delay));
			else			instance.gameObject.SetActive(false);
		}
		
		IEnumerator HideAfter(float delay)
		{
			yield return new WaitForSecondsRealtime(delay);
			gameObject.SetActive(false);
		}
		
		public void SetMessage(string message)
		{
			label.text = message;
		}
		
		/// <summary>
		/// Places the label at that point of the screen, e.g. LowerCenter: bottom middle.
		/// </summary>
		public void SetPosition(TextAnchor anchor)
		{
			var index = (int)anchor;
			var point = new Vector2(index % 3 * 0.5f, 1 - index / 3 * 0.5f);
			var rect = (RectTransform)transform;
			rect.anchorMin = point;
			rect.anchorMax = point;
			rect.pivot = point;
			rect.anchoredPosition = Vector2.zero;
		}
		
		public void SetAlligment(TextAnchor anchor)
		{
			label.alignment = anchor;
		}
	}
}
