/*
 * Runs tab pages: a toggle turning on shows its page and switches every other page's toggle and
 * root off; toggles turning off are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPScreenTabs : MonoBehaviour {
	[System.Serializable]
	public class Page {
		public GameObject _root;
		public Toggle _toggle;
	}

	public Page[] _pages;

	public void OnPageChange(Toggle sender) {
		if (!sender.isOn) {
			return;
		}

		foreach (Page page in _pages) {
			if (page._toggle == sender) {
				page._root.SetActive(true);
			}
			else {
				page._toggle.isOn = false;
				page._root.SetActive(false);
			}
		}
	}
}
