// Stand-in for the parser of the command-line parser library (1.9 API) as WaveEditor.Exporter.Console, WaveEditor.ProtoExporter.Console and WaveEditor call
// it: Parser.Default.ParseArguments(args, options) fills the options object's [Option] properties
// from the arguments by reflection (strings, bools as flags, enums by name, other convertible
// types) and answers whether parsing succeeded. On --help or a mistake (unknown option, missing
// value, bad value, missing required option) it writes the [HelpOption] method's text to its help
// writer and answers false.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CommandLine
{
    /// <summary>
    /// Parses command-line arguments into an options object.
    /// </summary>
    public class Parser
    {
        private static readonly ConditionalWeakTable<object, List<string>> ErrorsByOptions = new ConditionalWeakTable<object, List<string>>();

        /// <summary>
        /// Gets the parser that writes its help to the standard error.
        /// </summary>
        public static Parser Default { get; } = new Parser() { HelpWriter = Console.Error };

        /// <summary>
        /// Gets or sets where the usage text is written when parsing stops; null writes nothing.
        /// </summary>
        public TextWriter HelpWriter { get; set; }

        /// <summary>
        /// Fills the options object from the arguments.
        /// </summary>
        /// <param name="args">The command-line arguments.</param>
        /// <param name="options">The object whose [Option] properties are set.</param>
        /// <returns>True when every argument parsed and every required option was given.</returns>
        public bool ParseArguments(string[] args, object options)
        {
            var errors = new List<string>();
            var given = new HashSet<PropertyInfo>();
            var properties = options.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(p => new { Property = p, Option = p.GetCustomAttribute<OptionAttribute>() })
                .Where(p => p.Option != null)
                .ToList();
            var helpMethod = GetHelpMethod(options);
            var helpOption = helpMethod?.GetCustomAttribute<HelpOptionAttribute>();
            bool helpRequested = false;

            for (int i = 0; i < args.Length; i++)
            {
                string argument = args[i];
                if (argument.StartsWith("--") && argument.Length > 2)
                {
                    string name = argument.Substring(2);
                    string value = null;
                    int equals = name.IndexOf('=');
                    if (equals >= 0)
                    {
                        value = name.Substring(equals + 1);
                        name = name.Substring(0, equals);
                    }

                    if (helpOption != null && name == helpOption.LongName)
                    {
                        helpRequested = true;
                        continue;
                    }

                    var match = properties.FirstOrDefault(p => p.Option.LongName == name);
                    if (match == null)
                    {
                        errors.Add($"Option '{name}' is unknown.");
                        continue;
                    }

                    if (value == null && !IsFlag(match.Property))
                    {
                        if (i + 1 >= args.Length)
                        {
                            errors.Add($"Option '{name}' needs a value.");
                            continue;
                        }

                        value = args[++i];
                    }

                    this.SetValue(options, match.Property, match.Option, value, errors, given);
                }
                else if (argument.StartsWith("-") && argument.Length > 1)
                {
                    // Short options may be grouped (-vh); the first one that takes a value takes
                    // the rest of the argument, or else the next argument.
                    for (int j = 1; j < argument.Length; j++)
                    {
                        char name = argument[j];
                        var match = properties.FirstOrDefault(p => p.Option.ShortName == name);
                        if (match == null)
                        {
                            errors.Add($"Option '{name}' is unknown.");
                            break;
                        }

                        if (IsFlag(match.Property))
                        {
                            this.SetValue(options, match.Property, match.Option, null, errors, given);
                            continue;
                        }

                        string value = argument.Substring(j + 1);
                        if (value.Length == 0)
                        {
                            if (i + 1 >= args.Length)
                            {
                                errors.Add($"Option '{name}' needs a value.");
                                break;
                            }

                            value = args[++i];
                        }

                        this.SetValue(options, match.Property, match.Option, value, errors, given);
                        break;
                    }
                }
            }

            foreach (var missing in properties.Where(p => p.Option.Required && !given.Contains(p.Property)))
            {
                errors.Add($"Required option '{OptionName(missing.Option)}' is missing.");
            }

            if (helpRequested)
            {
                errors.Clear();
            }

            ErrorsByOptions.Remove(options);
            ErrorsByOptions.Add(options, errors);

            if (!helpRequested && errors.Count == 0)
            {
                return true;
            }

            if (this.HelpWriter != null && helpMethod != null)
            {
                this.HelpWriter.Write(helpMethod.Invoke(options, null));
                this.HelpWriter.Flush();
            }

            return false;
        }

        /// <summary>
        /// Gets the mistakes found by the last parse into an options object.
        /// </summary>
        /// <param name="options">The options object.</param>
        /// <returns>The error messages; none when it has not been parsed.</returns>
        internal static IList<string> GetErrors(object options)
        {
            List<string> errors;
            return ErrorsByOptions.TryGetValue(options, out errors) ? errors : new List<string>();
        }

        /// <summary>
        /// Gets the method marked with <see cref="HelpOptionAttribute"/>.
        /// </summary>
        /// <param name="options">The options object.</param>
        /// <returns>The method, or null.</returns>
        internal static MethodInfo GetHelpMethod(object options)
        {
            return options.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null);
        }

        /// <summary>
        /// Gets the names of an option as the help and the errors show them, e.g. "t, platform".
        /// </summary>
        /// <param name="option">The option.</param>
        /// <returns>The names.</returns>
        internal static string OptionName(OptionAttribute option)
        {
            if (option.ShortName.HasValue && option.LongName != null)
            {
                return $"{option.ShortName}, {option.LongName}";
            }

            return option.LongName ?? option.ShortName.ToString();
        }

        private static bool IsFlag(PropertyInfo property)
        {
            return property.PropertyType == typeof(bool);
        }

        private void SetValue(object options, PropertyInfo property, OptionAttribute option, string value, List<string> errors, HashSet<PropertyInfo> given)
        {
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            try
            {
                object converted;
                if (type == typeof(bool))
                {
                    converted = value == null || bool.Parse(value);
                }
                else if (type.IsEnum)
                {
                    converted = Enum.Parse(type, value, true);
                    if (!Enum.IsDefined(type, converted))
                    {
                        throw new FormatException();
                    }
                }
                else
                {
                    converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }

                property.SetValue(options, converted);
                given.Add(property);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
            {
                errors.Add($"Option '{OptionName(option)}' has a bad value: '{value}'.");
            }
        }
    }
}
