/*
 * Extends Recorder2 so that segment handling only clears pending segment change times. When the
 * WriteCRCForData setting is true and the configured data access is unset or the Signum one, the
 * exam uses a data access with verification.
 */
using System;
using System.Configuration;

using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Server.Recorder
{
	public class Recorder3 : Recorder2
	{
		public Recorder3() { }

		public Recorder3(Guid accessCode, bool init) : base(accessCode, init) { }

		protected override void _AddSegmentIfNecessary(ralvaTra.Signum.Data.Packets.StoragePacket packet)
		{
			// Pending change times are dropped here and no segment is added.
			_pendingSegmentChangeTimes.Clear();
		}

		protected override void _CreateExam()
		{
			bool writeCrcForData = false;
			try
			{
				// A missing setting reads as "False"; an unparsable value is logged and leaves
				// verification off.
				writeCrcForData = bool.Parse(ConfigurationManager.AppSettings["WriteCRCForData"] ?? "False");
			}
			catch (Exception ex)
			{
				_logger.Error("Failed to load WriteCRCForData configuration, defaulting to disabled", ex);
			}
			//If configuration exists and is set to write crc and the data access is signum
			if (writeCrcForData &&
				(_AccessInfo.IDataAccessAssemblyName == null ||
				 _AccessInfo.IDataAccessClassName == "ralvaTra.Signum.FileFormats.Signum.SignumDataAccess"))
			{
				// Replaces the configured data access with the verifying variant whenever the
				// condition holds.
				_Exam = new FENVEZAExam(_instanceId, "ralvaTra.Signum.FileFormats.Signum",
					"ralvaTra.Signum.FileFormats.Signum.SignumDataAccessWithVerification", _ConfigData);
			}
			//Default behaviour
			else
			{
				base._CreateExam();
			}
		}
	}
}
