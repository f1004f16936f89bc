/*
 * Entry point of the command-line publisher. Main builds an Arguments object from the command
 * line, loads publisher settings and the device profiles named by the config file, resolves the
 * device profile and output format, then hands the source directory and a new output file to an
 * EpubPublisher or MobiPublisher. Each outcome maps to one of the RET_ exit codes. The static
 * _output writer and _log logger are shared by all methods, and InitializeLogger must run before
 * anything logs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using IxleRio.Publishing.Mobile;

namespace IxleRio.Publishing.PressReaderUtility
{
	class PressReaderUtility
	{
		/// <summary>
		/// Process exit codes: -1 when nothing is published (no arguments, help, or the device
		/// listing), 0 after a successful publish, and 1–3 for the failure kinds.
		/// </summary>
		private const int RET_NO_OPERATION = -1;
		private const int RET_SUCCESS = 0;
		private const int RET_FATAL_ERROR = 1;
		private const int RET_INVALID_ARGUMENTS = 2;
		private const int RET_INVALID_CONFIGURATION = 3;


		/// <summary>
		/// All user-facing text goes through this writer, which defaults to the console.
		/// </summary>
		private static TextWriter _output = Console.Out;
		private static ILog _log;


		static int Main(string[] args)
		{
			// Runs outside the try so that the catch block below can always log; an exception
			// thrown here leaves Main unhandled.
			InitializeLogger();

			try
			{
				WriteTitle(_output);

				// * * *   PARSE ARGUMENTS   * * * //

				Arguments arguments = new Arguments(args);
				// With no arguments at all, only the title is printed; help is not shown.
				if (arguments.AreEmpty)
					return RET_NO_OPERATION;
				// Validity is checked before help, so a help request mixed with an unknown or
				// conflicting argument prints the report instead of the usage text.
				if (!arguments.AreValid)
				{
					_output.WriteLine(arguments.ValidationReport);
					_log.Error(arguments.ValidationReport);   // save the report in log file
					return RET_INVALID_ARGUMENTS;
				}
				if (arguments.ShowHelp)
				{
					WriteHelp(_output);
					return RET_NO_OPERATION;
				}

				// * * *   READ SETTINGS   * * * //

				IPublisherSettings settings;
				try
				{
					// The loaded settings get their DeviceProfiles replaced by those read from the
					// config file; an exception from either call returns 3.
					settings = SettingsManager.Load();
					settings.DeviceProfiles = SettingsManager.LoadDeviceProfiles(arguments.ConfigFilePath);
				}
				catch (Exception ex)
				{
					string msg = "Failed to read publisher settings. " + ex.Message;
					_log.Fatal(msg);
					_output.WriteLine(msg);
					return RET_INVALID_CONFIGURATION;
				}

				// The device listing needs the loaded profiles, so it is handled here, after
				// settings are read and before any profile or format is resolved.
				if (arguments.ShowDevices)
				{
					WriteCapabilities(_output, settings);
					return RET_NO_OPERATION;
				}

				IDeviceProfileSettings deviceProfile = settings.DeviceProfiles.Get(arguments.DeviceProfile);
				PublicationFormat format = arguments.PublicationFormat;
				// Unknown means no format switch was given, so the profile's first supported
				// format is the default; for example, a profile supporting [MOBI, ePub] with no
				// -epub or -mobi gets MOBI.
				if (format == PublicationFormat.Unknown)
					format = deviceProfile.SupportedFormats[0];     // first is default
				else if (!deviceProfile.SupportedFormats.Contains(arguments.PublicationFormat))
				{
					string msg = string.Format("{0} format is not supported by {1}.", arguments.PublicationFormat, deviceProfile.Name);
					_log.Error(msg);
					_output.WriteLine(msg);
					return RET_INVALID_ARGUMENTS;
				}

				// * * *   PUBLISH   * * * //

				_output.WriteLine("Generating {0} output for device profile '{1}'...", format, deviceProfile.Name);

				Publisher publisher;
				// Only ePub and MOBI have publishers; any other format returns 2 after the
				// "Generating" line has already been printed.
				switch (format)
				{
					case PublicationFormat.ePub:
						publisher = new EpubPublisher(settings);
						break;

					case PublicationFormat.MOBI:
						publisher = new MobiPublisher(settings);
						break;

					default:
						return RET_INVALID_ARGUMENTS;
				}

				// FileMode.Create overwrites an existing file; the using block closes the stream
				// even when Publish throws, and the outer catch then reports the failure.
				string outputFilePath = CreateOutputFilePath(arguments.OutputFilePath);
				using (Stream outputStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
				{
					publisher.Publish(arguments.SourceDirectoryPath, outputStream, deviceProfile);
				}

				_output.WriteLine();
				_output.WriteLine("Publishing completed successfully.");
				return RET_SUCCESS;
			}
			catch (Exception ex)
			{
				// Any exception not handled above, including file or publishing errors, ends here
				// with exit code 1; the full exception is logged with an empty message.
				_output.WriteLine();
				_output.WriteLine("!!! Publishing FAILED.");
				_output.WriteLine(ex.Message);

				_log.Error("", ex);
				return RET_FATAL_ERROR;
			}
		}

		/// <summary>
		/// Creates log4net.ILog instance.
		/// </summary>
		private static void InitializeLogger()
		{
			log4net.Config.XmlConfigurator.Configure();
			_log = log4net.LogManager.GetLogger(typeof(PressReaderUtility));
		}

		/// <summary>
		/// Creates directories for output file if the required directories do not exist. Returns path to output file;
		/// </summary>
		private static string CreateOutputFilePath(string outputPath)
		{
			// A relative path resolves against the current directory; for example, "out\a.epub"
			// run from C:\work becomes C:\work\out\a.epub, and C:\work\out is created if missing.
			outputPath = Path.GetFullPath(outputPath);
			string dir = Path.GetDirectoryName(outputPath);
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			return outputPath;
		}

		/// <summary>
		/// Writes title with application name, version, and Publisher library version.
		/// </summary>
		private static void WriteTitle(TextWriter writer)
		{
			writer.WriteLine();
			// assembly properties
			WriteAssemblyProperties(Assembly.GetExecutingAssembly(), writer);
			WriteAssemblyProperties(Assembly.GetAssembly(typeof(Publisher)), writer);
			writer.WriteLine();
		}

		/// <summary>
		/// Writes product name and version taken from assembly.
		/// </summary>
		private static void WriteAssemblyProperties(Assembly assembly, TextWriter writer)
		{
			// Obtain product name and version
			string product = assembly.FullName;
			string version = "<unknown>";
			// The title replaces the FullName fallback and the file version replaces "<unknown>";
			// if an attribute kind appears more than once, the last one read wins.
			object[] attributes = assembly.GetCustomAttributes(true);
			foreach (object attribute in attributes)
			{
				if (attribute is AssemblyTitleAttribute)
				{
					product = ((AssemblyTitleAttribute)attribute).Title;
				}
				else if (attribute is AssemblyFileVersionAttribute)
				{
					version = ((AssemblyFileVersionAttribute)attribute).Version;
				}
			}
			writer.WriteLine(product);
			writer.WriteLine("Version: " + version);
		}

		/// <summary>
		/// Writes help (e.g. in response to "-help" command line argument).
		/// </summary>
		private static void WriteHelp(TextWriter writer)
		{
			// The manifest module's file name is shown as the command to run in the usage line.
			string exeName = Assembly.GetExecutingAssembly().ManifestModule.Name;

			writer.WriteLine("Usage:");
			writer.WriteLine("    {0} [-epub | -mobi] -src:<source_directory> -device:<device_name> -out:<output_file> -config:<config_file>",
				exeName);
			writer.WriteLine();

			writer.WriteLine("Parameters:");

			writer.WriteLine("  -devices");
			writer.WriteLine("    Show the list of supported devices and formats and exit.");

			writer.WriteLine("  -epub, -mobi");
			writer.WriteLine("    Output format. If omitted, default format for the device is used (the first format specified for the device in the configuration file).");

			writer.WriteLine("  -dev or -device");
			writer.WriteLine("    Device profile. If omitted, default device is used (the first device in the configuration file).");

			writer.WriteLine("  -out or -output");
			writer.WriteLine("    Output file path. Optional when publishing from issue database. Must be specified when publishing from PressReader.");

			writer.WriteLine("  -src or -source");
			writer.WriteLine("    Source directory containing output from PressReader export. If specified, \"cid\", \"issuedate\" and \"issuever\" parameters are ignored.");

			writer.WriteLine("  -config");
			writer.WriteLine("    Path to device profile configuration file.");

			writer.WriteLine();
		}

		/// <summary>
		/// Writes the list of supported devices and formats into console.
		/// </summary>
		private static void WriteCapabilities(TextWriter writer, IPublisherSettings publisherSettings)
		{
			writer.WriteLine("Supported devices:");

			foreach (IDeviceProfileSettings profile in publisherSettings.DeviceProfiles.All)
			{
				StringBuilder sb = new StringBuilder();

				// Builds lines such as "Name (ePub, MOBI)": the leading ", " is trimmed and
				// parentheses are added, while a profile with no formats prints its name alone.
				if (profile.SupportedFormats.Count > 0)
				{
					foreach (PublicationFormat format in profile.SupportedFormats)
						sb.Append(", ").Append(format);

					sb.Remove(0, 2);
					sb.Insert(0, " (");
					sb.Append(")");
				}
				sb.Insert(0, profile.Name);
				writer.WriteLine("\t" + sb);
			}
		}
	}
}
