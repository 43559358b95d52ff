/*
 * WCF contract with one operation that returns a RecordingInfo.
 */
using System.ServiceModel;
using Toolbox.Utils;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Data;


[ServiceContract]
public interface IRecorderInfo
{
    [OperationContract]
    RecordingInfo GetRecorderInfo();
}
