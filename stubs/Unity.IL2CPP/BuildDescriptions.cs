// Stand-in for the build-tools library: what a program is built from and where it goes.
using System.Collections.Generic;
using NiceIO;

namespace Unity.IL2CPP.Building.BuildDescriptions
{
    public class CppCompilationInstruction
    {
        public NPath SourceFile { get; set; }

        public IEnumerable<string> CompilerFlags { get; set; }
    }

    public abstract class ProgramBuildDescription
    {
        protected NPath _outputFile;

        public NPath OutputFile => _outputFile;

        public abstract IEnumerable<CppCompilationInstruction> CppCompileInstructions { get; }

        public abstract NPath GlobalCacheDirectory { get; }
    }
}
