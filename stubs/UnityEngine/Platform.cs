// Stand-in for Unity's QualitySettings, SystemInfo, Resolution, FullScreenMode, RuntimePlatform, TextAsset and
// AOT.MonoPInvokeCallbackAttribute. SystemInfo reports this machine, with no graphics device (the real engine is not
// available here).
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13,
        LinuxEditor = 16, PS4 = 25, Switch = 32, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class QualitySettings
    {
        private static readonly string[] _names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static string[] names => (string[])_names.Clone();
        /// <summary>
        /// The level here is fixed at the last of the six names, 5 ("Ultra"); in Unity it is the
        /// level in use, which the project's settings or SetQualityLevel choose.
        /// </summary>
        public static int GetQualityLevel() => _names.Length - 1;
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
    }

    public static class SystemInfo
    {
        public static bool supportsComputeShaders => false;
        public static bool supportsAsyncGPUReadback => false;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        /// <summary>
        /// Unity reports the processor's model name; this stub gives only the process architecture
        /// and the core count.
        /// </summary>
        public static string processorType => RuntimeInformation.ProcessArchitecture + " (" + Environment.ProcessorCount + " cores)";
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        // 0 = unknown, as Unity reports without a graphics device.
        public static int graphicsMemorySize => 0;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text ?? ""; }
        internal TextAsset() : this("") { }
        public override string ToString() => text;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
