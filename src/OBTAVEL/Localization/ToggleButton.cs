using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL.Localization
{
	/// <summary>
	/// Base of components that act on their Toggle's changes.
	/// </summary>
	[RequireComponent(typeof(Toggle))]
	public abstract class ToggleButton : MonoBehaviour
	{
		protected Toggle toggle;

		protected void Awake()
		{
			toggle = GetComponent<Toggle>();
			toggle.onValueChanged.AddListener(OnValueChanged);
		}

		protected abstract void OnValueChanged(bool is_on);

		public void SetToggle(bool is_on)
		{
			toggle.isOn = is_on;
		}
	}
}
