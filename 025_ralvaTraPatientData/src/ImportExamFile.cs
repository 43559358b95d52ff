/*
 * Loads an exam file through an IExamInfoProvider created by reflection from an assembly name and
 * class name. It copies the patient, visit, exam, duration, channel count, video flag and the list
 * of non-empty files into read-only properties. The FileFormat overload runs that load and then
 * checks for a video file, so the check depends on FileList being filled first. Once created, the
 * provider is closed whether loading succeeds or fails, and any failure is logged and rethrown.
 */
using log4net;
using System.Linq;
using Toolbox.Utils;
using System.IO;

using ralvaTra.Patient.Extensions;
using System;

namespace ralvaTra.Patient.Data
{
	public class ImportExamFile
	{
		static log4net.ILog _logger = LogManager.GetLogger(typeof(ImportExamFile));

		public PatientInfo Patient { get; private set; }
		public VisitInfo Visit { get; private set; }
		public ExamInfo Exam { get; private set; }
		public System.Guid ExamId { get; private set; }

		public int ChannelCount { get; private set; }
		public TimeSpan Duration { get; private set; }
		public bool HasVideo { get; private set; }

		public string[] FileList { get; private set; }
		public string FileName { get; private set;}

		public bool IsOnlineImportExam { get; private set; } = false;

		public void Open(string path, string examInfoProviderAssemblyName, string examInfoProviderClassName)
		{
			_logger.Info($"Open: {path}, Asm: {examInfoProviderAssemblyName}, Class: {examInfoProviderClassName}");

			FileName = Path.GetFileName(path);

	        IExamInfoProvider provider = null;
	        try
	        {
		        provider = AssemblyLoader.GetAssemblyByName(examInfoProviderAssemblyName).CreateInstance(examInfoProviderClassName) as IExamInfoProvider;
		        // A false return becomes an InvalidFileException, which the catch below logs and
		        // rethrows.
		        if (!provider.Open(path))
		        {
		            throw new InvalidFileException("Could not read file!");
		        }

		        this.Patient = provider.Patient;
		        this.Visit = provider.Visit;
		        this.Exam = provider.Exam;
		        this.Duration = provider.Duration;
		        this.ChannelCount = provider.ChannelCount;
		        this.HasVideo = provider.HasVideo;

				// Only zipped providers report online import. For any other provider,
				// IsOnlineImportExam keeps its default of false.
				IZippedSignumExamInfoProvider zippedProvider = provider as IZippedSignumExamInfoProvider;
				if (zippedProvider != null)
				{
					this.IsOnlineImportExam = zippedProvider.IsOnlineImportExam;
				}

				// An exam read without a workflow state starts as Recorded.
				if (this.Exam != null && this.Exam.WorkflowStateId == Guid.Empty)
				{
					this.Exam.WorkflowStateId = FixedWorkflowStates.Recorded;
				}

				if (this.Exam != null)
				{
					this.ExamId = this.Exam.ExamId;
				}

		        // Zero-length files are dropped. FileInfo.Length throws for a path that does not
		        // exist, and that fails the whole Open.
		        this.FileList = provider.FileList.Where(f => new FileInfo(f).Length > 0).ToArray();
	        }
	        catch(Exception ex)
	        {
		        _logger.Error(ex);
		        throw;
	        }
	        finally
	        {
		        if (provider != null)
					provider.Close();
	        }
		}

		public void Open(string path, FileFormat format)
		{
			Open(path, format.IFileFormatAssemblyName, format.IFileFormatClassName);
			this.CheckVideoFile(format);
		}

		void CheckVideoFile(FileFormat format)
		{
		    // Only the NihonKohden format is checked. If it has no file ending in .avi (compared
		    // ignoring case), CanPlayVideo becomes false. Other formats leave CanPlayVideo true.
		    if (format.FileFormatId == FixedFileformats.NihonKohden)
		    {
		        bool foundAviFile = false;

		        foreach (var file in this.FileList)
		        {
		            if (string.Equals(Path.GetExtension(file), ".avi", StringComparison.InvariantCultureIgnoreCase))
		            {
		                foundAviFile = true;
		                break;
		            }
		        }

		        if (!foundAviFile)
		        {
		            this.CanPlayVideo = false;
		        }
		    }
		}

		/// <summary>
		/// Starts true and is lowered only by CheckVideoFile, so after the path-and-assembly
		/// overload it stays true.
		/// </summary>
		public bool CanPlayVideo { get; private set; } = true;
	}
}
