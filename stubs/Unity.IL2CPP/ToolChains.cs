// Stand-in for the build-tools library: a toolchain that drives clang, and one for the MSVC
// platforms, whose compiler and libraries are not on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NiceIO;
using Unity.IL2CPP.Common;

namespace Unity.IL2CPP.Building.ToolChains
{
    public class ToolChainContext { }

    public class LinkerInvocation
    {
        public Shell.ExecuteArgs ExecuteArgs { get; set; }
    }

    /// <summary>
    /// Builds with the clang on PATH, for whatever platform and architecture it is named for.
    /// </summary>
    public class CppToolChain
    {
        public CppToolChain(RuntimePlatform platform, Architecture architecture, string dynamicLibraryExtension)
        {
            Platform = platform;
            Architecture = architecture;
            DynamicLibraryExtension = dynamicLibraryExtension;
        }

        public RuntimePlatform Platform { get; }

        public Architecture Architecture { get; }

        public string DynamicLibraryExtension { get; }

        public virtual string GetToolchainInfoForOutput()
        {
            return $"clang for {Platform.Name} {Architecture.Name}";
        }

        public virtual bool CanBuildInCurrentEnvironment()
        {
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            return path.Split(Path.PathSeparator).Any(folder => File.Exists(Path.Combine(folder, "clang")));
        }

        public virtual string GetCannotBuildInCurrentEnvironmentErrorMessage()
        {
            return "clang was not found on PATH";
        }

        public ToolChainContext CreateToolChainContext()
        {
            return new ToolChainContext();
        }

        public LinkerInvocation MakeLinkerInvocation(IEnumerable<NPath> objectFiles, NPath outputFile, IEnumerable<NPath> staticLibraries, IEnumerable<NPath> dynamicLibraries, IEnumerable<string> linkerFlags, ToolChainContext toolChainContext)
        {
            var inputs = objectFiles.Concat(staticLibraries).Concat(dynamicLibraries).Select(x => x.ToString());
            var arguments = new[] { "-shared", "-o", outputFile.ToString() }.Concat(inputs).Concat(linkerFlags);
            return new LinkerInvocation { ExecuteArgs = new Shell.ExecuteArgs { Executable = "clang", Arguments = arguments.ToList() } };
        }
    }

    /// <summary>
    /// Windows, UWP and XboxOne build with MSVC, which with its libraries (msvcrt.lib) is not on
    /// this machine, so this toolchain never builds.
    /// </summary>
    public class MsvcToolChain : CppToolChain
    {
        public MsvcToolChain(RuntimePlatform platform, Architecture architecture, string dynamicLibraryExtension)
            : base(platform, architecture, dynamicLibraryExtension)
        {
        }

        public override string GetToolchainInfoForOutput()
        {
            return $"MSVC for {Platform.Name} {Architecture.Name}";
        }

        public override bool CanBuildInCurrentEnvironment()
        {
            return false;
        }

        public override string GetCannotBuildInCurrentEnvironmentErrorMessage()
        {
            return $"MSVC and its libraries (msvcrt.lib) for {Platform.Name} are not installed on this machine";
        }
    }
}
