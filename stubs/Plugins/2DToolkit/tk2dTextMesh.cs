// Stand-in for 2D Toolkit's tk2dTextMesh: a text view that holds its text and its two gradient colours and
// reports them back; nothing is drawn.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
    [SerializeField] string _text = "";
    [SerializeField] Color _color = Color.white;
    [SerializeField] Color _color2 = Color.white;

    public string text
    {
        get { return _text; }
        set { _text = value; }
    }

    /// <summary>
    /// Top colour of the text's gradient.
    /// </summary>
    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    /// <summary>
    /// Bottom colour of the text's gradient.
    /// </summary>
    public Color color2
    {
        get { return _color2; }
        set { _color2 = value; }
    }

    /// <summary>
    /// Builds the mesh from what was set. No mesh is built here: what is set is what the view reports,
    /// so there is nothing left to apply.
    /// </summary>
    public void Commit()
    {
    }
}
