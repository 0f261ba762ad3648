/*
 * Stand-in for the FluentCommandLineParser library (namespace Fclp), which the package registry does
 * not serve: only long options "--name value" of type string or bool (a bool alone means true, or
 * takes true/false), with an error for an unknown option or a missing value.
 */
using System;
using System.Collections.Generic;

namespace Fclp
{
    public class FluentCommandLineParser
    {
        private readonly Dictionary<string, CommandLineOption> _options = new Dictionary<string, CommandLineOption>();

        public CommandLineOption<T> Setup<T>(string longOption)
        {
            var option = new CommandLineOption<T>();
            _options[longOption] = option;
            return option;
        }

        /// <summary>
        /// Calls each option's callback in turn and returns the errors met, none when all went well.
        /// </summary>
        public List<string> Parse(string[] args)
        {
            var errors = new List<string>();

            for (var i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--") || !_options.TryGetValue(args[i].Substring(2), out var option))
                {
                    errors.Add("Opzione sconosciuta: " + args[i]);
                    continue;
                }

                var next = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[i + 1] : null;
                if (option.IsBool && !bool.TryParse(next, out _))
                    next = null;
                else if (next == null)
                {
                    errors.Add("Valore mancante: " + args[i]);
                    continue;
                }
                else
                    i++;

                option.Apply(next ?? "true");
            }

            return errors;
        }
    }

    public abstract class CommandLineOption
    {
        internal abstract bool IsBool { get; }
        internal abstract void Apply(string value);
    }

    public class CommandLineOption<T> : CommandLineOption
    {
        private Action<T> _callback = v => { };

        internal override bool IsBool { get { return typeof(T) == typeof(bool); } }

        public CommandLineOption<T> Callback(Action<T> callback)
        {
            _callback = callback;
            return this;
        }

        internal override void Apply(string value)
        {
            _callback((T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
