// Stand-in for the option attributes of the command-line parser library (1.9 API) as WaveEditor.Exporter.Console, WaveEditor.ProtoExporter.Console
// and WaveEditor declare their options: an option has a short and/or a long name, may be required and
// has a help text; the help option marks the method that returns the usage text.
using System;

namespace CommandLine
{
    /// <summary>
    /// Binds a property to a command-line option (<c>-s value</c>, <c>--long value</c>,
    /// <c>--long=value</c>; a bool property is a flag).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class OptionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionAttribute"/> class.
        /// </summary>
        /// <param name="shortName">The one-letter name, used after a single dash.</param>
        /// <param name="longName">The long name, used after two dashes.</param>
        public OptionAttribute(char shortName, string longName)
        {
            this.ShortName = shortName;
            this.LongName = longName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionAttribute"/> class with a long name only.
        /// </summary>
        /// <param name="longName">The long name, used after two dashes.</param>
        public OptionAttribute(string longName)
        {
            this.LongName = longName;
        }

        /// <summary>
        /// Gets the one-letter name, or null.
        /// </summary>
        public char? ShortName { get; private set; }

        /// <summary>
        /// Gets the long name, or null.
        /// </summary>
        public string LongName { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether parsing fails when the option is missing.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets the text shown for the option in the help screen.
        /// </summary>
        public string HelpText { get; set; }
    }

    /// <summary>
    /// Marks the method (returning string, no parameters) that gives the usage text; the parser
    /// prints it for <c>--help</c> and when the arguments are wrong.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class HelpOptionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpOptionAttribute"/> class.
        /// </summary>
        public HelpOptionAttribute()
        {
            this.LongName = "help";
            this.HelpText = "Display this help screen.";
        }

        /// <summary>
        /// Gets or sets the long name of the help option.
        /// </summary>
        public string LongName { get; set; }

        /// <summary>
        /// Gets or sets the text shown for the help option.
        /// </summary>
        public string HelpText { get; set; }
    }
}
