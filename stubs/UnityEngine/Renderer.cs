// Stand-in for Unity's Renderer, SpriteRenderer, MeshRenderer and MeshFilter: they hold the sorting, materials,
// sprite, colour and mesh that the code sets and report them back; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool _enabled = true;
        [SerializeField] string _sortingLayerName = "Default";
        [SerializeField] int _sortingOrder;
        [SerializeField] Material[] _materials = new Material[0];

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public string sortingLayerName { get { return _sortingLayerName; } set { _sortingLayerName = value; } }
        public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
            }
        }

        /// <summary>A copy of the array, as in Unity: changing it changes nothing until it is set back.</summary>
        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite _sprite;
        [SerializeField] Color _color = Color.white;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public Color color { get { return _color; } set { _color = value; } }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh _sharedMesh;

        public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; } }

        /// <summary>The mesh; a blank one is made when there is none, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null) _sharedMesh = new Mesh();
                return _sharedMesh;
            }
            set { _sharedMesh = value; }
        }
    }
}
