/*
 * Persists a toggle's on/off state in PlayerPrefs under a configurable key.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zombies.UI
{
	public sealed class CachedStateToggle : MonoBehaviour
	{
		[SerializeField]
		private string key;
		[SerializeField]
		private Toggle toggle;

		private void OnEnable()
		{
			// A missing key reads as 1, so the toggle starts on.
			toggle.isOn = PlayerPrefs.GetInt(key, 1) == 1;
		}

		public void OnStateChanged()
		{
			PlayerPrefs.SetInt(key, toggle.isOn ? 1 : 0);
		}
	}
}
