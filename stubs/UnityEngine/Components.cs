// Stand-in for Unity's built-in components: camera and physics, animation, audio, meshes,
// materials and textures, the cursor and the canvas.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { SolidColor }

    // A perspective camera looking along +z at a screen of 1920x1080 pixels.
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public RenderTexture targetTexture;
        public bool orthographic;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public int cullingMask = -1;

        public static Camera main => PlayerLoop.objects.FirstOrDefault(o => o.activeInHierarchy && o.CompareTag("MainCamera"))?.GetComponent<Camera>();

        Vector3 Direction(Vector3 screen)
        {
            float perPixel = 2 * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2) / 1080;
            return new Vector3((screen.x - 960) * perPixel, (screen.y - 540) * perPixel, 1);
        }

        /// <summary>
        /// The camera's rotation is not used, unlike Unity, where rays turn with the camera;
        /// ScreenToWorldPoint likewise takes z as depth along +z.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, Direction(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + Direction(position) * position.z;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>
        /// Box rotation is ignored, and a ray starting inside a box hits it at distance 0, unlike
        /// Unity, which skips colliders that contain the ray's origin. The nearest hit is kept, as
        /// in Unity, since each box's test starts from the best distance found so far.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            foreach (BoxCollider box in PlayerLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<BoxCollider>()))
            {
                Vector3 scale = box.transform.localScale, center = box.transform.position + Vector3.Scale(box.center, scale), half = Vector3.Scale(box.size, scale) * 0.5f;
                float near = 0, far = hit.collider != null ? hit.distance : float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float t1 = (center[i] - half[i] - ray.origin[i]) / ray.direction[i], t2 = (center[i] + half[i] - ray.origin[i]) / ray.direction[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far) hit = new RaycastHit { collider = box, distance = near };
            }
            return hit.collider != null;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string state) => this.state = state;
        public bool IsName(string name) => name == state;
    }

    // States loop, but for the one-shot states the host lists with their lengths (the controller
    // asset's place): these return to the state before them when they end.
    public class Animator : Behaviour
    {
        public Dictionary<string, float> oneShotLengths = new Dictionary<string, float>();
        public string defaultState;
        string state = "", loopState = "";
        float transitionEnd, stateEnd = float.MaxValue;

        public void Play(string stateName) => CrossFade(stateName, 0);

        public void CrossFade(string stateName, float duration)
        {
            if (!oneShotLengths.ContainsKey(state)) loopState = state;
            state = stateName;
            transitionEnd = Time.time + duration;
            stateEnd = oneShotLengths.TryGetValue(stateName, out float length) ? Time.time + length : float.MaxValue;
            Console.WriteLine($"[animator] {name}: {stateName}");
        }

        public bool IsInTransition(int layer) => Time.time < transitionEnd;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo(state);

        // The placeholder clips hold every bone at rest, written each frame as clips write their bones.
        void Update()
        {
            foreach (Transform bone in transform.children) bone.localRotation = Quaternion.identity;
            if (Time.time >= stateEnd) Play(loopState);
        }

        void OnEnable()
        {
            if (defaultState != null) Play(defaultState);
        }
    }

    public class AudioClip : Object
    {
        internal float[] data;
        internal int frequency;
        public float length => (float)data.Length / frequency;

        // Mono clips only.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, data = new float[lengthSamples], frequency = frequency };
        public bool SetData(float[] samples, int offsetSamples)
        {
            samples.CopyTo(data, offsetSamples);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        AudioClip playing;
        float startTime;

        public bool isPlaying => playing != null && Time.time - startTime < playing.length;

        public void Play()
        {
            playing = clip;
            startTime = Time.time;
            Console.WriteLine($"[audio] {name}: {clip?.name}");
        }

        public void GetOutputData(float[] samples, int channel)
        {
            float[] data = isPlaying ? playing.data : new float[0];
            int position = isPlaying ? (int)((Time.time - startTime) * playing.frequency) : 0;
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = position + i < data.Length ? data[position + i] * volume : 0;
            }
        }
    }

    public class Mesh : Object
    {
        public string[] blendShapeNames = new string[0];
        public int GetBlendShapeIndex(string blendShapeName) => Array.IndexOf(blendShapeNames, blendShapeName);
    }

    public class SkinnedMeshRenderer : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
        public float GetBlendShapeWeight(int index) => weights.GetValueOrDefault(index);
    }

    public class MeshRenderer : Component { }

    public class Material : Object
    {
        public readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public void SetTexture(string property, Texture value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void SetColor(string property, Color value) => properties[property] = value;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public enum RenderTextureFormat { ARGB32 }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Depth and format are ignored, and Create allocates nothing but reports success, while
        /// Unity's creates the texture on the graphics device.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public bool Create() => true;
    }

    public static class LayerMask
    {
        // The project's layers, by index; the host adds its own after Unity's built-in ones.
        public static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int GetMask(params string[] layerNames) => layerNames.Select(n => layers.IndexOf(n)).Where(i => i >= 0).Sum(i => 1 << i);
    }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        static string shown = "default";

        /// <summary>
        /// The hotspot and mode are ignored and nothing on screen changes; only a change of texture
        /// name is printed.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            string cursor = texture ? texture.name : "default";
            if (cursor != shown) Console.WriteLine("[cursor] " + cursor);
            shown = cursor;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }
}
