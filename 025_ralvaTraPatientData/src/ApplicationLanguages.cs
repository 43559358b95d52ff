/*
 * Keeps the list of available UI languages and the selected one in a file named "languages" under
 * the local application data folder, and shares one lazily loaded instance through Current. On
 * first access, a missing file sends control to _Create, which builds the defaults, picks one by
 * the thread culture and saves them. An existing file goes through _Load, which deserializes it
 * and retries on failure. Save and _Load share one static lock, so reads and writes in this
 * process do not interleave. ApplySelectedLanguage copies the selected culture onto the current
 * thread's UI culture, loading first if needed.
 */
namespace ralvaTra.Patient.Data
{
	using Toolbox.Utils;
	using System;
	using System.IO;
	using System.Runtime.Serialization;
	using System.ServiceModel;
	using System.Linq;
	using System.Threading;
	using log4net;

	[DataContract]
	public class ApplicationLanguages
	{
		/// <summary>
		/// Shared by _Load and Save so that a read and a write of the languages file in this
		/// process never overlap.
		/// </summary>
		private static readonly Object _fileLock = new Object();
		private static ILog _logger = LogManager.GetLogger(typeof(ApplicationLanguages));
		private static string _languagesPath = Path.Combine(CommonPaths.LocalAppData, "languages");
		/// <summary>
		/// Set on the first read of Current and reused after that; nothing in this class clears or
		/// reloads it.
		/// </summary>
		private static ApplicationLanguages _instance;
		public static ApplicationLanguages Current
		{
			get
			{
				if(_instance == null)
				{
					_instance = _Load();
				}

				return _instance;
			}
		}

		[DataMember]
		public ApplicationLanguage[] Languages { get; set; }
		[DataMember]
		public ApplicationLanguage SelectedLanguage { get; set; }

		private static ApplicationLanguages _Load()
		{
			// A missing file is treated as a first run: defaults are created and written, not just
			// returned.
			if(!File.Exists(_languagesPath))
			{
				return _Create();
			}

			var success = false;
			var i = 0;
			Exception ex = null;
			// Up to 10 attempts, 500 ms apart, give a file held by another process about 5 seconds
			// to become readable; the last exception is kept for the warning below.
			while (!success && i < 10)
			{
				try
				{
					lock (_fileLock)
					{
						using (var fs = File.OpenRead(_languagesPath))
						{
							var bytes = new Byte[fs.Length];
							fs.Read(bytes, 0, bytes.Length);
							var langs = Tools.DataContractDeserialize<ApplicationLanguages>(bytes);
							success = true;
							return langs;
						}
					}
				}
				catch (Exception e)
				{
					ex = e;
					i++;
					System.Threading.Thread.Sleep(500);
				}
			}
			// After every attempt fails, an in-memory list holding only LCID 1033 is returned and
			// not saved, so the unreadable file is left as it is.
			_logger.Warn("Unable to load language configuration. Using English.", ex);
			var defLanguage = new ApplicationLanguage(1033);

			return new ApplicationLanguages
				{
					Languages = new [] { defLanguage },
					SelectedLanguage = defLanguage
				};
		}

		private static ApplicationLanguages _Create()
		{
			var langs =
				new ApplicationLanguages
					{
						Languages = new ApplicationLanguage[]
							{
								new ApplicationLanguage(1033),
								new ApplicationLanguage(2052) // Chinese Simplified
							}
					};
			// With a thread culture of LCID 2052 the second entry is selected; with any LCID other
			// than 1033 or 2052 the First call below falls back to 1033.
			var currentlang = langs.Languages.FirstOrDefault(l => l.LCID == Thread.CurrentThread.CurrentCulture.LCID);
			if(currentlang == null)
			{
				currentlang = langs.Languages.First(l => l.LCID == 1033);
			}

			langs.SelectedLanguage = currentlang;
			
			// Writing at once means the next start finds the file and takes the _Load path.
			langs.Save();

			return langs;
		}

		public void Save()
		{
			try
			{
				lock(_fileLock)
				{
					// FileMode.Create truncates an existing file; Flush(true) asks the operating
					// system to write through to disk before the lock is released.
					using (var fs = new FileStream(_languagesPath, FileMode.Create, FileAccess.Write))
					{
						var bytes = Tools.DataContractSerialize<ApplicationLanguages>(this);
						fs.Position = 0;
						fs.SetLength(bytes.Length);
						fs.Write(bytes, 0, bytes.Length);
						fs.Flush(true);
					}
				}
			}
			catch (Exception e)
			{
				// Failures are only logged, so callers cannot tell that nothing was written.
				_logger.Error("Unable to save language configuration: ", e);
			}
		}

		public static void ApplySelectedLanguage()
		{
			Thread.CurrentThread.CurrentUICulture = Current.SelectedLanguage.Culture;
		}
	}
}
