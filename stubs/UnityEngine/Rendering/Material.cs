// Engine stand-in for UnityEngine.Material: named shader properties (colours, floats, textures and the
// main texture's offset and scale) kept as plain values; nothing is drawn with them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Copied on write, so a clone made by Instantiate never shares its values with the original.
        Dictionary<string, Color> colors = new Dictionary<string, Color> { { "_Color", Color.white } };
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector4> textureTransforms = new Dictionary<string, Vector4>();

        // A blank placeholder (an asset named by the game).
        internal Material() { }

        /// <summary>
        /// Unity's Material(Material) constructor is public, but this stub's is internal, so only
        /// code in this assembly (such as the renderer's per-renderer copies) can call it. Game
        /// code cannot write new Material(source).
        /// </summary>
        internal Material(Material source)
        {
            name = source.name;
            colors = source.colors;
            floats = source.floats;
            textures = source.textures;
            textureTransforms = source.textureTransforms;
        }

        static Dictionary<string, T> With<T>(Dictionary<string, T> map, string key, T value)
        {
            var copy = new Dictionary<string, T>(map);
            copy[key] = value;
            return copy;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Vector2 mainTextureOffset
        {
            get { var t = TextureTransform("_MainTex"); return new Vector2(t.z, t.w); }
            set { var t = TextureTransform("_MainTex"); textureTransforms = With(textureTransforms, "_MainTex", new Vector4(t.x, t.y, value.x, value.y)); }
        }

        public Vector2 mainTextureScale
        {
            get { var t = TextureTransform("_MainTex"); return new Vector2(t.x, t.y); }
            set { var t = TextureTransform("_MainTex"); textureTransforms = With(textureTransforms, "_MainTex", new Vector4(value.x, value.y, t.z, t.w)); }
        }

        Vector4 TextureTransform(string property)
        {
            Vector4 t;
            return textureTransforms.TryGetValue(property, out t) ? t : new Vector4(1f, 1f, 0f, 0f);
        }

        Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : Color.clear; }
        void SetColor(string property, Color value) { colors = With(colors, property, value); }

        public float GetFloat(string property) { float f; return floats.TryGetValue(property, out f) ? f : 0f; }
        public void SetFloat(string property, float value) { floats = With(floats, property, value); }

        Texture GetTexture(string property) { Texture t; return textures.TryGetValue(property, out t) ? t : null; }
        void SetTexture(string property, Texture value) { textures = With(textures, property, value); }
    }
}
