/*
 * Defines the value types that carry person, test, patient and HL7 message data, and the
 * enumerations whose ordinals serve as array positions, database ids and table indexes.
 * stHL7Specific supplies the message type, event type, control id, time and receiving server that
 * SegmentFiller writes into MSH and EVN segments. Several enums are cast to int for lookups and
 * slot positions. Reordering or inserting members therefore changes which rows and positions are
 * used. The numeric suffixes on enum names, such as 0001, 0003 and 0076, match the values in
 * DefTableId.
 */
using System;

namespace ralvaTra.Patient.HISBase
{
    public static class Structures
    {
        public struct stPersonId
        {
            public string Id, MiddleName, LastName, FirstName;
            /// <summary>
            /// The parameters come in the order id, middle, last, first, which differs from the
            /// field declaration order. Positional calls must follow the constructor's order, not
            /// the fields' order.
            /// </summary>
            public stPersonId(string id, string mid, string last, string first)
            {
                Id = id; MiddleName = mid; LastName = last; FirstName = first;

            }
        }
        public struct stTest
        {
            public string TestId;
            public DateTime StartTime;
            public bool Recorded;
            public Guid SiteId;
            public string Notes;
            public stPersonId RequestedBy;
            public stPersonId AttendingDoctor;
            public string ReportPath;
            public bool ReportReady;
            public stTest(string testId, DateTime startTime, bool recorded, Guid siteId, string notes, stPersonId requestedBy, stPersonId attendingDoctor, string reportPath, bool reportReady)
            {
                TestId = testId; StartTime = startTime; Recorded = recorded; SiteId = siteId; Notes = notes; RequestedBy = requestedBy;
                AttendingDoctor = attendingDoctor; ReportPath = reportPath; ReportReady = reportReady;
            }
        }
        public struct stPatient
        {
            public stPersonId PatientId;
            public DateTime BirthDate;
            public Enumerates.Sex0001 Sexid;
            public string Street, City, Country, Phone, VisitNumber;
            public stPatient(stPersonId personId, DateTime birth, Enumerates.Sex0001 sex, string street, string city, string country, string phone, string visitNumber)
            {
                PatientId = personId; BirthDate = birth; Sexid = sex; Street = street; City = city; Country = country; Phone = phone; VisitNumber = visitNumber;
            }

        }
        /// <summary>
        /// MessageTypeId and EventTypeId drive the MSH message type and the EVN code lookups.
        /// QueryTime becomes the MSH and EVN time, and ReceivingServer fills the MSH FromServer
        /// slot.
        /// </summary>
        public struct stHL7Specific
        {
            public int MaxNrOfPatients, VistiId;
            public string MessageControlId;
            public DateTime QueryTime, MessageArriveDate;
            public Enumerates.MessageType0076 MessageTypeId;
            public Enumerates.EventType0003 EventTypeId;
            public bool Incoming;
            public string ReceivingServer;
            /// <summary>
            /// Copies each argument into its field, so every field is assigned as a struct
            /// constructor requires.
            /// </summary>
            public stHL7Specific(int maxNrOfPatients, int visitId, string messageControlId, DateTime queryTime, Guid messageFrom, DateTime messageArriveDate, Enumerates.MessageType0076 messageTypeId, Guid messageTo, Enumerates.EventType0003 eventTypeId, bool incoming, string receivingServer)
            {
                MaxNrOfPatients = maxNrOfPatients;
                VistiId = visitId;
                MessageControlId = messageControlId;
                QueryTime = queryTime;
                MessageArriveDate = messageArriveDate;
                MessageTypeId = messageTypeId;
                EventTypeId = eventTypeId;
                Incoming = incoming;
                ReceivingServer = receivingServer;
            }
            /// <summary>
            /// Sets defaults for a new message: a fresh control id from MessageHelper.NewMessageId,
            /// both times set to the current local time, fixed MaxNrOfPatients and VistiId values,
            /// and an empty ReceivingServer. With that empty server, FillMSH writes an empty
            /// FromServer field.
            /// </summary>
            public stHL7Specific(Enumerates.MessageType0076 mt, Enumerates.EventType0003 et, bool incoming)
            {
                MaxNrOfPatients = 1000;
                VistiId = 666;
                MessageControlId = MessageHelper.NewMessageId;
                QueryTime = DateTime.Now;
                MessageArriveDate = DateTime.Now;
                MessageTypeId = mt;
                EventTypeId = et;
                Incoming = incoming;
                ReceivingServer = "";
                
            }
        }
    }
    public static class Enumerates
    {
        public enum SendingAction { Sending, Ack, Receving };
        public enum MessageErrorType
        {
            S_ErrorSendingMessage,
            S_ErrorReceivingAck,
            S_MissingConnectionError,
            R_DatabaseConnectionError,
            R_ParsingError,
            R_ListeningError,
            R_ErrorSendingAck
        };
        /// <summary>
        /// These numbers match the definition table numbers in the other enums' suffixes, so
        /// Sex0001 corresponds to 1 and MessageType0076 to 76.
        /// </summary>
        public enum DefTableId
        {
            Sex = 1,
            EventType = 3,
            Patientclass = 4,
            AcknowledgeCode = 8,
            SubjectFilter = 48,
            Diagnostic = 74,
            MessageType = 76,
            FormatCode = 106,
            OrderControl = 119,
            ResultStatus = 123,
            ValueType = 125
        }
        /// <summary>
        /// Ordinals are used as MessageTypeId database keys: ADT is 0, QRY 1 and ORM 2. ORR is
        /// pinned to 4, so 3 is skipped, and ORU 5 and ACK 6 continue up to ERR 11.
        /// </summary>
        public enum MessageType0076 { ADT, QRY, ORM,  ORR = 4, ORU, ACK, ADR, SRM, SRR, QRD,ERR };
        /// <summary>
        /// Ordinals run from A01 at 0 to ERR at 16. They key the EventTypes lookup and index the
        /// EVN definition table, so R01 is 4.
        /// </summary>
        public enum EventType0003 { A01, A19,O01,O02,R01, S01, S02, S03, S04, S05, S06, S07, S08, S09, S10, S11,ERR };

