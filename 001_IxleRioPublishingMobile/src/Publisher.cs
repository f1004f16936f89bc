/*
 * Drives one publication run. Publish checks its arguments, loads the layout and client data
 * through PressReaderAdapter, and hands both to the format-specific PublishInternal, which writes
 * to the caller's stream. Both phases are timed, and each is bracketed by progress events. Static
 * helpers fill localized legal text templates from the resources. The Serialize overloads turn XML
 * or text into bytes in the configured encoding.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Text;
using IxleRio.PressDisplay.ContentDelivery.Common;
using IxleRio.Publishing.Mobile.Resources;

namespace IxleRio.Publishing.Mobile
{
	public abstract class Publisher
	{
        /// <summary>
        /// These are the namespaces for the ePub package document, its Dublin Core metadata, the
        /// NCX table of contents and the container file, kept as instance fields for subclasses
        /// that build those parts.
        /// </summary>
        protected XNamespace _nsOPF = "http://www.idpf.org/2007/opf";
		protected XNamespace _nsDC = "http://purl.org/dc/elements/1.1/";
		protected XNamespace _nsNCX = "http://www.daisy.org/z3986/2005/ncx/";
		protected XNamespace _nsCNT = "urn:oasis:names:tc:opendocument:xmlns:container";

		protected Publisher(IPublisherSettings settings, PublicationFormat publicationFormat)
		{
			// A null settings argument falls back to SettingsManager.Load, so Settings is always
			// assigned before the debug dump below serializes it.
			Settings = settings ?? SettingsManager.Load();
			PublicationFormat = publicationFormat;

		    // This is checked first so the settings are serialized only when debug output would
		    // actually be written.
		    if (Log.IsDebugEnabled)
		    {
                Log.Debug("Publisher settings: " + Environment.NewLine + SettingsManager.Serialize(Settings));
		    }
		}

		public IPublisherSettings Settings { get; protected set; }

		public PublicationFormat PublicationFormat { get; protected set; }

		public void Publish(string sourceDirectoryPath, Stream outputStream, IDeviceProfileSettings deviceProfile)
		{
			if (sourceDirectoryPath == null)
				throw new ArgumentNullException("sourceDirectoryPath");

			if (outputStream == null)
				throw new ArgumentNullException("outputStream");

			if (deviceProfile == null)
				throw new ArgumentNullException("deviceProfile");

			// Events fire in the fixed order DataLoadStarted, DataLoadFinished, OutputStarted,
			// OutputFinished, each as 1 of 1. An exception from loading or from PublishInternal
			// ends the sequence before the next event.
			ReportProgress(ProgressEventType.DataLoadStarted);

			MobileLayoutInfo mobileLayoutInfo;
			ClientInfo clientInfo;

			using (new PerformanceTimer("External data load", typeof(Publisher)))
			{
				// The adapter receives this publisher and the device profile. Load fills both out
				// values, and PublishInternal consumes them below.
				var dataAggregator = new PressReaderAdapter(this, deviceProfile);

				// retrieve external data
				dataAggregator.Load(sourceDirectoryPath, out mobileLayoutInfo, out clientInfo);
			}

			ReportProgress(ProgressEventType.DataLoadFinished);

			// now build the publication
			ReportProgress(ProgressEventType.OutputStarted);

			using (new PerformanceTimer("Output generation", typeof(Publisher)))
			{
				// The subclass writes the publication into outputStream. This method does not
				// close the stream afterwards.
				PublishInternal(mobileLayoutInfo, clientInfo, outputStream, deviceProfile);
			}
            
			ReportProgress(ProgressEventType.OutputFinished);

			Log.InfoFormat("{0} created for {1}", PublicationFormat, mobileLayoutInfo);
		}

		/// <summary>
		/// The format name is looked up by the upper-cased enum name, so ePub gives the key
		/// Format_EPUB. It becomes argument 0 of the LegalNotice template, followed by service,
		/// full name and email as arguments 1 to 3. All lookups use the layout's culture.
		/// </summary>
		internal static string CreateLegalNotice(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo, PublicationFormat publicationFormat)
		{
			return string.Format(Resource.ResourceManager.GetString("LegalNotice", mobileLayoutInfo.CultureInfo),
			                     Resource.ResourceManager.GetString("Format_" + publicationFormat.ToString().ToUpper(), mobileLayoutInfo.CultureInfo),
								 clientInfo.Service,
			                     clientInfo.FullName,
			                     clientInfo.Email);
		}

		internal static string CreateLegalHeader(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo, PublicationFormat publicationFormat)
		{
			// The header template receives the publication name, issue date string, format name,
			// service and email as arguments 0 to 4.
			string formatString = Resource.ResourceManager.GetString("Format_" + publicationFormat.ToString().ToUpper(), mobileLayoutInfo.CultureInfo);

			return string.Format(Resource.ResourceManager.GetString("LegalHeader", mobileLayoutInfo.CultureInfo),
			                     mobileLayoutInfo.Name,
			                     mobileLayoutInfo.IssueDateString,
			                     formatString,
			                     clientInfo.Service,
			                     clientInfo.Email);
		}

		internal static string CreateShortLegalHeader(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo, PublicationFormat publicationFormat)
		{
			// Only the client's email fills the ShortLegalHeader template, as argument 0.
			return string.Format(Resource.ResourceManager.GetString("ShortLegalHeader", mobileLayoutInfo.CultureInfo), clientInfo.Email);
		}

		public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

		public event ProgressChangedEventHandler ProgressChanged;

		internal void ReportProgress(ProgressEventType progressEventType)
		{
			ReportProgress(progressEventType, 1, 1);
		}

		internal void ReportProgress(ProgressEventType progressEventType,
		                             int currentProgress,
		                             int maximumProgress)
		{
			// When nothing is subscribed, no event arguments are created and nothing is raised.
			if (ProgressChanged != null)
			{
				ProgressChanged(this, new ProgressChangedEventArgs(progressEventType, currentProgress, maximumProgress));
			}
		}

		protected log4net.ILog Log
		{
			// The logger is looked up for Publisher on every access, so subclasses log under the
			// Publisher name rather than their own type.
			get { return log4net.LogManager.GetLogger(typeof (Publisher)); }
		}

		protected byte[] Serialize(XDocument doc)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// Disposing the writer flushes its buffer into the memory stream before ToArray
				// runs. ToArray still works after the writer has closed the MemoryStream. The
				// bytes include any preamble the encoding emits.
				using (TextWriter tw = new StreamWriter(ms, Settings.Encoding))
				{
					doc.Save(tw, SaveOptions.None);
				}

				return ms.ToArray();
			}
		}

		protected byte[] Serialize(string text)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// This uses the same flush-then-copy order as the XDocument overload, so the whole
				// text is present in the returned bytes.
				using (TextWriter tw = new StreamWriter(ms, Settings.Encoding))
				{
					tw.Write(text);
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Each format implements this. It runs once per Publish, between the OutputStarted and
		/// OutputFinished events, with the data the adapter loaded.
		/// </summary>
		internal abstract void PublishInternal(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo, Stream outputStream, IDeviceProfileSettings deviceProfile);
	}
}
