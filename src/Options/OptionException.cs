using System;

namespace Burst.Options
{
    /// <summary>
    /// Thrown when an option's value is missing or invalid. Keeps the name of the option.
    /// </summary>
    public class OptionException : Exception
    {
        public OptionException(string message, string optionName) : base(message)
        {
            OptionName = optionName;
        }

        public string OptionName { get; }
    }
}
