/*
 * Console colour output and option-value parsing helpers. Every parse failure throws
 * OptionException naming the option and the bad value.
 */
using System;
using System.Text;

namespace Burst.Options
{
    public static class OptionUtil
    {
        public static void WriteColor(ConsoleColor color, Action write)
        {
            // The previous colour is restored in finally, even when write throws.
            var previousColor = Console.ForegroundColor;
            Console.ForegroundColor = color;
            try
            {
                write();
            }
            finally
            {
                Console.ForegroundColor = previousColor;
            }
        }

        /// <summary>
        /// Joins names with "|", e.g. an enum with A and B gives "A|B"; a non-enum type gives an
        /// empty string.
        /// </summary>
        public static string EnumToString<T>()
        {
            var builder = new StringBuilder();

            if (typeof(T).IsEnum)
            {
                var names = Enum.GetNames(typeof(T));
                for (var index = 0; index < names.Length; ++index)
                {
                    if (index > 0)
                    {
                        builder.Append("|");
                    }
                    builder.Append(names[index]);
                }
            }

            return builder.ToString();
        }

        public static string[] ParseSeparated(string name, string value, string separator)
        {
            if (value == null)
            {
                throw new OptionException(string.Format("Invalid value `null` for option `{0}`", name), name);
            }

            // Empty pieces are dropped, e.g. "a;;b" with ";" gives ["a", "b"], and "" gives an
            // empty array.
            return value.Split(new []{separator}, StringSplitOptions.RemoveEmptyEntries);
        }

        public static T ParseEnum<T>(string name, string value) where T : struct
        {
            if (value != null)
            {
                // '|' becomes ',' so that Enum.TryParse combines names case-insensitively, e.g.
                // "ir|asm" parses to IR | Asm; numeric strings are accepted as well.
                if (value.IndexOf('|') >= 0)
                {
                    value = value.Replace('|', ',');
                }

                T enumValue;
                if (Enum.TryParse(value, true, out enumValue))
                {
                    return enumValue;
                }
            }
            // A null value also ends up here.
            throw new OptionException(string.Format("Invalid value `{0}` for option `{1}`", value, name), name);
        }

        public static bool ParseBool(string name, string value)
        {
            bool v;
            // TryParse fails on null, so null input throws OptionException rather than
            // ArgumentNullException.
            if (!bool.TryParse(value, out v)) throw new OptionException(string.Format("Invalid value `{0}` for option `{1}`", value, name), name);
            return v;
        }
        public static uint ParseUInt32(string name, string value)
        {
            uint v;
            // Negative numbers and values above uint.MaxValue fail TryParse and throw.
            if (!uint.TryParse(value, out v)) throw new OptionException(string.Format("Invalid value `{0}` for option `{1}`", value, name), name);
            return v;
        }

        public static int ParseInt32(string name, string value)
        {
            int v;
            if (!int.TryParse(value, out v)) throw new OptionException(string.Format("Invalid value `{0}` for option `{1}`", value, name), name);
            return v;
        }


    }
}
