/*
 * Fades the haze sprite in from fully transparent to its set color over half a second on wake.
 */
using UnityEngine;
using DG.Tweening;

public class BlackHazeController : MonoBehaviour {

	public SpriteRenderer _blackHaze;
	
	void Awake()
	{
		DOTween.ToAlpha(
			() => _blackHaze.color,
			x => _blackHaze.color = x,
			0,
			0.5f)
			.From();
	}
}
