// Stand-in for Unity's renderers and their assets: they only hold values (colour, material, sprite) for the scripts
// and the text screen. Nothing is drawn; shaders are names.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material _material;

        // A renderer without a material gets a blank one on first read.
        public Material material
        {
            get => _material ??= new Material((Shader)null);
            set => _material = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "Material";
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
    }

    public class Shader : Object
    {
        // Every name finds a shader: there are no shader assets to miss.
        public static Shader Find(string name) => new Shader { name = name };
    }

    // Create one with new Sprite { name = "..." }.
    public class Sprite : Object
    {
    }
}
