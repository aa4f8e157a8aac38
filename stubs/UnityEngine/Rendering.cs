// Stand-in for the game engine's cameras, renderers, text, animation, GUI and audio. Nothing is
// drawn or heard: renderers and sources hold their data, cameras do real projections, and clips
// have a length. Plain C#, written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Depth = 3
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool isOrthoGraphic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public CameraClearFlags clearFlags;

        /// <summary>
        /// The first enabled camera tagged MainCamera on an active object.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects)
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy)
                        continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled)
                        return cam;
                }
                return null;
            }
        }

        private static float Aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// Half the height of the view at the given distance in front of the camera.
        /// </summary>
        private float HalfHeight(float distance)
        {
            return isOrthoGraphic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeight(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfHeight * Aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeight(local.z);
            return new Vector3(local.x / (2f * halfHeight * Aspect) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = new Vector3(position.x / Screen.width, position.y / Screen.height, nearClipPlane);
            Vector3 onNearPlane = ViewportToWorldPoint(viewport);
            if (isOrthoGraphic)
                return new Ray(onNearPlane, transform.forward);
            // For a perspective camera the ray starts at the camera's position here, unlike Unity,
            // whose ray starts on the near clip plane; the direction is the same.
            return new Ray(transform.position, onNearPlane - transform.position);
        }
    }

    public class Sprite : Object
    {
        private readonly Vector2 spriteSize;

        public Sprite(Vector2 size)
        {
            spriteSize = size;
        }

        public Bounds bounds { get { return new Bounds(Vector3.zero, spriteSize); } }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool enabled = true;
        public int sortingOrder;

        public Bounds bounds
        {
            get
            {
                Bounds local = sprite != null ? sprite.bounds : new Bounds();
                return local.Transformed(transform.position, transform.rotation, transform.lossyScale);
            }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material() { }

        public Material(Material source)
        {
            color = source.color;
            name = source.name;
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
        [SerializeField]
        private Material[] sharedMaterials = new Material[0];
        private Material[] ownMaterials;

        /// <summary>
        /// Reading the materials gives this renderer its own copies of them.
        /// </summary>
        public Material[] materials
        {
            get
            {
                if (ownMaterials == null)
                    ownMaterials = Array.ConvertAll(sharedMaterials, m => new Material(m));
                return ownMaterials;
            }
            set
            {
                sharedMaterials = value;
                ownMaterials = null;
            }
        }

        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { materials = new[] { value }; }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
                return local.Transformed(transform.position, transform.rotation, transform.lossyScale);
            }
        }
    }

    public enum FontStyle
    {
        Normal,
        Italic = 2
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public FontStyle fontStyle;
        public float characterSize = 1f;
    }

    public class ParticleSystem : Component { }

    public class AnimationClip : Object { }

    public class Animation : Behaviour
    {
        public AnimationClip clip;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop here, unlike Unity, where it turns false when a clip
        /// that does not loop ends; Play also returns nothing here, while Unity's returns whether
        /// it started.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    [Serializable]
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>
        /// The labels drawn in the last OnGUI pass, for the host to show.
        /// </summary>
        internal static readonly List<string> labels = new List<string>();

        public static void Label(Rect position, string text, GUIStyle style) { labels.Add(text); }
    }

    /// <summary>
    /// Editor drawing: nothing to draw here.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class AudioClip : Object
    {
        private readonly float clipLength;

        public AudioClip(string name, float length)
        {
            this.name = name;
            clipLength = length;
        }

        public float length { get { return clipLength; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f;
        private float endTime = -1f;
        private bool playing;

        /// <summary>
        /// True until the clip's length has passed since Play, or until Stop when it loops.
        /// </summary>
        public bool isPlaying { get { return playing && (loop || Engine.unscaledTime < endTime); } }

        /// <summary>
        /// The end time ignores pitch here, so a clip at pitch 2 still counts as playing for its
        /// full length, unlike Unity, where it ends in half the time.
        /// </summary>
        public void Play()
        {
            playing = clip != null;
            endTime = clip != null ? Engine.unscaledTime + clip.length : -1f;
        }

        /// <summary>
        /// Plays nothing and ignores oneShot here, unlike Unity, which plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }

        public void Stop() { playing = false; }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }
}
