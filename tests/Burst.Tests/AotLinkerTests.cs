/*
 * Tests AotLinker end to end with the clang on PATH. Each test compiles tiny C functions into its
 * own temporary folder and links them for one platform. It then checks the library extension, the
 * toolchain line that Link prints, or, by loading the result, that each function is exported.
 * xUnit makes a fresh instance per test, so every test gets a new folder, which Dispose deletes
 * with its contents. Platforms that build with MSVC, a PS4 linker without its plugin folder, and
 * out-of-range enum values are expected to throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Burst.Backend;
using Burst.Compiler.IL.Aot;
using Unity.IL2CPP;
using Xunit;

namespace Burst.Tests
{
    // Link prints its toolchain line to the console, which these tests read, so they stay in one
    // class and run one at a time.
    public class AotLinkerTests : IDisposable
    {
        /// <summary>
        /// Climbs five folders from the test build output, for example from
        /// tests/Burst.Tests/bin/Debug/&lt;framework&gt;/ up to the folder that holds stubs, where
        /// the PS4 and XboxOne plugin assemblies are looked for.
        /// </summary>
        private static readonly string PluginFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/plugins"));

        private readonly string _folder = Directory.CreateTempSubdirectory("burst-tests-").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes "int NAME(int a, int b) { return a + b; }" to NAME.c and compiles it with -fPIC
        /// to NAME.o, or with -emit-llvm to LLVM bitcode NAME.bc. A clang failure throws from Shell
        /// with its output. The doubled braces in the interpolated string produce the literal
        /// braces of the C body.
        /// </summary>
        private string Compile(string function, bool bitcode = false)
        {
            var source = Path.Combine(_folder, function + ".c");
            File.WriteAllText(source, $"int {function}(int a, int b) {{ return a + b; }}");
            var output = Path.ChangeExtension(source, bitcode ? ".bc" : ".o");
            var arguments = new List<string> { "-c", "-fPIC", source, "-o", output };
            if (bitcode)
            {
                arguments.Add("-emit-llvm");
            }
            Shell.ExecuteAndCaptureOutput(new Shell.ExecuteArgs { Executable = "clang", Arguments = arguments });
            return output;
        }

        /// <summary>
        /// Console.Out is put back in finally, so a throwing action does not leave later tests
        /// writing into this StringWriter. Everything written in the meantime is returned.
        /// </summary>
        private static string CaptureOutput(Action action)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        /// <summary>
        /// Loads the library into the test process and looks up each name. NativeLibrary.Load and
        /// GetExport throw when the file or a symbol cannot be found, which also fails the test.
        /// </summary>
        private static void AssertExports(string library, params string[] functions)
        {
            var handle = NativeLibrary.Load(library);
            foreach (var function in functions)
            {
                Assert.NotEqual(IntPtr.Zero, NativeLibrary.GetExport(handle, function));
            }
        }

        [Fact]
        public void LinuxLinksObjectsIntoSharedLibraryExportingEachFunction()
        {
            // With TargetCpu.Auto on Linux, the printed toolchain line names x64, as checked
            // below.
            var linker = new AotLinker(TargetPlatform.Linux, TargetCpu.Auto, new List<string>());
            var library = Path.Combine(_folder, "lib" + linker.GetDynamicSharedLibraryExtension());

            var output = CaptureOutput(() => linker.Link(new[] { Compile("add"), Compile("sub") }, library));

            Assert.Equal(".so", linker.GetDynamicSharedLibraryExtension());
            Assert.Contains("Linux x64", output);
            AssertExports(library, "add", "sub");
        }

        [Fact]
        public void MacOSRenamesTheDylibToBundleReplacingAnOlderOne()
        {
            var linker = new AotLinker(TargetPlatform.MacOS, TargetCpu.Auto, new List<string>());
            var bundle = Path.Combine(_folder, "lib.bundle");
            // A stale file already at the bundle path checks that Link overwrites it rather than
            // failing.
            File.WriteAllText(bundle, "older");

            linker.Link(new[] { Compile("add") }, bundle);

            Assert.Equal(".bundle", linker.GetDynamicSharedLibraryExtension());
            // The intermediate .dylib next to the bundle must be gone after the rename.
            Assert.False(File.Exists(Path.ChangeExtension(bundle, ".dylib")));
            AssertExports(bundle, "add");
        }

        [Fact]
        public void IOSBuildsBitcodeThroughTheProgramBuilderIntoBundle()
        {
            var linker = new AotLinker(TargetPlatform.IOS, TargetCpu.Auto, new List<string>());
            var bundle = Path.Combine(_folder, "lib.bundle");
            // Snapshot of the existing burst-il2cpp-* temp folders. Comparing it after Link shows
            // that the program builder's cache folder is removed again.
            var cacheFolders = Directory.GetDirectories(Path.GetTempPath(), "burst-il2cpp-*");

            linker.Link(new[] { Compile("add", bitcode: true) }, bundle);

            Assert.Equal(".bundle", linker.GetDynamicSharedLibraryExtension());
            AssertExports(bundle, "add");
            Assert.Equal(cacheFolders, Directory.GetDirectories(Path.GetTempPath(), "burst-il2cpp-*"));
        }

        [Fact]
        public void MsvcPlatformsStopWithTheToolchainsReason()
        {
            var windows = new AotLinker(TargetPlatform.Windows, TargetCpu.Auto, new List<string>());
            // Windows support is built in, while XboxOne support comes only from a plugin
            // assembly, so only the XboxOne linker gets the plugin folder.
            var xboxOne = new AotLinker(TargetPlatform.XboxOne, TargetCpu.Auto, new List<string> { PluginFolder });
            var objects = new[] { Compile("add") };

            foreach (var linker in new[] { windows, xboxOne })
            {
                // Both link attempts stop with a NotSupportedException whose message carries the
                // toolchain's reason, yet the extension is still known from the platform alone.
                var error = Assert.Throws<NotSupportedException>(() => linker.Link(objects, Path.Combine(_folder, "lib.dll")));
                Assert.Contains("msvcrt.lib", error.Message);
                Assert.Equal(".dll", linker.GetDynamicSharedLibraryExtension());
            }
        }

        [Fact]
        public void PS4LoadsItsPluginFromThePluginFoldersAndBuildsPrx()
        {
            // Without plugin folders, no PS4 support is found and the constructor already throws.
            Assert.Throws<NotSupportedException>(() => new AotLinker(TargetPlatform.PS4, TargetCpu.Auto, new List<string>()));

            var linker = new AotLinker(TargetPlatform.PS4, TargetCpu.Auto, new List<string> { PluginFolder });
            var library = Path.Combine(_folder, "lib" + linker.GetDynamicSharedLibraryExtension());
            // The object is compiled as bitcode, and the result must still load and export add.
            linker.Link(new[] { Compile("add", bitcode: true) }, library);

            Assert.Equal(".prx", linker.GetDynamicSharedLibraryExtension());
            AssertExports(library, "add");
        }

        [Fact]
        public void CpuIsExplicitOrThePlatformsDefault()
        {
            var android = new AotLinker(TargetPlatform.Android, TargetCpu.Auto, new List<string>());
            var explicitCpu = new AotLinker(TargetPlatform.Android, TargetCpu.X64_AVX2, new List<string>());
            var objects = new[] { Compile("add") };

            // Auto on Android picks ARMv7, while an explicit X64_AVX2 moves the same platform to
            // x64.
            Assert.Contains("Android ARMv7", CaptureOutput(() => android.Link(objects, Path.Combine(_folder, "arm.so"))));
            Assert.Contains("Android x64", CaptureOutput(() => explicitCpu.Link(objects, Path.Combine(_folder, "x64.so"))));
            // Out-of-range values: an unknown CPU gives ArgumentException and an unknown platform
            // gives NotSupportedException, both from the constructor.
            Assert.Throws<ArgumentException>(() => new AotLinker(TargetPlatform.Linux, (TargetCpu)99, new List<string>()));
            Assert.Throws<NotSupportedException>(() => new AotLinker((TargetPlatform)99, TargetCpu.X64_SSE2, new List<string>()));
        }
    }
}
