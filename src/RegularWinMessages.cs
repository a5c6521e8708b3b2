/*
 * Shows floating "+amount" coin popups and random congratulation labels, both animated with
 * HOTween. Awake stores the component in the static instance that callers such as
 * GiveCreditsForPurchase use, caches the label's position and hides the label. The ShowWinAmount
 * overloads funnel into one that spawns a prefab, sizes its particles to the text and stops them
 * after a delay. That overload then tweens the popup's movement and fade before destroying it.
 * ShowRandom runs a coroutine that picks a text, a color pair, an entry animation and an exit
 * animation, then hides the label after 2.4 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class RegularWinMessages : MonoBehaviour
{
	public const float _magicTextMultiplier = 0.075f;
	public TextBoxProxy _text;
	public tk2dTextMesh _textMesh;
	public List<GradientColor> _textColors;
	public Transform _winAmountPrefab;

	public static RegularWinMessages instance;

	Transform _textTransform;
	Vector3 _targetPos;

	[System.Serializable]
	public struct GradientColor
	{
		public Color color1;
		public Color color2;
	}

	string[] winTexts = new string[] {
		"You did it!",
		"Good job!",
		"Well done!",
		"Super",
		"Exellent!",
		"Awesome!",
		"Great",
		"Insane"
	};

	// Flow:
	// Come up with random text from a list, use it
	// Come up with random animation for text, use it (or multiple if we want that)

	void Awake ()
	{
		// The last instance to wake replaces the static reference.
		instance = this;

		if (_text != null)
		{
			_textTransform = _text.transform;
			// Cached so each ShowRandom puts the label back at this world position before
			// animating it.
			_targetPos = _textTransform.position;
			_text.gameObject.SetActive(false);
		}
	}

	public void ShowWinAmount(double amount, float particleDestroyTime = 1.6f, float destroyTime = 1f)
	{
		var a = LobbyTopBar.instance._creditBalance;
		// The popup spawns 550 units toward -z from the lobby credit balance text.
		ShowWinAmount(amount, a._textBox.transform.position + new Vector3(0, 0, -550), particleDestroyTime, destroyTime);
	}

	public void ShowWinAmount(double amount, Vector3 spawnPosition, float particleDestroyTime = 1.6f, float destroyTime = 1f)
	{
		ShowWinAmount(amount, spawnPosition, new Vector3(0, -200, 0), particleDestroyTime, destroyTime);
	}

	public void ShowWinAmount(double amount, Vector3 spawnPosition, Vector3 delta, float particleDestroyTime = 1.6f, float destroyTime = 1f)
	{
		if (_winAmountPrefab != null)
		{
			var duck = Instantiate(_winAmountPrefab, spawnPosition, Quaternion.identity) as Transform;
			if (duck != null)
			{
				TextBoxProxy text = duck.GetComponent<TextBoxProxy>();
				if (text != null)
				{
					// N0 gives group separators and no decimals in the current culture; for
					// example, 12345.6 becomes "+12,346".
					text.text = "+" + amount.ToString("N0");
				}

				//scale the particle to fit the length of the text
				var blah = text.text.Length*(text._tmpro.fontSize*_magicTextMultiplier/2);
				// The particle x-scale is text length times fontSize*0.075/2. For example,
				// "+1,000" (6 characters) at font size 40 gives 6*1.5 = 9.
				ParticleSystem[] particles = duck.GetComponentsInChildren<ParticleSystem>();
				for (int i = 0; i < particles.Length; i++) 
				{
					particles[i].transform.localScale =  new Vector3(blah,1,1);
				}

				// Particles stop after particleDestroyTime. The popup itself is destroyed
				// destroyTime seconds after its 2-second move ends.
				StartCoroutine(StopParticleTimer(particles, particleDestroyTime));

				// From with a relative localPosition starts the popup offset by delta and moves it
				// back to spawnPosition; the default (0,-200,0) makes it rise 200 units.
				HOTween.From(duck, 2.0f, new TweenParms().Prop("localPosition", delta, true)
				         .Ease(EaseType.EaseOutCubic)
				         .OnComplete(delegate {
									Destroy(duck.gameObject, destroyTime);
									}
							));
				// The text fades from transparent to its color and back out over two 1-second yoyo
				// loops.
				HOTween.From(text, 1.0f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Loops(2, LoopType.Yoyo).Ease(EaseType.EaseInOutQuint));
			}
		}
	}

	public IEnumerator StopParticleTimer(ParticleSystem[] particles, float time)
	{
		yield return new WaitForSeconds(time);

		for (int i = 0; i < particles.Length; i++)
		{
			// The null checks skip particles that were already destroyed along with their popup.
			if (particles[i] != null)
			{
				particles[i].Stop();
			}
		}
	}

	public void ShowRandom()
	{
		base.StartCoroutine(ShowRandomCor());
	}

	IEnumerator ShowRandomCor()
	{
		_text.gameObject.SetActive(true);

		// Step 1. Always do this, set the text:
		string winText = winTexts[UnityEngine.Random.Range(0, winTexts.Length)];
		_text.text = winText;

		if (_textColors != null)
		{
			var gradient = _textColors[UnityEngine.Random.Range(0, _textColors.Count)];
			_textMesh.color = gradient.color1;
			_textMesh.color2 = gradient.color2;
		}

		// Resets the transform so a previous exit animation, such as scale zero, or a shifted
		// start position does not carry over.
		_textTransform.localScale = Vector3.one;
		_textTransform.position = _targetPos;
		_textTransform.rotation = Quaternion.identity;

		AnimateInLabel();

		// The label stays for 2 seconds and exits over 0.3 seconds. It is hidden after 0.4 seconds
		// so the exit tween finishes first.
		yield return new WaitForSeconds(2.0f);
		AnimateOutLabel();
		yield return new WaitForSeconds(0.4f);
		_text.gameObject.SetActive(false);
	}

	void AnimateInLabel()
	{
		float duration = 0.3f;
		const int numAnims = 5;
		// The integer Range excludes its maximum, so the result picks one of the five cases 0 to
		// 4.
		int anim = UnityEngine.Random.Range(0, numAnims);

		switch (anim)
		{
			// Starts 200 units below the cached position and bounces up to it.
			case (0):
			{
				// Slide from bottom (more as a bounce) into place
				_textTransform.position += new Vector3(0, -200, 0);
				HOTween.To(_textTransform, duration, new TweenParms().Prop("position", _targetPos).Ease(EaseType.EaseOutBounce));
				break;
			}
			case (1):
			{
				// Scale from 0 to 1
				_textTransform.localScale = Vector3.zero;
				HOTween.To(_textTransform, duration, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBounce));
				break;
			}
			case (2):
			{
				// Extra fast scale from big to small
				_textTransform.localScale = new Vector3(3, 3, 3);
				HOTween.To(_textTransform, duration, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBounce));
				break;
			}
			case (3):
			{
				// Fade in our colors
				var col1 = _textMesh.color;
				var col2 = _textMesh.color2;

				// Copies with alpha 0 are applied first, then both gradient colors tween back to
				// their captured values.
				Color col1_0 = _textMesh.color;
				Color col2_0 = _textMesh.color2;
				col1_0.a = 0;
				col2_0.a = 0;

				_textMesh.color = col1_0;
				_textMesh.color2 = col2_0;

				HOTween.To(_textMesh, duration, new TweenParms().Prop("color", col1).Ease(EaseType.Linear));
				HOTween.To(_textMesh, duration, new TweenParms().Prop("color2", col2).Ease(EaseType.Linear));
				break;
			}
			case (4):
			{
				// Scale from 0 to 1, with bounce
				_textTransform.localScale = Vector3.zero;
				HOTween.To(_textTransform, duration, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBounce));
				break;
			}
		}
	}

	void AnimateOutLabel()
	{
		float duration = 0.3f;
		const int numAnims = 2;
		// Picks either scale-to-zero or fade-out with equal odds.
		int anim = UnityEngine.Random.Range(0, numAnims);

		switch (anim)
		{
			case (0):
			{
				// Scale to 0
				HOTween.To(_textTransform, duration, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.Linear));
				break;
			}
			case (1):
			{
				// Fade out our colors
				var col1 = _textMesh.color;
				var col2 = _textMesh.color2;

				col1.a = 0;
				col2.a = 0;

				HOTween.To(_textMesh, duration, new TweenParms().Prop("color", col1).Ease(EaseType.Linear));
				HOTween.To(_textMesh, duration, new TweenParms().Prop("color2", col2).Ease(EaseType.Linear));
				break;
			}
		}
	}
}
