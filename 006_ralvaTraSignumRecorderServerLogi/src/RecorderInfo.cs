/*
 * A per-call WCF service that reports the current exam id from the RecorderBuilder singleton,
 * returning null until that singleton is initialized.
 */
using System.ServiceModel;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.RecorderServer.Logics
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	class RecorderInfo : IRecorderInfo
	{
		public RecordingInfo GetRecorderInfo()
		{
			if (RecorderBuilder.SingletonInitialized == false)
			{
				return null;
			}

			RecordingInfo recInfo = new RecordingInfo();

			RecorderBuilder rb = RecorderBuilder.GetInstance();

			//Get The current Exam ID
			recInfo.CurrentExamId = rb.GetExamId();

			return recInfo;
		}
	}
}
