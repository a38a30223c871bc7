// Stand-in for the Unity engine's renderer, audio, physics, UI and console parts, not rebuilt: each keeps
// the values that the game gives it; Graphics.Blit draws nothing and AudioSource.Play writes the clip's
// name to the console, as the speaker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        /// <summary>Where the last image effect of a frame draws; null is the screen.</summary>
        public RenderTexture targetTexture;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));
    }

    public class Shader : Object
    {
        /// <summary>Null when no .shader file of the build declares that name.</summary>
        public static Shader Find(string name) =>
            Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader").Any(f => File.ReadAllText(f).Contains($"Shader \"{name}\""))
                ? new Shader { name = name } : null;
    }

    public class Material : Object
    {
        public readonly Shader shader;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) => this.shader = shader;

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.GetValueOrDefault(name);
    }

    public class RenderTexture : Object
    {
        /// <summary>The material that the last blit into this texture went through; null for a copy.</summary>
        public Material material;
    }

    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat = null) => dest.material = mat;
    }

    public class Light : Component
    {
        public Color color;
    }

    public class MeshRenderer : Component
    {
        public Material[] materials;
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] points) => Array.Copy(points, positions, Math.Min(points.Length, positions.Length));

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Collider : Component
    {
    }

    public class CapsuleCollider : Collider
    {
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;

        public void Play() => Console.WriteLine("sound: " + clip?.name);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogErrorFormat(string format, params object[] args) => Console.WriteLine("error: " + string.Format(format, args));
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class SerializeField : Attribute
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public float fillAmount = 1;
    }
}
