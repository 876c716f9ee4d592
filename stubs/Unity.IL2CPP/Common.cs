// Stand-in for the build-tools library: the runtime platforms and architectures, named by their types.
namespace Unity.IL2CPP.Common
{
    public abstract class RuntimePlatform
    {
        public string Name => GetType().Name.Replace(nameof(RuntimePlatform), "");
    }

    public class WindowsDesktopRuntimePlatform : RuntimePlatform { }
    public class MacOSXRuntimePlatform : RuntimePlatform { }
    public class LinuxRuntimePlatform : RuntimePlatform { }
    public class WinRTRuntimePlatform : RuntimePlatform { }
    public class XboxOneRuntimePlatform : RuntimePlatform { }
    public class PS4RuntimePlatform : RuntimePlatform { }
    public class AndroidRuntimePlatform : RuntimePlatform { }
    public class iOSRuntimePlatform : RuntimePlatform { }

    public abstract class Architecture
    {
        public string Name => GetType().Name.Replace(nameof(Architecture), "");
    }

    public class x86Architecture : Architecture { }
    public class x64Architecture : Architecture { }
    public class EmscriptenJavaScriptArchitecture : Architecture { }
    public class ARMv7Architecture : Architecture { }
    public class ARM64Architecture : Architecture { }
}
