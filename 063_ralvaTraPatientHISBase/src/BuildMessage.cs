/*
 * Builds HL7 text messages: replies to received messages, and outgoing messages assembled from a
 * flat array of field values. MakeResponse reads the type and control ID from the incoming first
 * segment and hands off to one Make...Response method. That method stacks a response MSH, an
 * optional SFT and an MSA, plus, for some types, segments copied from the request or generated.
 * Generated segments come from _GetSegment, which places each simpleMain value at a field,
 * component and subcomponent position taken from ActiveToSimpleViews, joined with separators from
 * Constants.Splitters. AutoFillMessage repeats that for each segment a message type allows, and
 * _AddControlSegments puts an MSH, and for ADT and QRY an EVN, in front. The building methods
 * store exceptions through ExceptionManager and return null instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using ralvaTra.Patient.HISBase;
using ralvaTra.Patient.Data.HL7;
using static ralvaTra.Patient.HISBase.Enumerates;

namespace ralvaTra.Patient.HISBase
{
	public class BuildMessage
	{
		/// <summary>
		/// Built on HL7Context.NewContext; every response method writes its MSH and MSA through it.
		/// </summary>
		SegmentFiller _segmentFiller;
		MessageHelper _messageHelper;
		DataHelper _data;

		/// <summary>
		/// If construction fails the helpers stay null, so later calls that reach them fail inside
		/// their own try blocks and return null.
		/// </summary>
		public BuildMessage()
		{
			try
			{
				_messageHelper = new MessageHelper();
				_data = new DataHelper();
				_segmentFiller = new SegmentFiller(HL7Context.NewContext);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
			}
		}

		public string MakeResponse(string message, AcknowledgmentCode0008 ackCode)
		{
			try
			{
				string[] msh, x;
				// msh holds the request's segments and x the fields of its first segment; x[8]
				// gives the message type by its first three characters, e.g. "ADT^A01" gives
				// "ADT", and a shorter value throws, so the call returns null.
				msh = ParseMessage.ParseMessageToSegment(message);
				x = ParseMessage.ParseSegmentToComponents(msh[0]);
				string messageType = x[8].Substring(0, 3);

				// Single throws unless exactly one MessageTypes row has that name, and
				// FirstOrDefault yields null when no event is mapped, so either case returns null
				// from the catch rather than the default empty string.
				int messageTypeId = HL7Context.NewContext.MessageTypes.Where(u => u.Name == messageType).Single().MessageTypeId;
				int eventTypeId = HL7Context.CurrentContext.MessageTypeToEventTypes.Where(u => u.MessageTypeId == messageTypeId).FirstOrDefault().EventTypeId;
				var hl7 = new Structures.stHL7Specific((MessageType0076)messageTypeId, (EventType0003)eventTypeId, false);

				// Each branch passes x[9] as the control ID echoed in MSA, the request's segments
				// as vsegments and the first segment's fields as MSH, and uses a fixed event type
				// rather than one read from the request.
				switch (messageType)
				{
					case "QRY":
						return MakePatientQueryResponse(x[9], msh, x, EventType0003.A19, ackCode);

					case "ADT":
						return MakeNewPatientResponse(x[9], msh, x, EventType0003.A01, ackCode);

					case "ORU":
						return MakeSendReportResponse(x[9], msh, x, EventType0003.R01, ackCode);

					case "ORM":
						return MakeSchedulePatientResponse(x[9], msh, x, EventType0003.O01, ackCode);

					case "SRM":
						return MakeSchedulePatientSRMResponse(x[9], x, EventType0003.S01, ackCode);

					default:
						// Reached only for a type that exists in MessageTypes and has a mapped
						// event but is none of the five above.
						return "";
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		/// <summary>
		/// incoming selects which direction's mapping rows AutoFillMessage uses for the body
		/// segments.
		/// </summary>
		public string MakeDefaultMessage(MessageType0076 messageType, EventType0003 eventType, string[] simpleMain, bool incoming)
		{
			try
			{
				var hl7 = new Structures.stHL7Specific(messageType, eventType, incoming);
				return AutoFillMessage(simpleMain, hl7);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		/// <summary>
		/// Returns the first segment starting with the three-letter type, or "" when none matches;
		/// a segment shorter than three characters checked before a match makes Substring throw,
		/// giving null.
		/// </summary>
		private string _FindSegment(string segmentType, string[] vsegments)
		{
			try
			{
				foreach (string v in vsegments)
				{
					if (v.Substring(0, 3) == segmentType)
					{
						return v;
					}
				}
				return "";
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		public string MakePatientQueryResponse(string messageControlId, string[] vsegments, string[] MSH, EventType0003 et,
			AcknowledgmentCode0008 ackCode)
		{
			try
			{
				// PID and PV1 are generated from the default field values with the incoming
				// mapping, not copied from the request; QRD is copied as received, or "" if
				// absent.
				string[] simpleMain = _data.GetDefaultSimpleFieldValues();
				var hl7 = new Structures.stHL7Specific(MessageType0076.QRD, et, false);

				string[] lines = new string[]{
				_segmentFiller.FillMSHResponse(MSH, hl7),
				_segmentFiller.FillMSA(messageControlId, ackCode),
				_FindSegment("QRD",vsegments),
                _GetSegment(simpleMain,MessageType0076.ADT,true,"PID"),
                _GetSegment(simpleMain,MessageType0076.ADT,true,"PV1")
                };
				return MessageHelper.ConcatMessage(lines);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		public string MakeNewPatientResponse(string messageControlId, string[] vsegments, string[] MSH, EventType0003 et,
			AcknowledgmentCode0008 ackCode)
		{
			try
			{
				var hl7 = new Structures.stHL7Specific(MessageType0076.ACK, et, false);

				// Acknowledgment is MSH, SFT, MSA; nothing from the request is echoed.
				string[] lines = new string[]{
                _segmentFiller.FillMSHResponse(MSH,hl7),
                _segmentFiller.FillSFT(),
                _segmentFiller.FillMSA(messageControlId,ackCode)};

				return MessageHelper.ConcatMessage(lines);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		/// <summary>
		/// The SRM acknowledgment holds only MSH and MSA, so no request segments are taken.
		/// </summary>
		public string MakeSchedulePatientSRMResponse(string messageControlId, string[] MSH,
			EventType0003 et, AcknowledgmentCode0008 ackCode)
		{
			try
			{
				var hl7 = new Structures.stHL7Specific(MessageType0076.ACK, et, false);
				string[] lines = new string[]{
				_segmentFiller.FillMSHResponse(MSH,hl7),
				_segmentFiller.FillMSA(messageControlId,ackCode)
				};
				return MessageHelper.ConcatMessage(lines);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		public string MakeSchedulePatientResponse(string messageControlId, string[] vsegments, string[] MSH,
			EventType0003 et, AcknowledgmentCode0008 ackCode)
		{
			try
			{
				var hl7 = new Structures.stHL7Specific(MessageType0076.ACK, et, false);
				// Echoes the request's first PID and ORC after the MSA; a missing one leaves "" in
				// its place.
				string[] lines = new string[]{
				_segmentFiller.FillMSHResponse(MSH,hl7),
				_segmentFiller.FillMSA(messageControlId,ackCode),
				_FindSegment("PID",vsegments),
				_FindSegment("ORC",vsegments)
				};
				return MessageHelper.ConcatMessage(lines);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		public string MakeSendReportResponse(string messageControlId, string[] vsegments, string[] MSH,
			EventType0003 et, AcknowledgmentCode0008 ackCode)
		{
			try
			{
				// Same three-segment layout as MakeNewPatientResponse, with the event type the
				// caller passes.
				var hl7 = new Structures.stHL7Specific(MessageType0076.ACK, et, false);
				string[] lines = new string[]{
				_segmentFiller.FillMSHResponse(MSH,hl7),
				_segmentFiller.FillSFT(),
				_segmentFiller.FillMSA(messageControlId,ackCode)
				};
				return MessageHelper.ConcatMessage(lines);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		public string GetSegment(string[] simpleMain, MessageType0076 mt, string segmentType, bool incoming)
		{
			// Public form of _GetSegment with the last two parameters swapped.
			return _GetSegment(simpleMain, mt, incoming, segmentType);
		}

		public string _GetSegment(string[] simpleMain, MessageType0076 mt, bool incoming, string segmentType)
		{
			try
			{
				// Rows are chosen by direction and segment type; each names a value in simpleMain
				// by SimpleFieldId, its field by ComponentIndex, and positions inside the field by
				// ParentIndex and ChildIndex, which become '^' and '&' separators.
				int stype = _data.GetSegmentTypeId(segmentType);
				// Each OrderBy re-sorts the whole sequence and is stable, so the last key wins:
				// rows end up ordered by ComponentIndex, ties by ParentIndex, then ChildIndex,
				// which keeps each field's rows adjacent and in position order for the loop.
				var all = HL7Context.NewContext.ActiveToSimpleViews
					.Where((item) => item.Incoming == incoming)
					.Where((item) => item.SegmentTypeId == stype)
					.ToList().OrderBy(x =>
					{
						return x.ChildIndex;
					})
					.OrderBy(x =>
					{
						return x.ParentIndex;
					})
					.OrderBy(x =>
					{
						return x.ComponentIndex;
					})
					.ToList();

				int i = -1;
				ActiveToSimpleView old = null;
				// After sorting the last row has the highest ComponentIndex, which sizes the
				// array; an empty selection makes Last throw and the method return null, and field
				// indexes with no rows keep null slots.
				string[] subs = new string[all.Last().ComponentIndex.Value + 1];
				foreach (var a in all)
				{
					var componentType = _data.GetSegmentTypeIdFromComponentId(a.ComponentTypeId);
					var id = a.ComponentIndex.Value;
					// A change of ComponentIndex starts a new field; rows with the same index are
					// appended with separators measured from the previous row.
					if (id != i)
					{
						// Each new field gets its separators counted from position 1. For
						// example, ParentIndex 3 and ChildIndex 1 give "^^".
						subs[id] = _AddSplitters(a) + simpleMain[a.SimpleFieldId];
					}
					else
					{
						// For example, a previous row at Parent 1 Child 2 followed by Parent 2
						// Child 1 adds only "^", because the negative child step adds nothing.
						subs[id] = subs[id] + _AddSplitters(a, old) + simpleMain[a.SimpleFieldId];
					}

					i = id;
					old = a;
				}

				string seg = MessageHelper.ConcatSegment(subs);
				// The segment name comes from the first row, since every row shares the filtered
				// SegmentTypeId.
				return all[0].SegmentType + "|" + seg;
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		public string AutoFillMessage(string[] simpleMain, Structures.stHL7Specific hl7)
		{
			try
			{
				string message = "";

				// Segment types come from all rows of the matching direction, in first-seen order
				// after Distinct, and are kept only if the message type's segment list holds them.
				var segmentTypes = HL7Context.NewContext.ActiveToSimpleViews
					.Where(item => item.Incoming == hl7.Incoming)
					.ToList().Select(item => item.SegmentType).Distinct().ToList();

				var msgToSeg = _data.GetSegmentFromMessageTypeId((int)hl7.MessageTypeId);

				using (var en = segmentTypes.GetEnumerator())
				{
					while (en.MoveNext())
					{
						string segmentType = en.Current;

						// SingleOrDefault throws if that list holds the same type twice, which
						// ends the whole build with null.
						if (msgToSeg.SingleOrDefault(u => u.SegmentTypeId == _data.GetSegmentTypeId(segmentType)) != null)
						{
							string segment = _GetSegment(simpleMain, hl7.MessageTypeId, hl7.Incoming, segmentType);
							message = MessageHelper.ConcatSubMessage(message, segment);
						}
					}
				}


				// Control segments are put in front only after the body is complete.
				return _AddControlSegments(hl7, message);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		private string _AddControlSegments(Structures.stHL7Specific hl7, string message)
		{
			try
			{
				// Uses its own SegmentFiller on NewContext rather than the instance field.
				SegmentFiller sf = new SegmentFiller(HL7Context.NewContext);
				string[] msg = new string[3];
				// The arrival time is set before FillMSH and FillEVN receive hl7.
				hl7.MessageArriveDate = DateTime.Now;
				int intSegmentCount = 0;
				msg[intSegmentCount] = sf.FillMSH(hl7);
				intSegmentCount++;

				// For ADT or QRY the array is MSH, EVN, body; for other types it is MSH, body and
				// an unset third slot.
				switch (hl7.MessageTypeId)
				{
					case MessageType0076.ADT:
					case MessageType0076.QRY:
						msg[intSegmentCount] = sf.FillEVN(hl7);
						intSegmentCount++;
						break;
				}
				msg[intSegmentCount] = message;
				return MessageHelper.ConcatMessage(msg);
			}
			catch (Exception ex)
			{
				ExceptionManager.StoreException(ex);
				return null;
			}
		}

		/// <summary>
		/// Counts separators from the previous row: one '^' per step up in ParentIndex, then one
		/// '&amp;' per step up in ChildIndex, with steps down adding nothing; a previous ChildIndex
		/// of -1 counts the child step from 1, so Parent 1 Child -1 then Parent 3 Child 2 gives
		/// "^^&amp;".
		/// </summary>
		private string _AddSplitters(ActiveToSimpleView active, ActiveToSimpleView activeOld)
		{
			try
			{
				int diffParent = active.ParentIndex - activeOld.ParentIndex;
				int diffChild = active.ChildIndex - activeOld.ChildIndex;

				if (activeOld.ChildIndex == -1)
				{
					diffChild = active.ChildIndex - 1;
				}

				var sbSplitter = new StringBuilder(Math.Max(diffParent, 0) + Math.Max(diffChild, 0));
				if (diffParent > 0) sbSplitter.Append(Constants.Splitters[3], diffParent);
				if (diffChild > 0) sbSplitter.Append(Constants.Splitters[4], diffChild);
				return sbSplitter.ToString();
			}
			catch (Exception)
			{
				// Rethrown so the caller's catch in _GetSegment stores the exception.
				throw;
			}
		}

		/// <summary>
		/// Same counting from position 1 with no previous row; Parent 1 with Child -1 gives an
		/// empty string.
		/// </summary>
		private string _AddSplitters(ActiveToSimpleView active)
		{
			try
			{

				int diffParent = active.ParentIndex - 1;
				int diffChild = active.ChildIndex - 1;
				var sbSplitter = new StringBuilder();
				if (diffParent > 0)
				{
					for (int i = 0; i < diffParent; i++)
					{
						sbSplitter.Append(Constants.Splitters[3]);
					}
				}

				if (diffChild > 0)
				{
					for (int i = 0; i < diffChild; i++)
					{
						sbSplitter.Append(Constants.Splitters[4]);
					}
				}
				return sbSplitter.ToString();
			}
			catch (Exception)
			{
				throw;
			}
		}

	}

	public static class Constants
	{
		/// <summary>
		/// _AddSplitters takes index 3 ('^') and index 4 ('&amp;') as its separators, so reordering
		/// this array changes every generated segment.
		/// </summary>
		public static readonly char[] Splitters = new char[] { (char)0x0B, (char)0x0D, '|', '^', '&', '~', '\\', (char)0x0A, (char)0x1C };
		public static readonly string EventSource = "MAHL7Connector";

		public static readonly int EmptySimpleFieldId = 57;
		public static readonly Guid EmptyActiveSubComponentId = new Guid("9849889f-b802-4828-a4f8-358c40c1f110");
		public static readonly string GenderMale = "M";
		public static readonly string GenderFemail = "F";
		public static readonly DateTime EmpyDateTime = new DateTime(0);
		public static readonly Guid ScheduleMessage = new Guid("76709CAA-9746-4AEC-9CC4-92FBCD01E3D8");
		public static readonly Guid NewPatientMessage = new Guid("C824B6CF-DFE3-4AAE-ABD9-8441A8AB3CEC");
		public static readonly string OurHISServerName = "HL7Fenmerio";
		public static readonly string TestParsingServer = "TestParsingServer";

		/// <summary>
		/// Maps each listed error kind to a fixed identifier; any other value returns Guid.Empty.
		/// </summary>
		public static Guid GetErrorType(MessageErrorType etype)
		{
			switch (etype)
			{
				case MessageErrorType.R_DatabaseConnectionError:
					return new Guid("f7d2a17a-10f9-4ede-a761-47f97144a16d");

				case MessageErrorType.R_ErrorSendingAck:
					return new Guid("eecb28e7-174a-49df-a1ac-96d9a3f3c744");

				case MessageErrorType.R_ListeningError:
					return new Guid("0114aed8-c8dc-48b9-8585-cb9d5f6ba5a6");

				case MessageErrorType.R_ParsingError:
					return new Guid("ab026d6f-2e02-4a03-b60a-60408dc7e812");

				case MessageErrorType.S_ErrorReceivingAck:
					return new Guid("6356c265-9361-42ea-833b-18d47a0f98c2");

				case MessageErrorType.S_ErrorSendingMessage:
					return new Guid("68a6b954-b337-45f9-b7ee-0447fdf6835e");

				case MessageErrorType.S_MissingConnectionError:
					return new Guid("9e493327-5abb-437c-bed5-607de4c0e425");

				default:
					return Guid.Empty;
			}
		}
	}
}
