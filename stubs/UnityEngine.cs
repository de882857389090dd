/*
 * Plain stand-in for the Unity engine (namespace UnityEngine): only the members the mod and the
 * host's part call. A GameObject holds components and a transform tree; textures know only their
 * size, which ImageConversion reads from a PNG's header. Nothing is rendered.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a null reference gives false here, while Unity also gives false for an object that
        /// has been destroyed.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return (object)obj != null;
        }

        // Takes a destroyed GameObject out of its parent.
        public static void Destroy(Object obj)
        {
            // Any other object, a component included, is left untouched, and a GameObject stays
            // usable. Unity destroys the object itself.
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
                gameObject.transform.SetParent(null);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public bool activeSelf = true;
        public Transform transform;

        public GameObject(string name = null)
        {
            this.name = name;
            // Every GameObject starts with a RectTransform here, where Unity gives a plain
            // Transform.
            transform = Attach(new RectTransform());
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return Attach(new T());
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.attachedTo = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
                if (component is T)
                    return (T)component;
            return null;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        internal GameObject attachedTo;

        // A component made with new rather than AddComponent gets a GameObject of its own.
        public GameObject gameObject
        {
            get
            {
                if (attachedTo == null)
                    new GameObject(GetType().Name).Attach(this);
                return attachedTo;
            }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// Local position, rotation and scale are kept. Unity's one-argument SetParent keeps the
        /// world position and changes the local values.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Animator : MonoBehaviour
    {
        public float speed = 1f;

        public void StopPlayback()
        {
            // Unity's StopPlayback ends recorder playback mode and leaves speed alone; here it
            // sets speed to 0.
            speed = 0f;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero
        {
            get { return new Vector2(0f, 0f); }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static Vector3 one
        {
            get { return new Vector3(1f, 1f, 1f); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public override string ToString()
        {
            return $"({x}, {y}, {z})";
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity
        {
            get { return new Quaternion { w = 1f }; }
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f); }
        }

        public static Color black
        {
            get { return new Color(0f, 0f, 0f); }
        }

        public static Color red
        {
            get { return new Color(1f, 0f, 0f); }
        }

        public override string ToString()
        {
            return $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
        }
    }

    public enum TextAnchor { LowerRight }
    public enum TextureFormat { RGBA32 }
    public enum RenderTextureFormat { Default }
    public enum RenderTextureReadWrite { Linear }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        // No pixels are kept: the texture already has the size it reads into.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // Depth, format and read-write arguments are ignored, and each call makes a new
            // texture, while Unity pools them.
            return new RenderTexture { width = width, height = height };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        // Nothing is drawn: the target already has the asked size.
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public static class ImageConversion
    {
        // Reads the size from a PNG's IHDR chunk; any other data is refused.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Unity also loads JPG data and the pixels themselves; here only width and height
            // change.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }

    public static class Application
    {
        // Set by the host to its data folder, which holds BaseMods.
        public static string dataPath;
    }

    public static class Time
    {
        // Set by the host before each fixed update.
        public static float deltaTime;
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            // max is returned only when it equals min, while Unity's float Range can return max.
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }
    }

    public static class Debug
    {
    }
}

namespace UnityEngine.UI
{
    public class MaskableGraphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public TextAnchor alignment;
        public int fontSize;
    }

    public class Outline : MonoBehaviour
    {
        /// <summary>
        /// Both start at zero here, while Unity's defaults are (1, -1) and half-transparent black.
        /// </summary>
        public Vector2 effectDistance;
        public Color effectColor;
    }
}