        public enum Sex0001 { F, M, O, U };
        public enum DiagnosticServiceSection0074 { EC, EN };
        public enum WhatSubjectFilter0048 { APN, RES };
        public enum ValueType0125 { FT, NM, TX };
        public enum QueryResponseFormatCode0106 { D, R, RD };
        /// <summary>
        /// NW is pinned to 0 and the remaining members count up from it, CA 1 through SN 8.
        /// </summary>
        public enum OrderControl0119 { NW = 0, CA, OC, RU, XO, XX, RE, SC, SN };
        public enum PatientClassId004 { E, I, O, P, R, B };
        public enum AppointmentReason0276 { ROUTINE, WALKIN, CHECKUP, FOLLOWUP, EMERGENCY };
        /// <summary>
        /// The ordinal, from AA 0 to CR 5, is the index FillMSA passes to the MSA definition table.
        /// </summary>
        public enum AcknowledgmentCode0008 { AA, AE, AR, CA, CE, CR };
        public enum ActiveConst { Incoming = 200000, Outgoing = 100000 };
        public enum PersonType { P, D, U };
        /// <summary>
        /// Positions of MSH fields in the slot array that SegmentFiller builds and reads. The
        /// values skip 3, 5, 7, 12 and 13, so those slots stay empty.
        /// </summary>
        public enum MSH { ToServer = 2, FromServer = 4, Createtime = 6, MessageType = 8, MessageControlId = 9, Debuggin = 10, Version = 11, SendAck = 15 };
        /// <summary>
        /// Slots 2 through 11 match the MSH enum. SegmentFiller uses SENDACK 14 and SENDAPPACK 15
        /// from this enum for the acknowledgment slots, which FillMSH fills with AL and NE.
        /// </summary>
        public enum SegmentMSH { SENDINGAPPLICATION = 2, RECEIVINGAPPLICATION = 4, DATE = 6, MESSAGETYPE = 8, MESSAGECONTROLID = 9, DEBUGGING = 10, VERSION = 11, SENDACK = 14, SENDAPPACK = 15 };
        public enum SegmentMSA { ACKNOWLEDGESTATUS = 1, MESSAGECONTROLID = 2 };
        /// <summary>
        /// Members count up from LogId at 0 without gaps. EMPTY is 57, and LCFIELDS is 58, which
        /// equals the number of members declared before it.
        /// </summary>
        public enum SimplePatient
        {
            LogId,
            Id,
            FirstName,
            LastName,
            MiddleNames,
            MaidenName,
            Salutation,
            DateOfBirth,
            GenderMale,
            StreetAddress,
            City,
            State,
            Telephone,
            OfficePhone,
            Country,
            SSN,
            Email,
            GSM,
            AttendingDocId,
            AttendingDocFirst,
            AttendingDocLast,
            AttendingDocMiddle,
            AttendingDocSalutation,
            AdmittingDocId,
            AdmittingDocFirst,
            AdmittingDocLast,
            AdmittingDocMiddle,
            AdmittingDocSalutation,
            PrinsipalInterpreterId,
            PrinsipalInterpreterFirst,
            PrinsipalInterpreterLast,
            PrinsipalInterpreterMiddle,
            PrinsipalInterpreterSalutation,
            ReferringDocId,
            ReferringDocFirst,
            ReferringDocLast,
            ReferringDocMiddle,
            ReferringDocSalutation,
            TechnicianId,
            TechnicianFirst,
            TechnicianLast,
            TechnicianMiddle,
            TechnicianSalutation,
            Institution,
            MachineName,
            ExamStartTime,
            OrderId,
            ExamId,
            ExamType,
            ReportPath,
            MessageLogId,
            TestReason,
            VisitNumber,
            MessageType,
            EventType,
            Height,
            Weight,
            EMPTY,
            LCFIELDS
        };
        /// <summary>
        /// Ordinals index Constants.Splitters, so SegmentToComponents at 2 selects the third entry,
        /// which _ConcatSegment places between fields. The member order must match that collection.
        /// </summary>
        public enum SplitterType
        {
            StartMessage,
            MessageToSegment,
            SegmentToComponents,
            ComponentsToParent,
            ParentToChild,
            ChildToGrandChild,
            EscapeCharacter,
            EndMessage,
            EndTransmission
        };
    }
}
