using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmevio.Common
{
	/// <summary>	Parses the options of a command line.	</summary>
	public class CommandLineParser
	{
		/// <summary>	An option of the command line, with its names and the value it was given.	</summary>
		public class Option
		{
			internal Option(string name, string description, bool hasValue, bool required)
			{
				Names = new List<string> { name };
				Description = description;
				HasValue = hasValue;
				Required = required;
			}

			public List<string> Names { get; private set; }

			public string Description { get; private set; }

			public bool HasValue { get; private set; }

			public bool Required { get; private set; }

			/// <summary>	True, if the option was given on the command line.	</summary>
			public bool isMatched { get; internal set; }

			/// <summary>	The value that follows the option on the command line.	</summary>
			public string Value { get; internal set; }

			public Option AddAlias(string alias)
			{
				Names.Add(alias);
				return this;
			}
		}

		private readonly List<Option> _options = new List<Option>();
		private readonly List<string> _matchedOptions = new List<string>();
		private Option _helpOption;

		/// <summary>	True, to throw on an option that is not known; else it is ignored.	</summary>
		public bool throwInvalidOptionsException = false;

		/// <summary>	Adds -h with its aliases -help -? /h /? /help; given, it prints every option with its description.	</summary>
		public Option AddHelpOption()
		{
			_helpOption = AddBoolSwitch("-h", "Shows this help.");
			foreach (var alias in new[] { "-help", "-?", "/h", "/?", "/help" })
				_helpOption.AddAlias(alias);
			return _helpOption;
		}

		public Option AddStringParameter(string name, string description, bool required)
		{
			var option = new Option(name, description, true, required);
			_options.Add(option);
			return option;
		}

		public Option AddBoolSwitch(string name, string description)
		{
			var option = new Option(name, description, false, false);
			_options.Add(option);
			return option;
		}

		/// <summary>	Parses the command line; its first element is the path of the program.	</summary>
		public void Parse(string[] args)
		{
			for (var i = 1; i < args.Length; i++)
			{
				var option = _options.FirstOrDefault(o => o.Names.Contains(args[i], StringComparer.OrdinalIgnoreCase));
				if (option == null)
				{
					if (throwInvalidOptionsException)
						throw new ArgumentException("Invalid option: " + args[i]);
					continue;
				}

				option.isMatched = true;
				_matchedOptions.Add(args[i]);
				if (option.HasValue && i + 1 < args.Length)
					option.Value = args[++i];
			}

			if (_helpOption != null && _helpOption.isMatched)
			{
				PrintHelp();
				return;
			}

			var missing = _options.FirstOrDefault(o => o.Required && !o.isMatched);
			if (missing != null)
				throw new ArgumentException("Missing option: " + missing.Names[0]);
		}

		/// <summary>	Returns the options as they were given on the command line.	</summary>
		public List<string> matchedOptions()
		{
			return _matchedOptions;
		}

		private void PrintHelp()
		{
			Console.WriteLine("Options:");
			foreach (var option in _options)
			{
				var names = string.Join(", ", option.Names) + (option.HasValue ? " <value>" : string.Empty);
				Console.WriteLine("  {0,-30} {1}{2}", names, option.Description, option.Required ? " (required)" : string.Empty);
			}
		}
	}
}
