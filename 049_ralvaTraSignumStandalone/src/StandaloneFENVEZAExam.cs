/*
 * Exam whose data access is switched into preview mode when it is a ZippedSignumDataAccess, right
 * after creation and before the base handler runs. Other data access types are left untouched.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.FileFormats.ZippedSignum;
using ralvaTra.Signum.Server;
using System;

namespace ralvaTra.Signum.Standalone
{
	public class StandaloneFENVEZAExam : FENVEZAExam
	{
		public StandaloneFENVEZAExam(Guid instanceId, string assemblyName, string dataAccessClassName, IConfigCache configData)
			: base(instanceId, assemblyName, dataAccessClassName, configData)
		{
		}

		protected override void _OnDataAccessCreated()
		{
			if (_dataAccess is ZippedSignumDataAccess)
			{
				(_dataAccess as ZippedSignumDataAccess).Preview = true;
			}
			// The base handler runs after Preview is set, so it already sees preview mode.
			base._OnDataAccessCreated();
		}
	}
}
