/*
 * Links compiled object files into a native dynamic library for one target platform, using
 * IL2CPP's C++ toolchain support. The constructor picks a runtime platform and a CPU architecture,
 * builds a release toolchain from them, and records the library extension and any extra static
 * libraries. While the constructor runs, assemblies that cannot be found are looked up in the
 * plugin folders. Link then either compiles the single input through a program build description
 * (PS4, iOS) or calls the toolchain's linker directly. Afterwards it renames the output when the
 * platform's final extension differs from the toolchain's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Burst.Backend;
using Burst.Compiler.IL.Helpers;
using NiceIO;
using Unity.IL2CPP;
using Unity.IL2CPP.Building;
using Unity.IL2CPP.Building.BuildDescriptions;
using Unity.IL2CPP.Building.Platforms;
using Unity.IL2CPP.Building.ToolChains;
using Unity.IL2CPP.Common;
using RuntimePlatform = Unity.IL2CPP.Common.RuntimePlatform;

namespace Burst.Compiler.IL.Aot
{
    public class AotLinker
    {
        private readonly TargetPlatform _aotPlatform;
        private readonly CppToolChain _cppToolChain;
        /// <summary>
        /// Extra libraries passed to the direct linker call; msvcrt.lib is added for Windows, UWP
        /// and XboxOne and nothing for other platforms.
        /// </summary>
        private readonly List<string> _additionalStaticLibs;
        /// <summary>
        /// The toolchain's own dynamic library extension, which the linker output is first written
        /// with.
        /// </summary>
        private readonly string _extension;
        /// <summary>
        /// The extension callers see; it differs from _extension only where the platform sets
        /// ".bundle" (MacOS, iOS).
        /// </summary>
        private readonly string _finalExtension;
        private readonly PlatformSupport _platformSupport;
    
        public AotLinker(TargetPlatform aotPlatform, TargetCpu targetCpu, List<string> pluginFolders)
        {
            // The folders are copied before the resolve handler is subscribed, because the handler
            // reads them; later changes to the caller's list have no effect.
            PluginFolders = new List<string>(pluginFolders);
         
            // The handler only covers assembly loads made while the platform and toolchain are
            // built below.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
            try
            {           
                _aotPlatform = aotPlatform;
                _additionalStaticLibs = new List<string>();
                // Computed before the switch, so an unsupported platform with Auto CPU throws here
                // rather than in the switch default.
                var architecture = GetCpuArchitecture(aotPlatform, targetCpu);

                RuntimePlatform runtimePlatform;
                switch (aotPlatform)
                {
                    case TargetPlatform.Windows:
                        runtimePlatform = new WindowsDesktopRuntimePlatform();
                        _additionalStaticLibs.Add("msvcrt.lib");
                        break;
                    case TargetPlatform.MacOS:
                        runtimePlatform = new MacOSXRuntimePlatform();
                        _finalExtension = ".bundle";
                        break;
                    case TargetPlatform.Linux:
                        runtimePlatform = new LinuxRuntimePlatform();
                        break;
                    case TargetPlatform.UWP:
                        runtimePlatform = new WinRTRuntimePlatform();
                        _additionalStaticLibs.Add("msvcrt.lib");
                        break;
                    case TargetPlatform.XboxOne:
                        // Load XBoxOne support before XboxOneRuntimePlatform
                        Type.GetType("Unity.IL2CPP.Building.Platforms.XboxOnePlatformSupport, XboxOneIl2CppPlugin, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
                        runtimePlatform = new XboxOneRuntimePlatform();
                        _additionalStaticLibs.Add("msvcrt.lib");
                        break;
                    case TargetPlatform.PS4:
                        // The returned Type is discarded; the assembly-qualified name makes the
                        // runtime load the plugin assembly, through the plugin-folder handler if
                        // needed, before PS4RuntimePlatform is created.
                        Type.GetType("Unity.IL2CPP.Building.Platforms.PS4PlatformSupport, PS4Il2CppPlugin, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
                        runtimePlatform = new PS4RuntimePlatform();
                        // PS4 and iOS are the only platforms that set this, and they are the same
                        // two that Link sends through the single-file build path.
                        IsExpectingLLVMBitcodeInput = true;
                        break;
                    case TargetPlatform.Android:
                        runtimePlatform = new AndroidRuntimePlatform();
                        break;
                    case TargetPlatform.IOS:
                        runtimePlatform = new iOSRuntimePlatform();
                        _finalExtension = ".bundle";
                        IsExpectingLLVMBitcodeInput = true;
                        break;
                    default:
                        throw new NotSupportedException($"The platform `{aotPlatform}` is not supported");
                }

                _platformSupport = PlatformSupport.For(runtimePlatform);

                var buildingOptions = new BuildingOptions()
                {
                    Configuration = BuildConfiguration.Release,
                    Architecture = architecture
                };
                _cppToolChain = _platformSupport.MakeCppToolChain(buildingOptions);
                _extension = _cppToolChain.DynamicLibraryExtension;
                // For example, on MacOS _finalExtension stays ".bundle", while on Linux it falls
                // back to the toolchain extension, so the two fields are equal and Link skips the
                // rename.
                _finalExtension = _finalExtension ?? _extension;
            }
            finally
            {
                // Runs even when the switch or toolchain creation throws, so the handler never
                // outlives the constructor.
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainOnAssemblyResolve;            
            }
        }
        
        private Architecture GetCpuArchitecture(TargetPlatform aotPlatform, TargetCpu targetCpu)
        {
            // An explicit CPU always wins over the platform default, e.g. X86_AVX2 gives an x86
            // architecture even for a MacOS target.
            if (targetCpu != TargetCpu.Auto)
            {
                return TargetCpuToArchitecture(targetCpu);
            }
    
            // With Auto, desktop and console platforms default to x64, and Android and iOS default
            // to ARMv7.
            switch (aotPlatform)
            {
                case TargetPlatform.Windows:
                case TargetPlatform.MacOS:
                case TargetPlatform.Linux:
                case TargetPlatform.PS4:
                case TargetPlatform.XboxOne:
                case TargetPlatform.UWP:
                    return new x64Architecture();
                case TargetPlatform.Android:
                case TargetPlatform.IOS:
                    return new ARMv7Architecture();
                default:
                    throw new NotSupportedException($"The platform `{aotPlatform}` is not supported");
            }
        }

        private Architecture TargetCpuToArchitecture(TargetCpu targetCpu)
        {
            switch (targetCpu)
            {
                case TargetCpu.X86_SSE2:
                case TargetCpu.X86_AVX2:
                    return new x86Architecture();
                case TargetCpu.X64_SSE2:
                case TargetCpu.X64_SSE42:
                case TargetCpu.X64_AVX:
                case TargetCpu.X64_AVX2:
                case TargetCpu.X64_AVX512:
                    return new x64Architecture();
                case TargetCpu.WASM32:
                    return new EmscriptenJavaScriptArchitecture();
                case TargetCpu.ARMV7A_NEON32:
                case TargetCpu.THUMB2_NEON32:
                    return new ARMv7Architecture();
                case TargetCpu.ARMV8A_AARCH64:
                    return new ARM64Architecture();
                default:
                    throw new ArgumentException($"Unknown {nameof(targetCpu)}: {targetCpu}", nameof(targetCpu));
            }
        }

        private Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);
            // Folders are tried in list order and the first existing file is loaded.
            foreach (var pluginFolder in PluginFolders)
            { 
                var assemblyPath = Path.Combine(pluginFolder, name.Name + ".dll");
                if (File.Exists(assemblyPath))
                {
                    return Assembly.LoadFrom(assemblyPath);
                }
            }
            // Returning null lets the runtime report its usual load failure.
            return null;
        }

        public List<string> PluginFolders { get; }

        public bool IsExpectingLLVMBitcodeInput { get; }

        /// <summary>
        /// Returns the extension of the file Link finally leaves on disk, e.g. ".bundle" on MacOS
        /// and iOS.
        /// </summary>
        public string GetDynamicSharedLibraryExtension()
        {
            return _finalExtension;
        }

        public void Link(IEnumerable<string> objFiles, string outPath)
        {
            // Say the toolchain extension is ".so" and the final one ".bundle": "out.bundle" is
            // built as "out.so" and moved back at the end.
            if (_finalExtension != _extension)
            {
                outPath = Path.ChangeExtension(outPath, _extension);
            }

            Console.WriteLine($"Compiling for the platform `{_aotPlatform}` using the following toolchain : {_cppToolChain.GetToolchainInfoForOutput()}");
            
            // Fails before any build work when no suitable compiler toolchain exists on this
            // machine.
            if (!_cppToolChain.CanBuildInCurrentEnvironment())
            {
                throw new NotSupportedException("Burst compilation for standalone, is only supported with a suitable compiler tool chain. (" + _cppToolChain.GetCannotBuildInCurrentEnvironmentErrorMessage() + ").");
            }

            var toolChainContext = _cppToolChain.CreateToolChainContext();

            if (_aotPlatform == TargetPlatform.PS4 || _aotPlatform == TargetPlatform.IOS)
            {
                // Only the first object file is used as the source here; any further files are
                // ignored.
                var programDesc = new SingleFileSourceDescription(objFiles.FirstOrDefault(), outPath);

                var processedDesc = _platformSupport.PostProcessProgramBuildDescription(programDesc);

                try
                {
                    var builder = new CppProgramBuilder(_cppToolChain, processedDesc, false, true, false);
                    builder.Build();
                }
                finally
                {
                    // Runs after success or failure, removing the temporary cache directory that
                    // the description created.
                    DirectoryUtil.DeleteFolder(programDesc.GlobalCacheDirectory.ToString());
                }
            }
            else
            {
                var objects = objFiles.ToList();
                // All object files and the extra static libraries go into one linker command,
                // which is run as a shell process.
                Shell.ExecuteAndCaptureOutput(_cppToolChain.MakeLinkerInvocation(
                    objects.Select(x => new NPath(x)),
                    new NPath(outPath),
                    _additionalStaticLibs.Select(x => new NPath(x)),
                    Enumerable.Empty<NPath>(),
                    Enumerable.Empty<string>(),
                    toolChainContext).ExecuteArgs);
            }

            if (_finalExtension != _extension)
            {
                // Any existing file at the final path is deleted first, because File.Move does not
                // overwrite.
                var finalOutputPath = Path.ChangeExtension(outPath, _finalExtension);
                if (File.Exists(finalOutputPath))
                {
                    File.Delete(finalOutputPath);
                }
                File.Move(outPath, finalOutputPath);
            }
        }

        /// <summary>
        /// A build description holding one source file, with a fresh temporary cache directory for
        /// each instance, which Link deletes after the build.
        /// </summary>
        private class SingleFileSourceDescription : ProgramBuildDescription
        {
            /// <summary>
            /// The source file becomes the only compile instruction; its flags default to an empty
            /// sequence when none are given.
            /// </summary>
            public SingleFileSourceDescription(string sourceFile, string outputFile, IEnumerable<string> compilerFlags = null)
            {
                GlobalCacheDirectory = new NPath(DirectoryUtil.CreateTemporaryDirectory("burst-il2cpp-"));
                CppCompileInstructions = new List<CppCompilationInstruction>()
                {
                    new CppCompilationInstruction()
                    {
                        SourceFile = new NPath(sourceFile),
                        CompilerFlags = compilerFlags ?? Enumerable.Empty<string>()
                    }
                };
                _outputFile = new NPath(outputFile);
            }

            public override IEnumerable<CppCompilationInstruction> CppCompileInstructions { get; }

            public override NPath GlobalCacheDirectory { get; }
        }
    }
}
