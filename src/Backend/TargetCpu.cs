namespace Burst.Backend
{
    /// <summary>
    /// The CPU and instruction set to target. Auto picks the platform's default.
    /// </summary>
    public enum TargetCpu
    {
        Auto,

        X86_SSE2,

        X86_AVX2,

        X64_SSE2,

        X64_SSE42,

        X64_AVX,

        X64_AVX2,

        X64_AVX512,

        WASM32,

        ARMV7A_NEON32,

        ARMV8A_AARCH64,

        THUMB2_NEON32,
    }
}
