/*
 * Fetches an exam recording from a Stratus amplifier into a job's destination file, then finishes
 * the upload and waits for the server to verify it. AddFile queues a file and registers it with
 * the client-side transfer under the job's access code. The overridden _TransferNextFile takes the
 * next file and loads the writer plugin from a DLL next to the executable. It then starts the
 * writer and polls it until it reports finished, turning fetched-sample counts into progress. On
 * success _FinishAndVerify runs; on any failure the job is failed at a fixed progress value.
 * _fenvezaFileWriter is shared with _CancelJob so a cancel can reach a running fetch.
 */
using System;
using System.Diagnostics;
using System.Threading;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils;
using Toolbox.Utils.FileTransferManagement;
using Toolbox.Utils.FileTransferManagement.Interfaces;
using System.IO;

namespace ralvaTra.Signum.LittleHelper.FileTransferManagement
{
	internal class StratusTransferJob : TransferJob
	{
		private readonly ILog _logger = LogManager.GetLogger(typeof(StratusTransferJob));
    /// <summary>
    /// Writer for the current fetch: created in _TransferNextFile, cancelled by _CancelJob and
    /// disposed in the finally block once each fetch ends.
    /// </summary>
    protected IStratusAmplifierFenvezaFileWriter _fenvezaFileWriter;

    public StratusTransferJob(FileTransferJobType type, Guid accessCode, Guid targetId, TransferManager manager)
      : base(type, accessCode, targetId, manager)
    {
      _logger.Info("StratusTransferJob created. TargetId: " + TargetId);
    }

    public override void AddFile(ITransferFile file)
    {
      // After the job is finalized no file may be added; the call throws instead of queuing.
      if (IsFinalized)
      {
        throw new NotSupportedException("Job has already been finalized!");
      }
      //startTimer for openingDto send
      var openingMessageTimer = new Timer(_SendOpeningMessage, file, 0, 2000);
      _OnAddFile(file);

      // Runs after _OnAddFile has recorded the file locally, so the client-side job learns of a
      // file the local job already holds.
      TransferManager.XTransferManager.AddFileToTransferJobOnClient(AccessCode, file);
    }

    protected override void _CancelJob()
    {
      if (_fenvezaFileWriter != null)
      {
        // Stops a fetch that may be in progress before the base cancellation runs.
        _fenvezaFileWriter.Cancel();
      }
      base._CancelJob();
    }

