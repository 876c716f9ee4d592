/*
 * Checks OptionUtil's parsers and console helpers. Valid text parses case-insensitively for enums
 * and bools, "|" combines flag values, uint keeps values above int's range, and separated lists
 * drop their empty parts. Every parser turns a bad or null value into an OptionException that
 * carries the option name and quotes it in backticks in the message. EnumToString and WriteColor's
 * color restore are checked last.
 */
using System;
using Burst.Backend;
using Burst.Compiler.IL;
using Burst.Options;
using Xunit;

namespace Burst.Tests
{
    public class OptionUtilTests
    {
        [Fact]
        public void ParsesValidValues()
        {
            Assert.Equal(TargetPlatform.IOS, OptionUtil.ParseEnum<TargetPlatform>("platform", "ios"));
            Assert.Equal(NativeDumpFlags.IL | NativeDumpFlags.Asm, OptionUtil.ParseEnum<NativeDumpFlags>("dump", "IL|Asm"));
            Assert.True(OptionUtil.ParseBool("verbose", "TRUE"));
            // 4000000000 is above int.MaxValue (2147483647) but below uint.MaxValue (4294967295).
            Assert.Equal(4000000000u, OptionUtil.ParseUInt32("size", "4000000000"));
            Assert.Equal(-7, OptionUtil.ParseInt32("level", "-7"));
            // "a,,b," splits into a, "", b and "", and the empty parts are dropped, leaving a and
            // b.
            Assert.Equal(new[] { "a", "b" }, OptionUtil.ParseSeparated("list", "a,,b,", ","));
        }

        [Fact]
        public void BadOrNullValuesThrowNamingTheOption()
        {
            var parsers = new Action<string>[]
            {
                value => OptionUtil.ParseEnum<TargetCpu>("option", value),
                value => OptionUtil.ParseBool("option", value),
                value => OptionUtil.ParseUInt32("option", value),
                value => OptionUtil.ParseInt32("option", value),
            };
            foreach (var parse in parsers)
            {
                // "-1.5" is wrong for all four parsers: it is not a TargetCpu name, not a bool,
                // negative for uint and fractional for int. Null stands for an absent value.
                foreach (var value in new[] { "-1.5", null })
                {
                    var error = Assert.Throws<OptionException>(() => parse(value));
                    Assert.Equal("option", error.OptionName);
                    Assert.Contains("`option`", error.Message);
                }
            }
            // A null list is rejected the same way, with the option name kept.
            Assert.Equal("list", Assert.Throws<OptionException>(() => OptionUtil.ParseSeparated("list", null, ",")).OptionName);
        }

        [Fact]
        public void EnumToStringJoinsTheNamesAndIsEmptyForOtherTypes()
        {
            Assert.Equal("Windows|MacOS|Linux|UWP|XboxOne|PS4|Android|IOS", OptionUtil.EnumToString<TargetPlatform>());
            // int is not an enum, so there are no names to join and the result is empty.
            Assert.Equal("", OptionUtil.EnumToString<int>());
        }

        [Fact]
        public void WriteColorRestoresThePreviousColorWhenTheActionThrows()
        {
            // Starting from Gray lets the test see both the switch to Red inside the action and
            // the return to Gray after the action throws.
            Console.ForegroundColor = ConsoleColor.Gray;
            var colorDuringWrite = ConsoleColor.Gray;

            Assert.Throws<InvalidOperationException>(() => OptionUtil.WriteColor(ConsoleColor.Red, () =>
            {
                colorDuringWrite = Console.ForegroundColor;
                throw new InvalidOperationException();
            }));

            Assert.Equal(ConsoleColor.Red, colorDuringWrite);
            Assert.Equal(ConsoleColor.Gray, Console.ForegroundColor);
        }
    }
}
