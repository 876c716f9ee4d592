// Stand-in for the build-tools library: the support for each platform, found among the loaded
// assemblies. XboxOne and PS4 come only from their plug-in assemblies.
using System;
using System.Linq;
using Unity.IL2CPP.Building.BuildDescriptions;
using Unity.IL2CPP.Building.ToolChains;
using Unity.IL2CPP.Common;

namespace Unity.IL2CPP.Building.Platforms
{
    public abstract class PlatformSupport
    {
        private readonly Type _runtimePlatformType;
        private readonly string _dynamicLibraryExtension;
        private readonly bool _isMsvc;

        protected PlatformSupport(Type runtimePlatformType, string dynamicLibraryExtension, bool isMsvc = false)
        {
            _runtimePlatformType = runtimePlatformType;
            _dynamicLibraryExtension = dynamicLibraryExtension;
            _isMsvc = isMsvc;
        }

        /// <summary>
        /// Looks in this assembly and in the loaded assemblies whose name ends in Il2CppPlugin.
        /// </summary>
        public static PlatformSupport For(RuntimePlatform runtimePlatform)
        {
            var supports = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == typeof(PlatformSupport).Assembly || a.GetName().Name.EndsWith("Il2CppPlugin"))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(PlatformSupport)) && !t.IsAbstract)
                .Select(t => (PlatformSupport)Activator.CreateInstance(t));
            return supports.FirstOrDefault(s => s._runtimePlatformType == runtimePlatform.GetType())
                ?? throw new NotSupportedException($"No platform support is loaded for {runtimePlatform.Name}");
        }

        public CppToolChain MakeCppToolChain(BuildingOptions buildingOptions)
        {
            var platform = (RuntimePlatform)Activator.CreateInstance(_runtimePlatformType);
            return _isMsvc
                ? new MsvcToolChain(platform, buildingOptions.Architecture, _dynamicLibraryExtension)
                : new CppToolChain(platform, buildingOptions.Architecture, _dynamicLibraryExtension);
        }

        public ProgramBuildDescription PostProcessProgramBuildDescription(ProgramBuildDescription programBuildDescription)
        {
            return programBuildDescription;
        }
    }

    public class WindowsDesktopPlatformSupport : PlatformSupport
    {
        public WindowsDesktopPlatformSupport() : base(typeof(WindowsDesktopRuntimePlatform), ".dll", true) { }
    }

    public class WinRTPlatformSupport : PlatformSupport
    {
        public WinRTPlatformSupport() : base(typeof(WinRTRuntimePlatform), ".dll", true) { }
    }

    public class MacOSXPlatformSupport : PlatformSupport
    {
        public MacOSXPlatformSupport() : base(typeof(MacOSXRuntimePlatform), ".dylib") { }
    }

    public class iOSPlatformSupport : PlatformSupport
    {
        public iOSPlatformSupport() : base(typeof(iOSRuntimePlatform), ".dylib") { }
    }

    public class LinuxPlatformSupport : PlatformSupport
    {
        public LinuxPlatformSupport() : base(typeof(LinuxRuntimePlatform), ".so") { }
    }

    public class AndroidPlatformSupport : PlatformSupport
    {
        public AndroidPlatformSupport() : base(typeof(AndroidRuntimePlatform), ".so") { }
    }
}
