/*
 * Reads the target platform and CPU from the first two arguments, and on a missing or unknown one
 * prints the error in red with a usage line and returns 1. Otherwise it makes an AotLinker that
 * also searches stubs/plugins for platform support, names the output from the third argument plus
 * the platform's library extension, links the remaining arguments into it and returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Burst.Backend;
using Burst.Compiler.IL.Aot;
using Burst.Options;

namespace Burst.Example
{
    /// <summary>
    /// Links object files into a shared library: PLATFORM CPU OUTPUT OBJECT...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            TargetPlatform platform;
            TargetCpu cpu;
            try
            {
                // A missing argument comes through as null, which the parser also rejects with an
                // OptionException, so fewer than two arguments land in the usage branch.
                platform = OptionUtil.ParseEnum<TargetPlatform>("platform", args.ElementAtOrDefault(0));
                cpu = OptionUtil.ParseEnum<TargetCpu>("cpu", args.ElementAtOrDefault(1));
            }
            catch (OptionException e)
            {
                OptionUtil.WriteColor(ConsoleColor.Red, () => Console.WriteLine(e.Message));
                Console.WriteLine($"usage: PLATFORM CPU OUTPUT OBJECT... with PLATFORM {OptionUtil.EnumToString<TargetPlatform>()} and CPU {OptionUtil.EnumToString<TargetCpu>()}");
                return 1;
            }

            var linker = new AotLinker(platform, cpu, new List<string> { "stubs/plugins" });
            // For example, OUTPUT "game" on Linux gives "game.so".
            var output = args[2] + linker.GetDynamicSharedLibraryExtension();
            linker.Link(args.Skip(3), output);
            Console.WriteLine($"Wrote {output}");
            return 0;
        }
    }
}
