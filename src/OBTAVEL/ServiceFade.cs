using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL
{
	/// <summary>
	/// Kept full-screen Image that covers the screen during transitions, with a loading UI object.
	/// Created on first use.
	/// </summary>
	public class ServiceFade : MonoBehaviour
	{
		static ServiceFade instance;
		
		Image image;
		GameObject loading_ui;
		
		static ServiceFade Get()
		{
			if (!instance)
			{
				var obj = new GameObject("ServiceFade", typeof(RectTransform));
				DontDestroyOnLoad(obj);
				instance = obj.AddComponent<ServiceFade>();
				instance.image = obj.AddComponent<Image>();
				instance.image.color = new Color(0, 0, 0, 0);
				instance.image.enabled = false;
				
				instance.loading_ui = new GameObject("LoadingUI", typeof(RectTransform));
				instance.loading_ui.transform.SetParent(obj.transform, false);
				instance.loading_ui.AddComponent<Text>().text = "Loading...";
				instance.loading_ui.SetActive(false);
			}
			return instance;
		}
		
		/// <summary>
		/// Fades the cover in the given colour to alpha on unscaled time (it runs during pause too);
		/// the cover is hidden again once it reaches 0.
		/// </summary>
		public static void FadeScreen(float alpha, float duration, Action on_complete, Color color)
		{
			var image = Get().image;
			color.a = image.color.a;
			image.color = color;
			image.enabled = true;
			image.DOFade(alpha, duration).SetUpdate(true).OnComplete(() =>
			{
				image.enabled = alpha > 0;
				if (on_complete != null) on_complete();
			});
		}
		
		public static void ShowLoadingUI()
		{
			Get().loading_ui.SetActive(true);
		}
		
		public static void HideLoadingUI()
		{
			Get().loading_ui.SetActive(false);
		}
	}
}
