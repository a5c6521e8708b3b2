/*
 * Displays one prize tier: a row of slot sprites that light up one by one, an amount label, and a
 * win effect. Fill builds a dark and a light sprite at each slot position. RevealNext switches on
 * the next light with a pop-in and returns where it sits, SetPrizeAmount updates the label, and
 * AnimateWin repeats particle bursts over every slot.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ClueBonusGamePanel : MonoBehaviour
{
    public TextBoxProxy _text;
    public Transform[] _positions;
    public Vector3 _targetScale = new Vector3(0.5f, 0.5f, 0.5f);
    public Transform _bumpPos;

    private List<GameObject> _darks = new List<GameObject>();
    private List<GameObject> _lights = new List<GameObject>();

    public bool _useShortNotation;
    public bool _useTextColor;

    /// <summary>
    /// Number of slots lit so far, which RevealNext uses as the next light's index.
    /// </summary>
    private int _visibleCount;

    private readonly Color GRAYED_COLOR = new Color(0.4f, 0.4f, 0.4f, 1);
    /// <summary>
    /// Last amount shown; the animated update tweens from it.
    /// </summary>
    private double _amount;

    public void Fill(Sprite sprite, Color textColor, int count)
    {
        for (int i = 0; i < count; i++)
        {
            var pos = _positions[i];
            // Dark copies use sorting order 201 and lights use 202, so a lit slot draws over its
            // grayed copy at the same place.
            var dark = CreateSprite("dark" + i, sprite, GRAYED_COLOR, "Minigame", 201, pos);
            _darks.Add(dark);

            var light = CreateSprite("light" + i, sprite, Color.white, "Minigame", 202, pos);
            _lights.Add(light);
            light.SetActive(false);
        }

        if (_useTextColor && _text != null)
        {
            _text.color = textColor;
        }
    }

    public void SetPrizeAmount(double amount, bool animated)
    {
        if (_text != null)
        {
            if (animated)
            {
                // From() makes the label start at 1.2 scale and settle back to its current scale.
                _text.transform
                    .DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.5f)
                    .From()
                    .SetEase(Ease.OutBack);

                // The number counts from the previous amount to the new one over 0.2 seconds,
                // redrawing the label on each update. N0 formats with group separators and no
                // decimals, so 7500 shows as "7,500" in English cultures.
                DOTween
                    .To(() => _amount, x => _amount = x, amount, 0.2f)
                    .OnUpdate(() =>
                    {
                        if (_useShortNotation)
                        {
                            _text.text = HelperMethods.ConvertToShortNumberNotation(_amount);
                        }
                        else
                        {
                            _text.text = _amount.ToString("N0");
                        }
                    });
            }
            else
            {
                _amount = amount;
                if (_useShortNotation)
                {
                    _text.text = HelperMethods.ConvertToShortNumberNotation(amount);
                }
                else
                {
                    _text.text = _amount.ToString("N0");
                }
            }
        }
    }

    public Vector3 RevealNext(float delay)
    {
        // Lights start at zero scale and grow to _targetScale once the delay has passed.
        var lightObj = _lights[_visibleCount];
        Transform lightT = lightObj.transform;
        lightObj.SetActive(true);
        lightT.localScale = Vector3.zero;

        lightT
            .DOScale(_targetScale, 0.3f)
            .SetDelay(delay)
            .SetEase(Ease.OutBack);

        _visibleCount++;
        return lightT.position;
    }

    public void AnimateWin(ParticleSystem pref)
    {
        StartCoroutine(AnimateWinCor(pref));
    }

    private IEnumerator<WaitForSeconds> AnimateWinCor(ParticleSystem pref)
    {
        // Waits 1.5 seconds, then makes 15 bursts at every slot, 2 seconds apart.
        var delay = new WaitForSeconds(1.5f);
        yield return delay;

        for (int i = 0; i < 15; i++)
        {
            foreach (var p in _positions)
            {
                var ps = Instantiate(pref);
                ps.transform.position = p.position;
            }

            yield return new WaitForSeconds(2f);
        }
    }

    private GameObject CreateSprite(string name, Sprite sprite, Color color, string sortingLayer, int sortinOrder, Transform parent)
    {
        var obj = new GameObject(name);
        var renderer = obj.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        renderer.color = color;
        renderer.sortingLayerName = sortingLayer;
        renderer.sortingOrder = sortinOrder;
        obj.layer = Layers.uiLayerMask;

        obj.transform.parent = parent;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = _targetScale;
        return obj;
    }
}
