/*
 * Records an exam for online import. Open2 checks the license and access code, finds the exam file
 * under any known format or creates a new one, restores a live data-corruption event from the
 * file, and saves the path. It then returns the compression mode, exam id, recorded duration and
 * the sizes of matching video files. Creating a session through Create is disabled.
 */
namespace ralvaTra.Signum.Server.Recorder
{
  using System;
  using System.IO;
  using System.Linq;
  using System.ServiceModel;

  using ralvaTra.Branding;
  using ralvaTra.Patient.Data;
  using ralvaTra.Patient.Extensions;
  using ralvaTra.Signum.Data;

  public class Recorder2 : Recorder
  {
    public Recorder2()
        : base() { }
    protected Recorder2(Guid accessCode, bool init)
        : base(accessCode, init) { }

    /// <summary>
    /// Open2 casts _FileAssembler to FileAssembler2 to set the chunk size, which depends on this
    /// override.
    /// </summary>
    protected override FileAssembler _CreateFileAssembler(string path)
    {
      return new FileAssembler2(path);
    }

    /// <summary>
    /// Create a new session, stop current session, disabled
    /// </summary>
    /// <param name="accessCode"></param>
    public override void Create(Guid accessCode)
    {
      // The exception text is wrapped in a FaultException, so WCF callers get a fault.
      throw new FaultException(new NotImplementedException().ToString());
    }
    /// <summary>
    /// tobeImported is the incoming request and toBeImported, differing only in case, is the
    /// response being built.
    /// </summary>
    public override OnlineImportInfo Open2(OnlineImportInfo tobeImported)
    {
      OnlineImportInfo toBeImported = new OnlineImportInfo();
      return _ErrorHandler(() =>
        {
          _PerformPatientServiceInfoAction(patientServiceInfo => patientServiceInfo.CheckLicenseStatus());
          // A request for a different session is rejected before any file is touched.
          if (tobeImported.AccessCode != _AccessCode)
          {
            throw new ArgumentException("The access code is not  valid for the current session");
          }
          _lastActivity = DateTime.Now;
          _Compression = (PacketCompression)tobeImported.CompressionMode;
          bool tobeImportedFileExists = false;
          string newFilePath = string.Empty;
          // The first format whose file exists wins; if none exists, newFilePath ends holding the
          // last format's path and is replaced below.
          foreach (var ext in FixedFileformats.FenmerioFENVEZAFormats)
          {
            newFilePath = Path.Combine(_AccessInfo.ExamWorkareaPath, _AccessInfo.ExamInfo.ExamId + ext);
            if (File.Exists(newFilePath))
            {
              tobeImportedFileExists = true;
              break;
            }
          }

          if (!tobeImportedFileExists)
          {
            // No file in any known format exists, so the new file takes the current brand's FENVEZA
            // extension.
            newFilePath = Path.Combine(_AccessInfo.ExamWorkareaPath, _AccessInfo.ExamInfo.ExamId + BrandHelper.GetBrand().GetFENVEZAFileExtension());
          }
          // A missing file means a new exam: the folder is created if needed, any open exam is
          // closed, and Create returns the path actually used.
          if (File.Exists(newFilePath) == false)
          {
            var newFolderPath = Path.GetDirectoryName(newFilePath);
            if (!Directory.Exists(newFolderPath))
            {
              Directory.CreateDirectory(newFolderPath);
            }
            _CloseOpenExam();
            _CreateExam();
            newFilePath = _Exam.Create(_AccessInfo.ExamInfo.ExamId, _AccessInfo.UserInfo.Name,
              newFilePath);
          }
          else
          {
            // An existing file is opened when no exam object exists, otherwise the open exam is
            // refreshed.
            if (_Exam == null)
            {
              _CreateExam();
              _Exam.Open(_AccessInfo.ExamInfo.ExamId, newFilePath, false);
            }
            else
            {
              _Exam.Refresh(RefreshTypes.All);
            }
            // If no corruption event registered yet
            if (_openDataCorruptionEvent == null && _Exam.IsRecording)
            {
              // Try to load it from the file
              try
              {
                // Takes the last live DataVerificationErrorUpload event; a read failure is only
                // logged at info level and the open continues.
                EventCollection evCol =
                    _Exam.ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty) as EventCollection;
                if (evCol != null)
                {
                  _openDataCorruptionEvent = evCol.LastOrDefault(ev =>
                      ev.EventTypeId == EventTypes.DataVerificationErrorUpload && ev.IsLive);
                }
                Recorder._logger.Debug(string.Format("Found corrupt data event ? {0}", _openDataCorruptionEvent != null));
              }
              catch (Exception ex)
              {
                Recorder._logger.Info("Error getting _openDataCorruptionEvent from file", ex);
              }
            }
          }

          // A failure to save the path or recorded date is logged and does not stop the open.
          try
          {
            if (_AccessInfo.ExamInfo != null)
            {
              _AccessInfo.ExamInfo.IsDataGenertedFromFile = tobeImported.IsDataGeneratedFromFile;
            }
            _SaveInfo(tobeImported.AccessCode, newFilePath, "Path", "RecordedDate");
          }
          catch (Exception ex)
          {
            _logger.Error(ex);
          }

          ((FileAssembler2) _FileAssembler).SetChunkSize(tobeImported.ChunkSize);
          toBeImported.CompressionMode = (byte) _Compression;
          toBeImported.AccessCode = _AccessCode;
          toBeImported.examID = _AccessInfo.ExamInfo.ExamId;

          // With no segments, the response carries no duration and no video files.
          if (_Exam.Segments.Count == 0)
            return toBeImported;

          // Seconds are truncated, so a 90.7 s exam reports 90.
          toBeImported.RecordedSeconds = (long)_Exam.Segments.ExamDuration.TotalSeconds;
          // newFilePath is reused to hold the exam's directory.
          newFilePath = Path.GetDirectoryName(_Exam.FilePath);

          foreach (OnlineVideoFile vFile in tobeImported.VideoFiles)
          {
            // Only the file name from the request is used, resolved against the exam directory.
            string vPath = Path.Combine(newFilePath, Path.GetFileName(vFile.VideoFileName));
            if (System.IO.File.Exists(vPath))
            {
              FileInfo vFileInfo = new FileInfo(vPath);
              OnlineVideoFile vOFile = new OnlineVideoFile(vFile.VideoFileName, vFileInfo.Length);
              toBeImported.VideoFiles.Add(vOFile);
            }

            // Also checks a .zip counterpart ("a.mp4" becomes "a.zip"); when both exist, two
            // entries with the same name but different sizes are added.
            vPath = Path.ChangeExtension(vPath, ".zip");
            if (System.IO.File.Exists(vPath))
            {
              FileInfo vFileInfo = new FileInfo(vPath);
              OnlineVideoFile vOFile = new OnlineVideoFile(vFile.VideoFileName, vFileInfo.Length);
              toBeImported.VideoFiles.Add(vOFile);
            }

          }
          return toBeImported;
        });


    }
    /// <summary>
    /// Virtual so a subclass can pick a different data access for the exam.
    /// </summary>
    protected virtual void _CreateExam()
    {
      _Exam = new FENVEZAExam(_instanceId, _AccessInfo.IDataAccessAssemblyName,
          _AccessInfo.IDataAccessClassName, _ConfigData);
    }

    /// <summary>
    /// Nulls _Exam so the following _CreateExam starts from a fresh object.
    /// </summary>
    private void _CloseOpenExam()
    {
      if (_Exam != null)
      {
        _Exam.Close();
        _Exam = null;
      }
    }

  }
}
