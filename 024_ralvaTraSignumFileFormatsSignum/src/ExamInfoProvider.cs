/*
 * Opens an exam file read-only and copies its patient, visit and exam records, channel count and
 * duration into properties, then releases the file before returning. HasVideo is true when the
 * normal video stream lists files and at least one of them exists on disk with nonzero length.
 * FileList holds the exam file and its video files, resolved in the exam's folder, keeping only
 * those that exist. Any exception makes Open return false, and properties set before the failure
 * keep their values. Close does nothing because Open already closes everything it opened.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;

namespace ralvaTra.Signum.FileFormats.Signum
{
	public class ExamInfoProvider : IExamInfoProvider
	{
		public PatientInfo Patient { get; private set; }
		public VisitInfo Visit { get; private set; }
		public ExamInfo Exam { get; private set; }
		public string[] FileList { get; private set; }

		public string FileName { get; private set; }

		public int ChannelCount { get; private set; }
		public TimeSpan Duration { get; private set; }
		public bool HasVideo { get; private set; }

		public bool Open( string path )
		{
			SignumFile signumFile = null;
			FileStream stream = null;
			FileName = Path.GetFileName( path );
			try
			{
				if( !File.Exists( path ) )
					return false;

				// FileShare.ReadWrite lets the file be read while another process still has it
				// open for writing.
				stream = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
				signumFile = new SignumFile();
				if( !signumFile.Open( stream ) )
					return false;

				Patient = new PatientInfo( signumFile.Patient );
				Exam = new ExamInfo( signumFile.Exam );
				Visit = new VisitInfo( signumFile.Visit );
				

				ChannelCount = signumFile.ReadChannelCount();

				var seg = signumFile.ReadSegments();
				Duration = seg.ExamDuration;
				
				var vsi = signumFile.ReadVideoSyncInfo( VideoStreamType.NORMAL );
				if( vsi != null )
					vsi.VideoPath = Path.GetDirectoryName( path );
				HasVideo = vsi != null && vsi.VideoFileCount > 0 && _AnyVideoFileExistsAndIsNotEmpty( vsi );

				var files = new List<string>();
				files.Add( stream.Name );
				if( vsi != null )
					files.AddRange( vsi.VideoFiles.Select( f => Path.Combine( Path.GetDirectoryName( stream.Name ), f.VideoFileName ) ) );
				// Missing paths are dropped; for example, an exam with two videos, one missing,
				// gives two entries.
				FileList = files.Where( f => File.Exists( f ) ).ToArray();

				return true;
			}
			catch( Exception )
			{
				// any error (FileNotFound or FileReading) just return false on Open
				return false;
			}
			finally
			{
				// Runs on every exit, including the early false returns, so the file handles are
				// released.
				if( signumFile != null )
					signumFile.Close();

				if( stream != null )
					stream.Close();
			}
		}

		private bool _AnyVideoFileExistsAndIsNotEmpty( VideoSyncInfo vsi )
		{
			vsi.IsOnWeb = false;
			var currentFile = vsi.VideoFiles.First();
			do
			{
				if( _FileExistsAndNotEmpty( vsi.GetVideoSource( currentFile ) ) )
					return true;
				// The loop ends when GetNextVideoFile sets currentFile to null.
				vsi.GetNextVideoFile( currentFile, out currentFile );
			}
			while( currentFile != null );

			return false;
		}

		private static bool _FileExistsAndNotEmpty( string path )
		{
			try
			{
				// Errors while checking, such as access failures, are logged and count as a
				// missing file.
				return File.Exists( path ) && new FileInfo( path ).Length > 0;
			}
			catch( Exception ex )
			{
				_logger.Error( "Error calling _FileExistsAndNotEmpty for file " + path, ex );
				return false;
			}
		}


		public void Close()
		{
		}

		private static ILog _logger = LogManager.GetLogger( typeof( ExamInfoProvider ) );
	}
}
