// Stand-in for Unity's Material and Shader: a material keeps its shader and the float, colour and texture
// properties that are set on it (copied by new Material(material)); Shader.Find returns a shader of that name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        internal Shader(string name) { this.name = name; }

        public static Shader Find(string name) { return new Shader(name); }
    }

    public class Material : Object
    {
        [SerializeField] Shader _shader;
        [NonSerialized] Dictionary<string, float> _floats = new Dictionary<string, float>();
        [NonSerialized] Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        [NonSerialized] Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        /// <summary>A blank placeholder with the default sprite shader.</summary>
        internal Material() : this(Shader.Find("Sprites/Default")) { }

        public Material(Shader shader) { _shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            _shader = source._shader;
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
        }

        public Shader shader { get { return _shader; } set { _shader = value; } }

        public void SetFloat(string name, float value) { _floats[name] = value; }
        public void SetColor(string name, Color value) { _colors[name] = value; }
        public Color GetColor(string name) { return _colors.TryGetValue(name, out Color v) ? v : new Color(0f, 0f, 0f, 0f); }
        public void SetTexture(string name, Texture value) { _textures[name] = value; }
    }
}
