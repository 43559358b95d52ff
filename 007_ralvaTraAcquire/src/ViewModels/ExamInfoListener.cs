/*
 * Takes packets pushed through a processor chain and passes two kinds of info to the patient state
 * proxy given at construction, emitting no packets of its own. Push is the only working entry. An
 * exam info packet hands its exam id to the proxy on a background task, and an exam folder info
 * packet sets the proxy's folder properties on the calling thread. Process and Pull return empty
 * arrays, and most other processor members throw NotSupportedException or ignore their value.
 */
using System;
using System.Security.RightsManagement;
using System.Threading.Tasks;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Acquire.ViewModels
{
    public class ExamInfoListener : IProcessor
    {
        public ExamInfoListener(AcquirePatientStateManagerProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Outputs an empty array and reports true whatever the packet is.
        /// </summary>
        public bool Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            packetsOut = new IPacket[0];
            return true;
        }

        /// <summary>
        /// Reading these settings throws NotSupportedException; writing them is accepted and
        /// ignored.
        /// </summary>
        public TimeSpan LeftMargin { get => throw new NotSupportedException(); set { } }
        public IProcessor PreProcessor { get => throw new NotSupportedException(); set { } }
        public string PreProcessDefault => throw new NotSupportedException();

        public bool UpdatePacketSize { get => throw new NotSupportedException(); set { } }

        public TimeSpan Delay { get => throw new NotSupportedException(); set { } }

        public IInfoManager InfoManager { set { } }

        public void AddMargin(DateTime timeIn, TimeSpan durIn, out DateTime timeOut, out TimeSpan durOut)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {

        }

        public byte[] GetData(int dataType, out int originalsize)
        {
            throw new NotSupportedException();
        }

        public IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftMargin, TimeSpan delay)
        {
            return new IPacket[0];
        }

        public void Push(IPacket packet)
        {
            if (packet.PacketType == ExtensionInfoTypes.ExamInfo)
            {
                var info = ((InfoPacket)packet).Info as ExamInfo;
                // The proxy call runs off the pushing thread, so Push returns at once. Any
                // exception in it, including the null info left when Info is not an ExamInfo, is
                // only logged inside the task.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        _proxy.NotifyRecordingExamId(info.ExamId);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }
                );
                return;
            }
            if (packet.PacketType == InfoTypes.ExamFolderInfo)
            {
                // Unlike exam info, this assignment runs synchronously on the pushing thread; a
                // failure is logged and the packet is dropped.
                try
                {
                    _proxy.ExamFolderProperties = ((InfoPacket)packet).Info.As<ExamFolderInfo>().ExamFolderProperties; ;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }

        }

        public void Reset()
        {

        }

        private AcquirePatientStateManagerProxy _proxy;
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExamInfoListener));
    }
}
