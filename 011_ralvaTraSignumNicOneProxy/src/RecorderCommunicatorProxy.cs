/*
 * Forwards every recorder call to an IRecorderCommunicator implementation that the constructor
 * loads by reflection from the assembly and class named in the static AssemblyName and ClassName
 * fields, so both must be set before the first instance is created. Each forwarded call sits
 * inside a try/catch that logs the exception and returns a fallback (0, null, false or
 * ExternalRecorderMode.None) instead of throwing to the caller. Two of the getters, for the exam
 * filename and the recorder mode, remember the last value they logged, so frequent polling only
 * writes a debug line when the value changes.
 */
using System;
using System.Net.Security;
using System.Reflection;
using System.ServiceModel;
using ralvaTra.Signum.Data;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.NicOneProxy
{
    using ralvaTra.Patient.Extensions;

    public enum BindingType
    {
        NetNamedPipe,
        NetTcp
    }

    public class RecorderCommunicatorProxy : IRecorderCommunicator
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RecorderCommunicatorProxy));

        /// <summary>
        /// Read only in the constructor, so changing it later affects only instances created
        /// afterwards.
        /// </summary>
        public static string AssemblyName;
        public static string ClassName;

        private IRecorderCommunicator _proxy;

        /// <summary>
        /// If the assembly is not found, or the created object is not an IRecorderCommunicator,
        /// _proxy stays null. Each later call then throws inside its own try block and returns that
        /// method's fallback value.
        /// </summary>
        public RecorderCommunicatorProxy()
        {
            _logger.Info("ctor called, AssemblyName=" + AssemblyName + ", ClassName=" + ClassName);
            try
            {
                var assembly = AssemblyLoader.GetAssemblyByName(AssemblyName);
                if (assembly != null)
                {
                    _proxy = assembly.CreateInstance(ClassName) as IRecorderCommunicator;
                }
            }
            catch (Exception e)
            {
                // Load errors are logged rather than rethrown, so construction itself does not
                // fail.
                _logger.Error("Failed to create instance of assembly (IRecorderCommunicator)", e);
            }

        }

        public long AddPatientInfo(string firstName, string lastName, string middleName, string alternativeId, string patientId, string streetAddress, string country, int gender, string City, string State, string Telephone, float Height, float Weight, DateTime DOB, string Notes, int handDominance)
        {
            try
            {
                _logger.Debug("AddPatientInfo");
                return _proxy.AddPatientInfo(firstName, lastName, middleName, alternativeId, patientId, streetAddress, country, gender, City, State, Telephone, Height, Weight, DOB, Notes, handDominance);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // A failed call and an inner call that itself returned 0 look the same to the
                // caller.
                return 0;
            }
        }

        /// <summary>
        /// Holds the last path written to the debug log. If the inner call keeps returning null,
        /// the null check lets the path be logged again on every call.
        /// </summary>
        private string _lastDebugExamPath = null;
        public string GetCurrentExamFilename()
        {
            try
            {
                var path = _proxy.GetCurrentExamFilename();
                if (_lastDebugExamPath == null || _lastDebugExamPath != path)
                {
                    _logger.Debug("GetCurrentExamFilename: " + path);
                    _lastDebugExamPath = path;
                }
                return path;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        public string GetCurrentVideoPath()
        {
            try
            {
                var path = _proxy.GetCurrentVideoPath();
                _logger.Debug("GetCurrentVideoPath: " + path);
                return path;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        public RecorderExamInfo GetExamInfo()
        {
            try
            {
                var info = _proxy.GetExamInfo();
                // A null result from the inner object throws when its fields are read here. The
                // exception is logged and null is returned, so the caller gets the same value
                // either way.
                _logger.Debug("GetExamInfo - ExamId: " + info.ExamId + " - Id: " + info.Id);
                return info;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        public RecorderPatientInfo GetPatientInfo()
        {
            try
            {
                var info = _proxy.GetPatientInfo();
                // The same null handling applies as in GetExamInfo.
                _logger.Debug("GetPatientInfo - PatientId: " + info.PatientId + " - Id: " + info.Id);
                return info;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }
       

        /// <summary>
        /// Starts at the enum's zero-valued default, so a first result equal to that value is not
        /// logged.
        /// </summary>
        private ExternalRecorderMode _lastDebugRecMode;

        public ExternalRecorderMode GetRecorderMode()
        {
            try
            {
                var mode = _proxy.GetRecorderMode();

                var rawValue = (int) mode;
                // Guards against raw values outside 0 to 4. For example, a raw 7 logs a warning
                // and is returned as None, and the change check below then compares against None.
                if (rawValue < 0 || rawValue > 4)
                {
                    _logger.Warn("GetRecorderMode returned unsupported value: " + rawValue);
                    mode = ExternalRecorderMode.None;
                }

                // This debug line is written only when the mode differs from the last one logged,
                // so repeated polling does not flood the log.
                if (_lastDebugRecMode != mode)
                {
                    _logger.Debug("GetRecorderMode - ExternalRecorderMode: " + mode);
                    _lastDebugRecMode = mode;
                }

                return mode;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return ExternalRecorderMode.None;
            }
        }

        public bool IsRecorderRunning()
        {
            try
            {
                var running = _proxy.IsRecorderRunning();
                // Unlike the path and mode getters, this is logged on every call.
                _logger.Debug("IsRecorderRunning - " + running); 
                return running;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            // Reached only when the inner call threw.
            return false;
        }

        public long SetExamInfo(string examId, string Id, double hoursSinceLastMeal, string patientState, string medication, string examNotes)
        {
            try
            {
                _logger.Debug("SetExamInfo - ExamId: " + examId + " - Id: " + Id); 
                return _proxy.SetExamInfo(examId, Id, hoursSinceLastMeal, patientState, medication, examNotes);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // 0 is the failure value here, as in the other long-returning methods.
                return 0;
            }
        }

        public long UpdatePartialPatientInfo(string firstName, string lastName, string id, DateTime DOB)
        {
            try
            {
                _logger.Debug("UpdatePartialPatientInfo"); 
                return _proxy.UpdatePartialPatientInfo(firstName, lastName, id, DOB);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return 0;
            }
        }

        public long UpdatePatientInfo(string firstName, string lastName, string middleName, string alternativeId, string patientId, string streetAddress, string country, int gender, string City, string State, string Telephone, float Height, float Weight, DateTime DOB, string Notes, int handDominance)
        {
            try
            {
                _logger.Debug("UpdatePatientInfo"); 
                return _proxy.UpdatePatientInfo(firstName, lastName, middleName, alternativeId, patientId, streetAddress, country, gender, City, State, Telephone, Height, Weight, DOB, Notes, handDominance);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Does not use _proxy, so it still succeeds when the inner instance could not be created.
        /// </summary>
        public void Ping()
        {
            _logger.Info("Client connected and pinging");
        }
    }
}
