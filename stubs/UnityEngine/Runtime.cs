// Stand-in for the rest of Unity's runtime the library touches: Application flags, Debug logging,
// SendMessageOptions, inspector attributes, renderers, particle systems and coroutine yields. Plain
// data holders; nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Settable here so that edit-mode paths can run outside the editor.
    /// </summary>
    public static class Application
    {
        public static bool isPlaying { get; set; } = true;
        public static bool isEditor { get; set; }
    }

    /// <summary>
    /// Writes to standard error, as Unity writes to its log rather than the console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float startWidth;
        public float endWidth;
        public float time;
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants,
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant;
            public float constantMin;
            public float constantMax;
        }

        public class MainModule
        {
            public int maxParticles;
            public MinMaxCurve startSpeed;
            public MinMaxCurve startSize;
            public MinMaxCurve gravityModifier;
        }

        public MainModule main { get; } = new MainModule();
    }

    public class WaitForFixedUpdate { }

    public class WaitForEndOfFrame { }

    public class WaitForSeconds
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }
}
