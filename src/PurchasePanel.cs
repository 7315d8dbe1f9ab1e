/*
 * Component holding two public callbacks for opening and closing; nothing in it invokes them.
 */
using DG.Tweening;
using System;
using UnityEngine.UI;
using UnityEngine;

public class PurchasePanel : MonoBehaviour {

	public Action OnPanelOpened;
    public Action OnPanelClosed;
}
