/*
 * Holds one big-win skin's presentation settings and picks which label a win amount falls into.
 * GetRangedLabel and GetRangedFreeSpinsLabel both pass their own array to one shared lookup. That
 * lookup first tries three thresholds from the reel-spin list. Otherwise it scans each label's
 * begin/end range in array order. ShowBonusGems swaps the normal panel for the gem panel once a
 * gem text box exists.
 */
using System;
using UnityEngine;

public class BigWinTextSkin : MonoBehaviour {
	[Serializable]
	public class RangedLabel
	{
		[Serializable]
		public class DecorationSettings
		{
			public Transform _transform;
			public bool _visible = true;
		}

        /// <summary>
        /// -1 leaves the lower bound open; otherwise a win matches only when it is at least this
        /// value.
        /// </summary>
        public int _begin = -1;

        /// <summary>
        /// -1 leaves the upper bound open; otherwise the win must be strictly below this value, so
        /// neighbouring ranges can share a boundary number.
        /// </summary>
        public int _end = -1;
        public Transform _instantiatedObjectPrefab;
        public tk2dSprite _label;
        public Transform _labelTransform;
		
		public Vector2 _bannerPosition = new Vector2(0.5f, 0.5f);
	}

	public bool _generic;
	
    public RangedLabel[] _labels;
    public RangedLabel[] _freeSpinsLabels;
    public RangedLabel _specificLabel;
    public bool _useFader;
    public bool _useCustomFader = false;
    public Sprite _customFaderSprite;
    public bool _customFaderDoSetup;
    public float _customFaderZPos = 0;
    public string _customFaderSortingLayer;
    public int _customFaderOrderInLayer;
    public float _faderPower = 0.4f;

    public GameObject _normalPanel;
    public GameObject _gemPanel;

    public TextBoxProxy _creditText;
    public TextBoxProxy _gemCreditText;

    public TextBoxProxy _messageBox;

    public TextBoxProxy _gemText;

    public RangedLabel GetRangedLabel(double winWager)
	{
        return GetRangedLabelFromLabels(winWager, _labels);
    }

    public RangedLabel GetRangedFreeSpinsLabel(double winWager)
    {
        return GetRangedLabelFromLabels(winWager, _freeSpinsLabels);
    }

    RangedLabel GetRangedLabelFromLabels(double winWager, RangedLabel[] labels)
    {
        // The threshold path runs only when reel spins are enabled and exactly three labels exist,
        // mapped in order to the exclamation, mega and epic tiers. A win at or below the
        // exclamation amount falls through to the range scan.
        if (ReelSpinManager.instance.Enabled() && ReelSpinManager.instance._reelSpinList != null && labels.Length == 3)
        {
            var reelSpinList = ReelSpinManager.instance._reelSpinList;
            if (winWager > reelSpinList._epicWinAmount)
            {
                return labels[2];
            }
            if (winWager > reelSpinList._megaWinAmount && winWager <= reelSpinList._epicWinAmount)
            {
                return labels[1];
            }
            if (winWager > reelSpinList._randomExclamationAmount)
            {
                return labels[0];
            }
        }

        // The first matching label in array order is returned, so overlapping ranges resolve to
        // the earlier entry. Example: with ranges [-1,10) and [10,-1), a win of 10 fails the first
        // end check and matches the second.
        foreach (var l in labels)
        {
            var beginCheck = false;
            if (l._begin == -1)
            {
                beginCheck = true;
            }
            else if (winWager >= l._begin)
            {
                beginCheck = true;
            }
            var endCheck = false;
            if (beginCheck)
            {
                if (l._end == -1)
                {
                    endCheck = true;
                }
                else if (winWager < l._end)
                {
                    endCheck = true;
                }
            }
            if (beginCheck && endCheck) return l;
        }
        
        // Null when no label's range covers the win, including when the array is empty.
        return null;
    }

    public void ShowBonusGems(string text)
    {
        // With no gem text box assigned, neither the text nor the panels change.
        if (_gemText != null)
        {
            _gemText.text = text;
            _normalPanel.SetActive(false);
            _gemPanel.SetActive(true);
        }
    }
}
