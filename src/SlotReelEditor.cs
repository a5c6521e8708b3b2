/*
 * Scrolls a column of symbols down every frame and moves any symbol that passes beyond either end
 * to the other end, giving an endless reel. Start works out the spacing and the two bounds that
 * Update then uses.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlotReelEditor : MonoBehaviour {

	public List<SymbolAnimation> _symbols;

	private Vector3 _cycleSymbolPosBottom;
	private Vector3 _cycleSymbolPosTop;

	private float _symbolDistance;

	private void Start () {
		_symbolDistance = _symbols[0].transform.position.y - _symbols[1].transform.position.y;
		_cycleSymbolPosBottom = _symbols[_symbols.Count-1].transform.position;
		_cycleSymbolPosBottom.y -= _symbolDistance;
		
		_cycleSymbolPosTop = _symbols[0].transform.position;
		_cycleSymbolPosTop.y += _symbolDistance;

	}

	private void Update () {
		for(int i = 0; i < _symbols.Count; ++i) {
			SymbolAnimation s = _symbols[i];

			Vector3 p = s._t.localPosition;
			p.y += -5f;
			s._t.localPosition = p;

			if(s.transform.position.y < _cycleSymbolPosBottom.y) {
				// With five symbols two units apart, a symbol moves up ten units, which puts it
				// back inside the column.
				s.transform.Translate(0f, _symbolDistance * _symbols.Count, 0f);
			}
			
			if(s.transform.position.y > _cycleSymbolPosTop.y) {
				s.transform.Translate(0f, -1f * _symbolDistance * _symbols.Count, 0f);
			}
		}
	}
}
