/*
 * Serves an exam's event and segment data from a ReviewApiDataProvider and routes event inserts,
 * event deletions, pruning and cache cleanup to that provider, leaving every other data and info
 * type to the base Reader. Each public entry point runs its work inside _ErrorHandler. Event reads
 * need the annotate bit in the granted access level, and writes and deletes need CanModify. The
 * exam's VideoSyncInfo is read once on first use and cached for later event inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ralvaTra.Signum.Data;

using ReviewAPI.DataProvider;

using Toolbox.Utils;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Server.Reader
{
	public class ReviewApiReader : Reader
	{
		/// <summary>
		/// Bit tested against AccessLevelGranted: a level of 12 (8|4) gives 12 &amp; 8 = 8 and
		/// passes, while a level of 4 gives 0 and is refused.
		/// </summary>
		private const int AnnotateAccessMask = 8;

		private readonly ReviewApiDataProvider _reviewApiDataProvider;
		private VideoSyncInfo _videoSyncInfo;
		/// <summary>
		/// Lazily reads the sync info from the exam; if ReadInfo yields nothing of type
		/// VideoSyncInfo, the field stays null and the read is repeated on the next access.
		/// </summary>
		private VideoSyncInfo _VideoSyncInfo
		{
			get
			{
				if (_videoSyncInfo == null)
				{
					_videoSyncInfo = _Exam.ReadInfo(InfoTypes.VideoSyncInfo, Guid.Empty) as VideoSyncInfo;
				}
				return _videoSyncInfo;
			}
			set { _videoSyncInfo = value; }
		}

		public ReviewApiReader()
		{
			_reviewApiDataProvider = new ReviewApiDataProvider(_AccessCode);
		}

		public override object _GetExamData(Guid examDataType, bool serialize = true)
		{
			return _ErrorHandler(() =>
			{
				if (examDataType == InfoTypes.EventCollectionInfo)
				{
					// Without the annotate bit the caller gets null, not an empty collection.
					if ((_AccessInfo.AccessLevelGranted & AnnotateAccessMask) ==
							AnnotateAccessMask)
					{
						// Starts empty so an exam without data access still yields a valid, empty
						// serialized collection.
						var events = new EventCollection();
						if (_Exam.HasDataAccess)
						{
							events = _reviewApiDataProvider.GetEvents();
						}
						// With serialize false the EventCollection object itself is returned
						// instead of its serialized bytes.
						if (!serialize)
						{
							return events;
						}
						return Tools.DataContractSerialize<EventCollection>(events);
					}
					else
					{
						_logger.Warn("No Access to Events");
						return null;
					}
				}
				if (examDataType == InfoTypes.Segments)
				{
					var infos = new Segments();
					if (_Exam.HasDataAccess)
					{
						infos = _reviewApiDataProvider.GetSegments();
					}
					// Segments are serialized whatever the serialize flag says.
					return Tools.DataContractSerialize(infos, typeof(Segments), false);
				}
				else
					return base._GetExamData(examDataType, serialize);
			});
		}

		public override void SetExamData(byte[] examData, Guid examDataType)
		{
			// Activity time is refreshed even when CanModify later refuses the change.
			_lastActivity = DateTime.Now;
			_ErrorHandler(
				() =>
				{
					// A refused modification returns silently rather than throwing.
					if (!CanModify())
						return;

					if (examDataType == InfoTypes.EventInfo)
					{
						// A single EventMarker goes to the same InsertEvents path as a collection,
						// with the cached sync info.
						_reviewApiDataProvider.InsertEvents(Tools.DataContractDeserialize<EventMarker>(examData), _VideoSyncInfo);
					}
					else if (examDataType == InfoTypes.EventCollectionInfo)
					{
						EventCollection newEvents = Tools.DataContractDeserialize<EventCollection>(examData);
						_reviewApiDataProvider.InsertEvents(newEvents.ToList(), _VideoSyncInfo);
					}
					else
						throw new NotImplementedException();

				});
		}

		public override void DeleteExamData(byte[] examData, Guid examDataType)
		{
			_lastActivity = DateTime.Now;
			_ErrorHandler(
				() =>
				{
					if (!CanModify())
						return;

					// Compressed ids are decompressed from offset 0 and parsed into GUIDs; any
					// other type is deserialized as its info type and deleted from the exam.
					if (examDataType == InfoTypes.CompressedEventIds)
					{
						List<Guid> deleteEventIds =
							CompressedDeleteEventGuids.FromBytes(_compressionLogics.Decompress(examData, 0));
						_reviewApiDataProvider.DeleteEvents(deleteEventIds);
					}
					else
					{
						var infoToBeDeleted = Tools.DataContractDeserialize(examData, InfoTypes.GetCacheTypeFromInfoType(examDataType), false) as IInfoBase;
						_Exam.DeleteInfo(infoToBeDeleted);
					}
				}); // End _ErrorHandler
		}

		public override void SetInfo(byte[] info, Guid infoType, Guid dataSupplierInstanceId)
		{
			_ErrorHandler(() =>
			{
				if (infoType == InfoTypes.UseAbsoluteVideoPath)
				{
					// This info type only sets the flag; its payload is not deserialized.
					_useAbsoluteVideoPath = true;
				}
				else
				{
					_CheckExam();
					var infoToBeStored = (Tools.DataContractDeserialize(info, InfoTypes.GetCacheTypeFromInfoType(infoType), false) as ISettingsInfo);
					if (infoToBeStored.InfoType == InfoTypes.VirtualPruneInfo)
					{
						var vpInfo = infoToBeStored as VirtualPruneInfo;
						// The argument is the inverse of UndoPrune: UndoPrune true calls
						// Prune(false).
						_reviewApiDataProvider.Prune(!vpInfo.UndoPrune);
					}
				}
			});
			// Runs after the handler for every info type, including UseAbsoluteVideoPath and
			// VirtualPruneInfo.
			base.SetInfo(info, infoType, dataSupplierInstanceId);
		} // End SetInfo

		public override void Close(Guid dataSupplierInstanceId)
		{
			_ErrorHandler(
				() =>
				{
					try
					{
						// A cleanup failure is logged here, so base.Close still runs.
						_reviewApiDataProvider.CleanExamCache();
					}
					catch (Exception ex)
					{
						_logger.Error(ex);
					}
				}); // End _ErrorHandler
			base.Close(dataSupplierInstanceId);
		} // End Close
	}
}
