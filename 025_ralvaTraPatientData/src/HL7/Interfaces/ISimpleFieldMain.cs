/*
 * Extends the patient contract with visit, order and exam details, ids and name parts for several
 * staff roles, body measurements, a report path and message metadata. It also adds
 * change-notification events so consumers can react to property edits. The two events follow the
 * System.ComponentModel pattern: PropertyChanging comes before a value changes and PropertyChanged
 * after.
 */
using System;
using System.ComponentModel;

namespace ralvaTra.Patient.Data.HL7.Interfaces
{
    public interface ISimpleFieldMain : ISRPatient
    {

        string AdmittingDocId { get; set; }
        string AdmittingDocLast { get; set; }
        string AdmittingDocMiddle { get; set; }
        string AdmittingDocSalutation { get; set; }
        string AttendingDocFirst { get; set; }
        string AttendingDocId { get; set; }
        string AttendingDocLast { get; set; }
        string AttendingDocMiddle { get; set; }
        string AttendingDocSalutation { get; set; }
        string EventType { get; set; }
        string ExamId { get; set; }
        DateTime ExamStartTime { get; set; }
        string ExamType { get; set; }
        /// <summary>
        /// Height and Weight are floats, and the contract fixes no unit for either.
        /// </summary>
        float Height { get; set; }
        string Institution { get; set; }
        string MachineName { get; set; }
        /// <summary>
        /// This is a string and is separate from the int LogId inherited from the patient contract.
        /// </summary>
        string MessageLogId { get; set; }
        string MessageType { get; set; }
        string OrderId { get; set; }
        string PrinsipalInterpreterFirst { get; set; }
        string PrinsipalInterpreterId { get; set; }
        string PrinsipalInterpreterLast { get; set; }
        string PrinsipalInterpreterMiddle { get; set; }
        string PrinsipalInterpreterSalutation { get; set; }
        string ReferringDocFirst { get; set; }
        string ReferringDocId { get; set; }
        string ReferringDocLast { get; set; }
        string ReferringDocMiddle { get; set; }
        string ReferringDocSalutation { get; set; }
        string ReportPath { get; set; }
        string TechnicianFirst { get; set; }
        string TechnicianId { get; set; }
        string TechnicianLast { get; set; }
        string TechnicianMiddle { get; set; }
        string TechnicianSalutation { get; set; }
        string TestReason { get; set; }
        string VisitNumber { get; set; }
        float Weight { get; set; }

        /// <summary>
        /// This interface does not inherit INotifyPropertyChanged or INotifyPropertyChanging, so
        /// these events are its own members.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
        event PropertyChangingEventHandler PropertyChanging;
    }
}
