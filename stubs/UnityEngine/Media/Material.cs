// Stand-in for the Unity engine's Material and Shader: placeholders that keep the shader, queue and the properties set on them by name.
using System.Collections.Generic;

namespace UnityEngine
{
    // Every shader name is found: Find hands out one placeholder per name.
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Unity's Find gives null for a name it does not know; here any such name gets a new
        /// placeholder, which is kept for the next call.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!sShaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                sShaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalColor(string propertyName, Color color) { }
    }

    public class Material : Object
    {
        private Dictionary<string, float> mFloats = new Dictionary<string, float>();
        private Dictionary<string, Vector4> mVectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Color> mColors = new Dictionary<string, Color>();
        private Dictionary<string, Matrix4x4> mMatrices = new Dictionary<string, Matrix4x4>();
        private Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
        private int mRenderQueue = -1;
        private int mOwnerId; // instance id of the object whose property tables these are; a clone (Instantiate) copies them on first use

        public Material(Shader shader)
        {
            mOwnerId = GetInstanceID();
            this.shader = shader;
        }

        public Material(Material source)
        {
            CopyFrom(source);
        }

        // Takes the shader's name from the source text: Shader "Hidden/Name" { ... }
        public Material(string contents)
        {
            mOwnerId = GetInstanceID();
            int start = contents.IndexOf('"');
            int end = start < 0 ? -1 : contents.IndexOf('"', start + 1);
            shader = new Shader();
            shader.name = end > start ? contents.Substring(start + 1, end - start - 1) : "";
        }

        public Shader shader { get; set; }

        // -1 means the shader's queue; the placeholder shader's queue is Geometry (2000).
        public int renderQueue
        {
            get { return mRenderQueue < 0 ? 2000 : mRenderQueue; }
            set { mRenderQueue = value; }
        }

        public Color color
        {
            get { Color c; return Props().mColors.TryGetValue("_Color", out c) ? c : Color.white; }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public bool HasProperty(string propertyName)
        {
            // Only properties set on this material count here, so a fresh material answers false
            // even for "_Color"; Unity asks the shader, and GetFloat there gives the shader's
            // default, not 0.
            Props();
            return mFloats.ContainsKey(propertyName) || mVectors.ContainsKey(propertyName) || mColors.ContainsKey(propertyName)
                || mMatrices.ContainsKey(propertyName) || mTextures.ContainsKey(propertyName);
        }

        public void SetFloat(string propertyName, float value) { Props().mFloats[propertyName] = value; }
        public void SetVector(string propertyName, Vector4 vector) { Props().mVectors[propertyName] = vector; }
        public void SetColor(string propertyName, Color color) { Props().mColors[propertyName] = color; }
        public void SetMatrix(string propertyName, Matrix4x4 matrix) { Props().mMatrices[propertyName] = matrix; }
        public void SetTexture(string propertyName, Texture texture) { Props().mTextures[propertyName] = texture; }

        public float GetFloat(string propertyName)
        {
            float value;
            return Props().mFloats.TryGetValue(propertyName, out value) ? value : 0f;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture texture;
            return Props().mTextures.TryGetValue(propertyName, out texture) ? texture : null;
        }

        /// <summary>
        /// Always true, with nothing bound; Unity returns false when the pass cannot be used.
        /// </summary>
        public bool SetPass(int pass) { return true; }

        private Material Props()
        {
            if (mOwnerId != GetInstanceID())
                CopyFrom(this);
            return this;
        }

        // Gives this material its own copies of the source's shader, queue, name and properties.
        internal void CopyFrom(Material source)
        {
            name = source.name;
            shader = source.shader;
            mRenderQueue = source.mRenderQueue;
            mFloats = new Dictionary<string, float>(source.mFloats);
            mVectors = new Dictionary<string, Vector4>(source.mVectors);
            mColors = new Dictionary<string, Color>(source.mColors);
            mMatrices = new Dictionary<string, Matrix4x4>(source.mMatrices);
            mTextures = new Dictionary<string, Texture>(source.mTextures);
            mOwnerId = GetInstanceID();
        }
    }
}
