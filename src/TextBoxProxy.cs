/*
 * Gives one text property, colours and font sizes over several kinds of text display: tk2d text
 * meshes, nested proxies and TextMeshPro components, found in children when not assigned. Init
 * runs in Awake, in edit mode too, and collects the targets; text set before that is stored and
 * applied when Init or Start runs. Setting text writes the value to the collected targets, while
 * the colour getters read the first tk2d mesh, then TextMeshPro, then the UGUI variant. FadeColor
 * animates alpha through the color property with DOTween.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

[ExecuteInEditMode]
public class TextBoxProxy : MonoBehaviour 
{	
	public tk2dTextMesh[] _texts;
	public bool _useChildTexts;
	public TextBoxProxy[] _childTexts;
	public TextMeshPro _tmpro;
	public TextMeshProUGUI _tmProUGUI;
	private string _value = string.Empty;
	/// <summary>
	/// Count of tk2d meshes that the text setter writes and the colour properties check.
	/// </summary>
	private int _length;
	private bool _initialized; 
	/// <summary>
	/// Set when text arrives before Init; Init and Start both apply the stored value.
	/// </summary>
	private bool _waitingForTextSet;

	void Awake()
	{
		Init();
	}

	private void Init()
	{
		if(_texts == null || _texts.Length == 0)
		{
			_texts = this.gameObject.GetComponentsInChildren<tk2dTextMesh>();
		}

		if(_useChildTexts)
		{
			if(_childTexts == null || _childTexts.Length == 0)
			{
				// GetComponentsInChildren includes this object's own proxy, so it is filtered out
				// to keep the text setter from calling itself.
				_childTexts = System.Array.FindAll(this.gameObject.GetComponentsInChildren<TextBoxProxy>(), c => c != this);
				_length = _childTexts.Length;
			}
		}

		_length = _texts.Length;

		// With no text yet, the first mesh's text becomes the value; with several meshes the
		// assignment below only marks it pending, since _initialized is still false, and the
		// pending check at the end of Init then copies it to all of them.
		if(_value.IsEmpty())
		{
			if(_length > 0)
			{
				_value = _texts[0].text;
			}

			if(_length > 1)
			{
				text = _value;
			}
		}

		if(_tmpro == null)
		{
			// The component on this object is preferred over one in its children.
			_tmpro = this.gameObject.GetComponent<TextMeshPro>();
			if(_tmpro == null)
			{
				_tmpro = this.gameObject.GetComponentInChildren<TextMeshPro>();
			}
		}

		if(_tmProUGUI == null)
		{
			_tmProUGUI = this.gameObject.GetComponent<TextMeshProUGUI>();
			if(_tmProUGUI == null)
			{
				_tmProUGUI = this.gameObject.GetComponentInChildren<TextMeshProUGUI>();
			}
		}


		_initialized = true;

		if(_waitingForTextSet)
		{
			_waitingForTextSet = false;
			text = _value;
		}
	}

	void Start()
	{
		if(_waitingForTextSet)
		{
			_waitingForTextSet = false;
			text = _value;
		}
	}

	public string text
	{
		get { return _value; }
		set 
		{ 
			_value = value;

			// Before Init only the value is stored; nothing is written to the targets.
			if(_initialized == false)
			{
				_waitingForTextSet = true;
				return;
			}


			if(_texts != null)
			{
				for(int i = 0, cc = _length; i < cc; ++i)
				{
					_texts[i].text = _value;
					_texts[i].Commit();
				}
			}

			if(_useChildTexts && _childTexts != null)
			{
				for(int i = 0; i < _childTexts.Length; ++i)
				{
					// A nested proxy that isn't initialized yet stores the value as pending in the
					// same way.
					_childTexts[i].text = _value;
				}
			}

			if(_tmProUGUI != null)
			{			
				for(int i = 0, cc = _length; i < cc; ++i)
				{
					_texts[i].text = _value;
					_texts[i].Commit();
				}			
			}
			
			if(_tmpro != null)
			{
				_tmpro.text = _value;
			}			

			if(_tmProUGUI != null)
			{
				_tmProUGUI.text = _value;
			}		
			
		}
	}

	public Color color
	{
		get
		{
			// Reads the first tk2d mesh, then TextMeshPro, then UGUI, and returns white when none
			// exists.
			if(_texts != null && _length >= 1)
			{
				return _texts[0].color;
			}

			if(_tmpro != null)
			{
				return _tmpro.color;
			}

			if(_tmProUGUI != null)
			{
				return _tmProUGUI.color;
			}

			return Color.white;
		}
		set
		{
			if(_texts != null && _length >= 1)
			{
				// Only the first tk2d mesh gets the colour, while both TextMeshPro targets do.
				_texts[0].color = value;
			}

			if(_tmpro != null)
			{
				_tmpro.color = value;
			}			

			if(_tmProUGUI != null)
			{
				_tmProUGUI.color = value;
			}			
		}
	}

	public Color color2
	{
		get
		{
			if(_texts != null && _length >= 1)
			{
				// color2 is the tk2d second colour and the outline colour for TextMeshPro.
				return _texts[0].color2;
			}

			if(_tmpro != null)
			{
				return _tmpro.outlineColor;
			}

			if(_tmProUGUI != null)
			{
				return _tmProUGUI.outlineColor;
			}

			return Color.white;
		}
		set
		{
			if(_texts != null && _length >= 1)
			{
				_texts[0].color2 = value;
			}

			if(_tmpro != null)
			{
				_tmpro.outlineColor = value;
			}			

			if(_tmProUGUI != null)
			{
				_tmProUGUI.outlineColor = value;
			}			
		}
	}

	public float Size { 
		get {
			if(_tmpro != null){
				return _tmpro.fontSize;
			}

			if(_tmProUGUI != null){
				return _tmProUGUI.fontSize;
			}

			// Only TextMeshPro targets carry a font size here, so 0 means neither is present.
			return 0;
		} 
		set {

			if(_tmpro != null)
			{
				_tmpro.fontSize = value;
			}			

			if(_tmProUGUI != null)
			{
				_tmProUGUI.fontSize = value;
			}
		} 
	}

	public float MaxSize { 
		get {
			if(_tmpro != null){
				return _tmpro.fontSizeMax;
			}

			if(_tmProUGUI != null){
				return _tmProUGUI.fontSizeMax;
			}


			return 0;
		} 
		set {

			if(_tmpro != null)
			{
				_tmpro.fontSizeMax = value;
			}		

			if(_tmProUGUI != null)
			{
				_tmProUGUI.fontSizeMax = value;
			}
		} 
	}

	public void FadeColor(float fadeValue, float duration, bool from = false)
	{
		if(from)
		{
			// From() makes the tween start at fadeValue and end at the current alpha; without it
			// alpha moves from the current value to fadeValue.
			DOTween.ToAlpha(()=>color,x=>color = x,fadeValue,duration).From();
		}
		else
		{
			DOTween.ToAlpha(()=>color,x=>color = x,fadeValue,duration);
		}
	}
}