    protected override void _TransferNextFile()
    {
      JobStatus = TaskStatus.Running;

      // A CurrentFile still set here is unexpected; it is disposed, and if no files remain and the
      // job is finalized there is nothing left to fetch.
      if (CurrentFile != null)
      {
        _logger.Debug("Unexpected file count in StratusTransferJob");
        CurrentFile.Dispose();
        if (_GetNumberOfFilesRemaining() == 0 && IsFinalized) return;
      }

      CurrentFile = _GetNextFile();
      try
      {
        _logger.Info("Fetch from Stratus Amplifier. Destination file: " + CurrentFile.Path);

        //The folder of the running executable
        var directoryPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);


        var path = @"ralvaTra.Signum.StratusAmplifierFenvezaFileWriter.dll";
        string absPath = Path.Combine(directoryPath, path);

        //Throws exception if module not found
        const string NameSpaceController = @"Signum.StratusAmplifierFenvezaFileWriter.StratusAmplifierFenvezaFileWriter";
        // Assembly.CreateInstance returns null when the type is not found, and the "as" cast
        // yields null when the type lacks the interface; both cases reach the null check below.
        var assembly = AssemblyLoader.GetAssemblyByName(absPath);
        _fenvezaFileWriter = assembly.CreateInstance(NameSpaceController) as IStratusAmplifierFenvezaFileWriter;


        if (_fenvezaFileWriter == null)
        {
          // Progress is pinned at 5 of 100 by _FailWithErrorMessageAndFixedProgressStatus.
          _FailWithErrorMessageAndFixedProgressStatus(5, "Failed to load " + path);
          return;
        }
        _fenvezaFileWriter.ExamId = TargetId;

        _fenvezaFileWriter.DestinationPath = CurrentFile.Path;
        //Stratus Hardcoded to 172.27.27.1
        _fenvezaFileWriter.AmplifierIpAddress = "172.27.27.1";
        _fenvezaFileWriter.AmplifierIpPort = 4446;

        _fenvezaFileWriter.Start();

        _logger.Debug("Waiting for finished state");
        Stopwatch stopWatch = Stopwatch.StartNew();
        UInt64 lastFetchedSamples = 0;
        // Polls every 100 ms until the writer is finished; samples stand in for bytes in the
        // progress figures.
        while (!_fenvezaFileWriter.IsFinished)
        {
          Thread.Sleep(100);
          if (lastFetchedSamples != _fenvezaFileWriter.FetchedSamples)
          {
            // The total is set from TotalSamplesToFetch the first time samples arrive. Example:
            // total 10000 and fetched moving from 0 to 2500 gives _UpdateProgress(2500), i.e. 25
            // %.
            if (TotalFilesSize == 0)
              TotalFilesSize = (Int64)_fenvezaFileWriter.TotalSamplesToFetch;

            Int64 bytesDiff = (Int64)(_fenvezaFileWriter.FetchedSamples - lastFetchedSamples);
            lastFetchedSamples = _fenvezaFileWriter.FetchedSamples;
            _UpdateProgress(bytesDiff);
          }
          // Raises a Transferring event every 3 s or so, even when no new samples arrived.
          if (stopWatch.ElapsedMilliseconds > 3000)
          {
            _OnJobProgressChanged(CurrentPath, CurrentFile.FileId, CurrentFile.ChunksSuccessfullyRead, TransferFileStatus.Transferring);
            stopWatch.Restart();
          }
        }

        // The writer's ErrorMessage is the only success test: null, empty or whitespace means
        // success.
        bool noErrorsOccurred = string.IsNullOrWhiteSpace(_fenvezaFileWriter.ErrorMessage);

        if (noErrorsOccurred)
        {
          _logger.Debug("Finished state is Good");
        }
        else
        {
          _logger.Debug("Finished state is Error");
        }

        // A cancelled job is neither failed nor verified; the finally block still disposes the
        // writer.
        if (Cancelled) return;

        if (noErrorsOccurred)
        {
          TimeSpan duration = _fenvezaFileWriter.ExamEndTime - _fenvezaFileWriter.ExamStartTime;
          _logger.Debug("Exam start 'time stamp': " + _fenvezaFileWriter.ExamStartTime.ToString("yyyy-MM-dd HH:mm:ss") +
          ", end 'time stamp': " + _fenvezaFileWriter.ExamEndTime.ToString("yyyy-MM-dd HH:mm:ss") +
          ", duration in seconds: " + duration.TotalSeconds);
          _OnJobProgressChanged(CurrentPath, CurrentFile.FileId, CurrentFile.ChunksSuccessfullyRead, TransferFileStatus.Succeeded);
          _FinishAndVerify(CurrentFile);
        }
        else
        {
          _FailWithErrorMessageAndFixedProgressStatus(5, _fenvezaFileWriter.ErrorMessage);
        }
      }
      catch (Exception ex)
      {
        // A FenmerioException message is passed on as is; any other exception gets a generic
        // prefix plus its full text.
        string errorMessage = ex.GetType() == typeof(FenmerioException) ? ex.Message : "File transfer failed\n\n" + ex;
        _FailWithErrorMessageAndFixedProgressStatus(5, errorMessage);
      }
      finally
      {
        //Should be disposed after a failed CLR COM call
        if (_fenvezaFileWriter != null)
          _fenvezaFileWriter.Dispose();
      }
    }

    /// <summary>
    /// Forces progress to progress/100 (5 gives 5 %) by overwriting the total and transferred
    /// bytes, then records the error and fails the job.
    /// </summary>
    private void _FailWithErrorMessageAndFixedProgressStatus(Int32 progress, string message)
    {
      TotalFilesSize = 100;
      _transferredBytes = progress;
      _CompleteWithErrors(message);
      FailJob();
    }

    protected override bool _FinishAndVerify(ITransferFile file)
    {
      try
      {
        // Cancellation is reported as success, so nothing is uploaded or failed.
        if (Cancelled) return true;
        string nameToUse = file.Path;
        //A server without KEEG support only accepts .ieeg
        if (file.NoServerKEEGSupport && FixedFileformats.IsFenmerioFENVEZA(Path.GetExtension(nameToUse)))
        {
          nameToUse = Path.ChangeExtension(nameToUse, ".ieeg");
        }

        _logger.InfoFormat("Finish And Verify File = {0}",file.Path);
        TransferManager.FileTransferService.FinishUploadAndVerify(AccessCode, file.FileId, file.GetCheckSum(FileShare.Read), Path.GetFileName(nameToUse));

        JobStatus = TaskStatus.Waiting;
        _OnJobProgressChanged(file.Path, file.FileId, file.ChunksSuccessfullyRead, TransferFileStatus.Verifying);

        VerificationStatus status;
        // Blocks and polls once a second while the server reports Busy; any other status ends the
        // wait.
        while ((status = TransferManager.FileTransferService.GetVerifyStatus(AccessCode, file.FileId)) == VerificationStatus.Busy)
        {
          Thread.Sleep(1000);
        }

        if (status == VerificationStatus.Failed)
        {
          _CompleteWithErrors(string.Format("Failed to verify file '{0}'", file.Path));
          return false;
        }
        // Only files that pass verification are added to _completedFiles.
        _completedFiles.Add(file);
        _OnJobProgressChanged(file.Path, file.FileId, file.ChunksSuccessfullyRead, file.FileStatus);
        return true;
      }
      catch (Exception exception)
      {
        _logger.Error("_FinishAndVerify failed. Error: ", exception);
        // Rethrown after logging, so the catch in _TransferNextFile fails the job.
        throw;
      }
    }
  }
}
