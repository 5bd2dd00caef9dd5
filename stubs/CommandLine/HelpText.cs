// Stand-in for the help screen of the command-line parser library (1.9 API) as WaveEditor.Exporter.Console and WaveEditor.ProtoExporter.Console build
// it in their [HelpOption] methods: HelpText.AutoBuild lists the program's name and version and
// each [Option] with its names and help text; DefaultParsingErrorsHandler adds the mistakes the
// last parse found.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    /// <summary>
    /// Called by <see cref="HelpText.AutoBuild"/> so that the mistakes of the last parse are added.
    /// </summary>
    /// <param name="current">The help text being built.</param>
    public delegate void HandleParsingErrorsDelegate(HelpText current);

    /// <summary>
    /// The usage text of a program.
    /// </summary>
    public class HelpText
    {
        private readonly List<string> preOptionsLines = new List<string>();
        private readonly List<string> optionLines = new List<string>();

        /// <summary>
        /// Gets or sets the first line (program name and version).
        /// </summary>
        public string Heading { get; set; }

        /// <summary>
        /// Gets or sets the copyright line.
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// Builds the help text of an options object from its attributes.
        /// </summary>
        /// <param name="options">The options object.</param>
        /// <param name="onError">Called to add the mistakes of the last parse, or null.</param>
        /// <param name="addEnumValues">Whether an enum option lists its values.</param>
        /// <returns>The help text.</returns>
        public static HelpText AutoBuild(object options, HandleParsingErrorsDelegate onError, bool addEnumValues = true)
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? options.GetType().Assembly;
            var help = new HelpText()
            {
                Heading = $"{assembly.GetName().Name} {assembly.GetName().Version}",
                Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright,
            };

            onError?.Invoke(help);
            help.AddOptions(options, addEnumValues);
            return help;
        }

        /// <summary>
        /// Adds the mistakes that the last parse into the options object found.
        /// </summary>
        /// <param name="options">The options object.</param>
        /// <param name="current">The help text.</param>
        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            var errors = Parser.GetErrors(options);
            if (errors.Count > 0)
            {
                current.AddPreOptionsLine(string.Empty);
                current.AddPreOptionsLine("ERROR(S):");
                foreach (var error in errors)
                {
                    current.AddPreOptionsLine("  " + error);
                }
            }
        }

        /// <summary>
        /// Adds a line shown before the options.
        /// </summary>
        /// <param name="line">The line.</param>
        public void AddPreOptionsLine(string line)
        {
            this.preOptionsLines.Add(line);
        }

        /// <summary>
        /// Adds a line for each option of the options object and one for the help option.
        /// </summary>
        /// <param name="options">The options object.</param>
        /// <param name="addEnumValues">Whether an enum option lists its values.</param>
        public void AddOptions(object options, bool addEnumValues = true)
        {
            var rows = new List<KeyValuePair<string, string>>();
            foreach (var property in options.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var option = property.GetCustomAttribute<OptionAttribute>();
                if (option == null)
                {
                    continue;
                }

                string names = option.ShortName.HasValue ? "-" + option.ShortName : string.Empty;
                if (option.LongName != null)
                {
                    names += (names.Length > 0 ? ", " : string.Empty) + "--" + option.LongName;
                }

                string text = (option.Required ? "Required. " : string.Empty) + option.HelpText;
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (addEnumValues && type.IsEnum)
                {
                    text += " (values: " + string.Join(", ", Enum.GetNames(type)) + ")";
                }

                rows.Add(new KeyValuePair<string, string>(names, text));
            }

            var help = Parser.GetHelpMethod(options)?.GetCustomAttribute<HelpOptionAttribute>();
            if (help != null)
            {
                rows.Add(new KeyValuePair<string, string>("--" + help.LongName, help.HelpText));
            }

            int width = rows.Count > 0 ? rows.Max(r => r.Key.Length) : 0;
            foreach (var row in rows)
            {
                this.optionLines.Add(("  " + row.Key.PadRight(width) + "    " + row.Value).TrimEnd());
            }
        }

        /// <summary>
        /// Gets the whole text.
        /// </summary>
        /// <returns>The text.</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(this.Heading))
            {
                builder.AppendLine(this.Heading);
            }

            if (!string.IsNullOrEmpty(this.Copyright))
            {
                builder.AppendLine(this.Copyright);
            }

            foreach (var line in this.preOptionsLines)
            {
                builder.AppendLine(line);
            }

            builder.AppendLine();
            foreach (var line in this.optionLines)
            {
                builder.AppendLine(line);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts the help text to its text.
        /// </summary>
        /// <param name="helpText">The help text.</param>
        public static implicit operator string(HelpText helpText)
        {
            return helpText.ToString();
        }
    }
}
