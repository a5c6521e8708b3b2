// Stand-in for TextMeshPro's text components (TMPro.TMP_Text, TextMeshProUGUI for UI canvases, TextMeshPro for 3D
// text) and FontStyles: graphics that hold the text, with its rich-text tags, and how it is set; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string _text = "";
        [SerializeField] float _fontSize = 36f;
        [SerializeField] float _fontSizeMax = 72f;
        [SerializeField] FontStyles _fontStyle;
        [SerializeField] bool _enableWordWrapping = true;
        [SerializeField] Color32 _outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] float _outlineWidth;

        // Rich-text tags such as <sprite=0> or <#RRGGBB> are kept as written.
        public string text { get { return _text; } set { _text = value; } }
        public float fontSize { get { return _fontSize; } set { _fontSize = value; } }
        public float fontSizeMax { get { return _fontSizeMax; } set { _fontSizeMax = value; } }
        public FontStyles fontStyle { get { return _fontStyle; } set { _fontStyle = value; } }
        public bool enableWordWrapping { get { return _enableWordWrapping; } set { _enableWordWrapping = value; } }
        public Color32 outlineColor { get { return _outlineColor; } set { _outlineColor = value; } }
        public float outlineWidth { get { return _outlineWidth; } set { _outlineWidth = value; } }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
