using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxleRio.Publishing.Mobile;

namespace IxleRio.Publishing.PressReaderUtility
{
	/// <summary>
	/// Parser and validator of command line arguments
	/// </summary>
	class Arguments
	{
		#region Private members

		private string _validationReport;

		#endregion


		#region Properties

		/// <summary>
		/// Device profile from the list of supported profiles.
		/// </summary>
		public string DeviceProfile { get; protected set; }

		/// <summary>
		/// Path to the source directory having PressReader output (issue) files.
		/// </summary>
		public string SourceDirectoryPath { get; protected set; }

		/// <summary>
		/// Path to the target output file.
		/// </summary>
		public string OutputFilePath { get; protected set; }

		/// <summary>
		/// Path to the configuration file containing list of devices.
		/// </summary>
		public string ConfigFilePath { get; protected set; }
		
		/// <summary>
		/// Format of output file.
		/// </summary>
		public PublicationFormat PublicationFormat { get; protected set; }

		/// <summary>
		/// Shows if help is requested.
		/// </summary>
		public bool ShowHelp { get; protected set; }

		/// <summary>
		/// Shows if the list of devices is requested.
		/// </summary>
		public bool ShowDevices { get; protected set; }

		/// <summary>
		/// Shows if no arguments specified.
		/// </summary>
		public bool AreEmpty { get; private set; }


		#endregion


		#region Public interface

		/// <summary>
		/// Parses and validates passed arguments. As a result, corresponding fields are filled in,
		/// and ValidationReport property contains validation report.
		/// </summary>
		public Arguments(string[] args)
		{
			if (args.Length > 0)
				ParseAndValidate(args);
			else
				AreEmpty = true;
		}

		/// <summary>
		/// Shows if arguments are valid and no validation issues detected.
		/// </summary>
		public bool AreValid
		{
			get { return _validationReport == null; }
		}

		/// <summary>
		/// Gets validation report.
		/// </summary>
		public string ValidationReport
		{
			get { return _validationReport == null ? "Arguments are valid." : _validationReport; }
		}

		/// <summary>
		/// Returns parsed and validated values of arguments as a string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (PublicationFormat != PublicationFormat.Unknown)
				sb.Append(", format: ").Append(PublicationFormat);
			if (!string.IsNullOrEmpty(SourceDirectoryPath))
				sb.Append(", source path: ").Append(SourceDirectoryPath);
			if (!string.IsNullOrEmpty(DeviceProfile))
				sb.Append(", device profile: ").Append(DeviceProfile);
			if (!string.IsNullOrEmpty(OutputFilePath))
				sb.Append(", output file path: ").Append(OutputFilePath);
			if (!string.IsNullOrEmpty(ConfigFilePath))
				sb.Append(", config file path: ").Append(ConfigFilePath);
			if (sb.Length > 0)
				sb.Remove(0, 2);
			else
				sb.Append("<no arguments>");
			return sb.ToString();
		}

		#endregion


		#region Parser

		/// <summary>
		/// Prefix symbol(s) used in arguments. E.g. in argument "-src", "-" is the prefix symbol.
		/// </summary>
		private static readonly char[] _argPrefixes = new char[] { '-', '/', '\\' };
		/// <summary>
		/// Construction symbol(s) used in arguments in format "-name:value" or "-name=value".
		/// </summary>
		private static readonly char[] _dictDividers = new char[] { ':', '=' };
		/// <summary>
		/// List of arguments indicating help request. All those keywords correspond to the same argument.
		/// </summary>
		private static readonly string[] _helpArgs = new string[] { "???" };

		/// <summary>
		/// Parses and validates arguments.
		/// </summary>
		private void ParseAndValidate(string[] args)
		{
			StringBuilder sb = new StringBuilder();

			List<string> invalidArgs, unnamedArgs;
			List<KeyValuePair<string, string>> namedArgs;
			Parse(args, out unnamedArgs, out namedArgs, out invalidArgs);
			InterpretUnnamedArguments(unnamedArgs, invalidArgs, sb);
			InterpretNamedArguments(namedArgs, invalidArgs, sb);

			// check for invalid arguments
			if (invalidArgs.Count > 0)
			{
				// insert erroneous arguments to the top
				sb.Insert(0, string.Format("Invalid argument{0}: {1}.{2}", invalidArgs.Count > 1 ? "s" : "", 
					string.Join(", ", invalidArgs.ToArray()), Environment.NewLine));
			}

			// validation should be ommitted if only help is requested
			if (sb.Length == 0 && !ShowHelp && !ShowDevices)
				Validate(sb);

			// store validation report if problems found
			if (sb.Length > 0)
				_validationReport = sb.ToString();
		}

