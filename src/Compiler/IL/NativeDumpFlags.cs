/*
 * Bit flags choosing which compiler outputs to dump; All (0xFF) covers all eight defined bits.
 */
using System;

namespace Burst.Compiler.IL
{
    [Flags]
    public enum NativeDumpFlags
    {
        None = 0,

        IL = 1 << 0,

        Backend = 1 << 1,

        IR = 1 << 2,

        IROptimized = 1 << 3,

        Asm = 1 << 4,
        
        Function = 1 << 5,

        Analysis = 1 << 6,

        IRPassAnalysis = 1 << 7,

        All = 0xFF,
    }
}
