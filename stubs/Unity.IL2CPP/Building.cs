// Stand-in for the build-tools library: the building options, and the program builder, which
// compiles each source file (C or LLVM bitcode) with clang and links the objects.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NiceIO;
using Unity.IL2CPP.Building.BuildDescriptions;
using Unity.IL2CPP.Building.ToolChains;
using Unity.IL2CPP.Common;

namespace Unity.IL2CPP.Building
{
    public enum BuildConfiguration
    {
        Release,
    }

    public class BuildingOptions
    {
        public BuildConfiguration Configuration { get; set; }

        public Architecture Architecture { get; set; }
    }

    public class CppProgramBuilder
    {
        private readonly CppToolChain _cppToolChain;
        private readonly ProgramBuildDescription _programBuildDescription;

        /// <summary>
        /// The three switches are taken as the caller gives them; the stand-in builds every file,
        /// quietly, each time.
        /// </summary>
        public CppProgramBuilder(CppToolChain cppToolChain, ProgramBuildDescription programBuildDescription, bool verbose, bool forceRebuild, bool treatWarningsAsErrors)
        {
            _cppToolChain = cppToolChain;
            _programBuildDescription = programBuildDescription;
        }

        /// <summary>
        /// Objects go to the description's cache directory, the library to its output file.
        /// </summary>
        public void Build()
        {
            var objectFiles = new List<NPath>();
            foreach (var instruction in _programBuildDescription.CppCompileInstructions)
            {
                var sourceFile = instruction.SourceFile.ToString();
                var objectFile = Path.Combine(_programBuildDescription.GlobalCacheDirectory.ToString(), Path.GetFileNameWithoutExtension(sourceFile) + ".o");
                var arguments = instruction.CompilerFlags.Concat(new[] { "-fPIC", "-c", sourceFile, "-o", objectFile });
                Shell.ExecuteAndCaptureOutput(new Shell.ExecuteArgs { Executable = "clang", Arguments = arguments.ToList() });
                objectFiles.Add(new NPath(objectFile));
            }

            var linkerInvocation = _cppToolChain.MakeLinkerInvocation(objectFiles, _programBuildDescription.OutputFile, Enumerable.Empty<NPath>(), Enumerable.Empty<NPath>(), Enumerable.Empty<string>(), _cppToolChain.CreateToolChainContext());
            Shell.ExecuteAndCaptureOutput(linkerInvocation.ExecuteArgs);
        }
    }
}
