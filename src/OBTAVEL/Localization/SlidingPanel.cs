/*
 * A panel that slides in and out along slide_direction with DOTween, turning an optional Rotator
 * by 180 degrees. When it opens, it scrolls its list to the toggle for the current language. Awake
 * finds the components, Start calls Init to reset the state, and each ShowMenu call flips between
 * shown and hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

namespace OBTAVEL.Localization
{	
	public abstract class SlidingPanel : MonoBehaviour
	{
		public bool default_hidden = true;
		public float sliderDeuration = 0.5f;
		[Tooltip ("Set y = 1 to slide up or y = -1 to slide down")]
		public Vector2 slide_direction;
		protected bool sliderShown;
		protected bool isMoving;
		protected RectTransform Slider;
		public RectTransform Rotator;
		public ScrollRect scroller;

		protected void Awake()
		{
			Slider	= GetComponent<RectTransform>();
			if (!scroller)
				scroller = GetComponentInChildren<ScrollRect>();
		}
		
		/// <summary>
		/// Filled by Init from the scroll content in hierarchy order and searched by ShowMenu.
		/// </summary>
		LangToggle[] children;
		public virtual void Init()
		{
			if (scroller)
				children = scroller.content.GetComponentsInChildren<LangToggle>();
			else
				Debug.Log ("Scroller is null, not language panel");
			
			if (Rotator)
				Rotator.localRotation = Quaternion.identity;
			
			isMoving		= false;
			sliderShown		= !default_hidden;
			
			// The hidden position is the origin, as computed by GetSlidingTarget.
			if (Slider && default_hidden)
				Slider.localPosition = GetSlidingTarget(sliderShown, Slider);
		}
		
		protected void Start()
		{
			Init ();
		}
		
		Sequence seq;
		public void ShowMenu()
		{
			// A tween that is still running is stopped in place, so the new tween starts from the
			// current pose.
			if (seq != null && isMoving)
				seq.Kill (false);
			
			sliderShown = !sliderShown;
			if (sliderShown && scroller != null && children != null && children.Length > 0)
			{
				var lang = Languages.GetLanguage();
				var active_item = -1;
				
				for (int i = 0; i < children.Length; i++)
				{
					if (children[i].lang == lang)
					{
						active_item = i;
						break;
					}
				}
				if (active_item >= 0)
					StartCoroutine (ScrollToActive (GetScrollPos(active_item)));
			}
			
			// Cleared by the callback appended after the joined tweens.
			isMoving = true;
			seq = DOTween.Sequence();
			
			if (Rotator != null)
				seq.Join(Rotator.DOLocalRotate(sliderShown ? new Vector3(0, 0, 180f) : Vector3.zero, sliderDeuration));
			
			if (Slider != null)
				seq.Join(Slider.DOLocalMove(GetSlidingTarget(sliderShown, Slider), sliderDeuration, true).SetEase(Ease.OutSine));
			
			seq.AppendCallback(()=>
			                   {
									isMoving = false;
			                   });
		}
		
		/// <summary>
		/// The shown offset is the rect size scaled by the direction. For example, a 300 by 200
		/// rect with direction (0,-1) gives (0,-200); the hidden offset is (0,0).
		/// </summary>
		Vector2 GetSlidingTarget(bool show, RectTransform t)
		{
			return  new Vector2(show ? t.rect.width  * slide_direction.x : 0,
			                    show ? t.rect.height * slide_direction.y : 0);
		}
		
		/// <summary>
		/// Maps the item index onto 0..1; item 2 of 5 gives 2/4 = 0.5, and a single item gives 1.
		/// </summary>
		float GetScrollPos(int active_item)
		{
			float result;
			if (children.Length <= 1)
				result = 1f;
			else
				result = (active_item)/(children.Length-1f);
			
			return result;
		}
		
		IEnumerator ScrollToActive(float pos)
		{
			yield return new WaitForEndOfFrame();
			
			// The vertical value is inverted because 1 is the top of a ScrollRect, so item 0 lands
			// at the top.
			if (scroller.vertical)
				scroller.verticalNormalizedPosition = 1f - pos;
			if (scroller.horizontal)
				scroller.horizontalNormalizedPosition = pos;
		}
	}
}
