// Stand-in for the PS4 plug-in of the build-tools library: clang, writing a .prx.
using Unity.IL2CPP.Common;

namespace Unity.IL2CPP.Building.Platforms
{
    public class PS4PlatformSupport : PlatformSupport
    {
        public PS4PlatformSupport() : base(typeof(PS4RuntimePlatform), ".prx") { }
    }
}