		/// <summary>
		/// Extracts all parsable items from passed arguments.
		/// </summary>
		/// <param name="args">arguments to parse</param>
		/// <param name="unnamedArgs">values of arguments with no name (e.g. "epub" or "devices")</param>
		/// <param name="namedArgs">arguments with name in a form of "-name:value" or "-name=value"</param>
		/// <param name="invalidArgs">unparsable arguments or arguments containing nested ':' symbol</param>
		/// <returns>Returns true if all arguments were parsed.</returns>
		private bool Parse(string[] args, out List<string> unnamedArgs, out List<KeyValuePair<string, string>> namedArgs, out List<string> invalidArgs)
		{
			// initialize vars
			invalidArgs = new List<string>();
			unnamedArgs = new List<string>();
			namedArgs = new List<KeyValuePair<string, string>>();
			int dividerPos;

			foreach (string arg in args)
			{
				if (arg.Length > 1 && arg.IndexOfAny(_argPrefixes, 0, 1) == 0)
				{
					// arg starts with a valid prefix symbol
					dividerPos = arg.IndexOfAny(_dictDividers, 1);
					if (dividerPos < 0)
						// unnamed arg
						unnamedArgs.Add(arg.Substring(1));
					else if (dividerPos > 1 && dividerPos < arg.Length - 1)
						// named arg
						namedArgs.Add(new KeyValuePair<string, string>(arg.Substring(1, dividerPos - 1), arg.Substring(dividerPos + 1)));
					else
						// nested divider or missing either name or value
						invalidArgs.Add(arg);
				}
				else
					invalidArgs.Add(arg);
			}

			return invalidArgs.Count == 0;
		}

		/// <summary>
		/// Interprets unnamed arguments (e.g. "epub" or "devices").
		/// </summary>
		private void InterpretUnnamedArguments(List<string> unnamedArgs, List<string> invalidArgs, StringBuilder sb)
		{
			PublicationFormat format;
			foreach (string arg in unnamedArgs)
			{
				// 1. Try to interpret arg as output format
				try
				{
					format = (PublicationFormat)Enum.Parse(typeof(PublicationFormat), arg, true);
					if (format != PublicationFormat.Unknown)
					{
						if (PublicationFormat == PublicationFormat.Unknown)
							PublicationFormat = format;
						else if (PublicationFormat != format)
							sb.AppendLine(string.Format("Conflicting output formats: {0} and {1}.", PublicationFormat, format));
						continue;
					}
				}
				catch { }   // not an output format => continue

				if (AreEqual(arg, "devices"))
				{
					ShowDevices = true;
					continue;
				}

				// 2. Try to recognize arg as a request for help
				bool helpRequested = false;
				foreach (string helpArg in _helpArgs)
					if (AreEqual(arg, helpArg))
					{
						helpRequested = true;
						break;
					}
				if (helpRequested)
				{
					ShowHelp = true;
					continue;
				}

				// 3. Arg is unknown - report error
				invalidArgs.Add(arg);
			}
		}

		/// <summary>
		/// Interprets named arguments (e.g. "-src" or "-dev").
		/// </summary>
		private void InterpretNamedArguments(List<KeyValuePair<string, string>> namedArgs, List<string> invalidArgs, StringBuilder sb)
		{
			string name, value;
			foreach (KeyValuePair<string, string> namedArg in namedArgs)
			{
				name = namedArg.Key;
				value = namedArg.Value;
				if (AreEqual(name, "dev") || AreEqual(name, "device"))
				{
					if (DeviceProfile == null)
						DeviceProfile = value;
					else if (!AreEqual(DeviceProfile, value))
						sb.AppendLine(string.Format("Conflicting device profiles: '{0}' and '{1}'.", DeviceProfile, value));
				}
				else if (AreEqual(name, "src") || AreEqual(name, "source"))
				{
					if (SourceDirectoryPath == null)
						SourceDirectoryPath = value;
					else if (SourceDirectoryPath != value)
						sb.AppendLine(string.Format("Conflicting source directory paths: '{0}' and '{1}'.", SourceDirectoryPath, value));
				}
				else if (AreEqual(name, "out") || AreEqual(name, "output"))
				{
					if (OutputFilePath == null)
						OutputFilePath = value;
					else if (OutputFilePath != value)
						sb.AppendLine(string.Format("Conflicting output file paths: '{0}' and '{1}'.", OutputFilePath, value));
				}
				else if (AreEqual(name, "config"))
				{
					if (ConfigFilePath == null)
						ConfigFilePath = value;
					else if (ConfigFilePath != value)
						sb.AppendLine(string.Format("Conflicting configuration file paths: '{0}' and '{1}'.", ConfigFilePath, value));
				}
				else
					invalidArgs.Add(name);
			}
		}

		/// <summary>
		/// Checks all arguments for consistency, and also makes sure that all required arguments are parsed.
		/// Validation report is added to StringBuilder if something's wrong.
		/// </summary>
		private bool Validate(StringBuilder sb)
		{
			int originalLength = sb.Length;

			if (DeviceProfile == null)
				sb.AppendLine("Device profile is not specified.");

			if (SourceDirectoryPath == null)
				sb.AppendLine("Source directory path is not specified.");

			if (OutputFilePath == null)
				sb.AppendLine("Output file path is not specified.");

			if (ConfigFilePath == null)
				sb.AppendLine("Configuration file path is not specified.");

			return sb.Length == originalLength;
		}

		/// <summary>
		/// Compares argument names, ignores case.
		/// </summary>
		private bool AreEqual(string argName1, string argName2)
		{
			return String.Equals(argName1, argName2, StringComparison.InvariantCultureIgnoreCase);
		}

		#endregion
	}
}
