// Stand-in for the Unity engine (UnityEngine): cameras, textures, sprites, materials, audio, the
// animator and WWW. The renderer is not rebuilt: a camera only fills its target texture with its
// background colour; audio only reports what plays.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneObjects())
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.tag == "MainCamera" && go.activeInHierarchy) return c;
                }
                return null;
            }
        }

        internal void Render()
        {
            if (targetTexture != null) targetTexture.Fill(backgroundColor);
        }
    }

    public enum TextureFormat { RGB24 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        internal Color[] pixels;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal void Fill(Color c)
        {
            for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// The format and mipChain arguments are ignored in this stub; in Unity they set the pixel
        /// layout and whether mipmap levels are made.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < rt.width && sy < rt.height && dx < width && dy < height)
                        pixels[dy * width + dx] = rt.pixels[sy * rt.width + sx];
                }
        }

        /// <summary>
        /// Does nothing in this stub, as the pixels already sit in managed memory; Unity uploads
        /// the changed pixels to the GPU here.
        /// </summary>
        public void Apply() { }

        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored in this stub, so the sprite always covers the whole
        /// texture, whereas Unity cuts the sprite from that rectangle and places it by the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, name = "sprite " + texture.width + "x" + texture.height };
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
        Material mat;

        public Material material
        {
            get { return mat ?? (mat = new Material()); }
            set { mat = value; }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log(string.Format("[audio] {0} plays {1} volume {2:0.###} pitch {3:0.###}{4}", name, clip == null ? "nothing" : clip.name, volume, pitch, loop ? " loop" : ""));
        }

        public void Stop()
        {
            if (isPlaying) Debug.Log("[audio] " + name + " stops");
            isPlaying = false;
        }

        public void Pause()
        {
            if (isPlaying) Debug.Log("[audio] " + name + " pauses");
            isPlaying = false;
        }
    }

    public struct AnimatorStateInfo { }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>
    /// One state per bool parameter: entered when it is set true, left when it is set false. The
    /// host attaches each state's behaviours, as an animator controller would.
    /// </summary>
    public class Animator : Behaviour, ITick
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] public readonly Dictionary<string, List<StateMachineBehaviour>> states = new Dictionary<string, List<StateMachineBehaviour>>();

        public void SetBool(string name, bool value)
        {
            bool old;
            bools.TryGetValue(name, out old);
            bools[name] = value;
            if (old == value) return;
            Debug.Log("[animator] " + this.name + " " + (value ? "enters " : "leaves ") + name);
            foreach (StateMachineBehaviour b in Behaviours(name))
            {
                if (value) b.OnStateEnter(this, new AnimatorStateInfo(), 0);
                else b.OnStateExit(this, new AnimatorStateInfo(), 0);
            }
        }

        List<StateMachineBehaviour> Behaviours(string state)
        {
            List<StateMachineBehaviour> list;
            return states.TryGetValue(state, out list) ? new List<StateMachineBehaviour>(list) : new List<StateMachineBehaviour>();
        }

        void ITick.Tick()
        {
            foreach (KeyValuePair<string, bool> p in new List<KeyValuePair<string, bool>>(bools))
                if (p.Value)
                    foreach (StateMachineBehaviour b in Behaviours(p.Key)) b.OnStateUpdate(this, new AnimatorStateInfo(), 0);
        }
    }

    /// <summary>An HTTP GET through HttpClient, which honours the standard proxy settings.</summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<byte[]> request;
        string failure;

        public WWW(string url)
        {
            Debug.Log("[www] GET " + url);
            request = client.GetByteArrayAsync(url);
        }

        public bool isDone { get { return request.IsCompleted; } }

        public string error
        {
            get
            {
                if (failure == null && request.IsFaulted) failure = request.Exception.GetBaseException().Message;
                return failure;
            }
        }

        byte[] bytes { get { return request.Result; } }

        // Decoded as UTF-8 with a leading byte-order mark kept as its character.
        public string data { get { return new UTF8Encoding(false).GetString(bytes); } }

        /// <summary>
        /// Only the image size is read from the header in this stub, and the texture gets blank
        /// pixels of that size; Unity decodes the image itself into the texture.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            byte[] b = bytes;
            if (b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                texture.Resize(BigEndian(b, 16), BigEndian(b, 20));
                return;
            }
            for (int i = 2; i + 9 < b.Length; i++)
                if (b[i] == 0xFF && (b[i + 1] == 0xC0 || b[i + 1] == 0xC2))
                {
                    texture.Resize((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                    return;
                }
        }

        static int BigEndian(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }
    }
}
