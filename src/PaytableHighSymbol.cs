/*
 * Fills two text boxes with a symbol's uppercased name and its description.
 */
using UnityEngine;

public class PaytableHighSymbol : MonoBehaviour
{
	public tk2dSprite _symbol;
	public TextBoxProxy _title;
	public TextBoxProxy _desc;
	
	public void LoadSymbol(Symbol symbol)
	{
		_title.text = symbol._name.ToUpper();
		_desc.text = symbol._desc;
	}
}
