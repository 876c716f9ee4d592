// Stand-in for the XboxOne plug-in of the build-tools library: an MSVC platform, which cannot build here.
using Unity.IL2CPP.Common;

namespace Unity.IL2CPP.Building.Platforms
{
    public class XboxOnePlatformSupport : PlatformSupport
    {
        public XboxOnePlatformSupport() : base(typeof(XboxOneRuntimePlatform), ".dll", true) { }
    }
}
