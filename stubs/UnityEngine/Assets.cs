// Stand-in for Unity's assets and plain components: Camera, Sprite, Texture2D, Material, Renderer,
// Rigidbody, AudioClip, legacy GUITexture/GUIText and AssetBundle. Nothing is rendered or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public static Camera main
        {
            get
            {
                foreach (GameObject g in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = g.GetComponent<Camera>();
                    if (c && c.enabled) return c;
                }
                return null;
            }
        }
        /// <summary>Perspective projection: (0,0) bottom-left, (1,1) top-right, z the distance ahead.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2), aspect = (float)Screen.width / Screen.height;
            return new Vector3(p.x / (p.z * tan * aspect) * 0.5f + 0.5f, p.y / (p.z * tan) * 0.5f + 0.5f, p.z);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class Sprite : Object
    {
        public Vector2 pivot;
        public Rect rect = new Rect(0, 0, 1, 1);
    }
    public class Material : Object
    {
        public Texture mainTexture;
        public Material() { }
        public Material(Material source) { name = source.name; mainTexture = source.mainTexture; }
    }
    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        private Material[] instances;
        /// <summary>Like Unity, the first read makes instance copies named "... (Instance)".</summary>
        public Material[] materials
        {
            get
            {
                if (instances == null)
                    instances = Array.ConvertAll(sharedMaterials, m => new Material(m) { name = m.name + " (Instance)" });
                return instances;
            }
        }
    }
    public class Rigidbody : Component
    {
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
    }
    public class AudioClip : Object { }
    public class AudioSource : Behaviour { public void Play() { } }
    public class Font : Object { }
    public class GUILayer : Behaviour { }
    public class GUIElement : Behaviour { }
    public class GUITexture : GUIElement
    {
        public Texture texture;
        public Rect pixelInset;
    }
    public class GUIText : GUIElement, IScreenText
    {
        public string text = string.Empty;
        public Vector2 pixelOffset;
        string IScreenText.ScreenText { get { return text; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset;
    }
    /// <summary>Holds the named assets that a host or a test gives it.</summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public void Add(string assetName, Object asset) { assets[assetName] = asset; }
        public bool Contains(string assetName) { return assets.ContainsKey(assetName); }
        public Object Load(string assetName) { return assets.TryGetValue(assetName, out Object a) ? a : null; }
        /// <summary>
        /// The request is finished at once, since isDone is always true in these stubs, whereas
        /// Unity completes it later. A missing asset, or one of the wrong type, gives a null asset.
        /// </summary>
        public AssetBundleRequest LoadAsync(string assetName, Type type)
        {
            Object a = Load(assetName);
            return new AssetBundleRequest { asset = type.IsInstanceOfType(a) ? a : null };
        }
    }
}
