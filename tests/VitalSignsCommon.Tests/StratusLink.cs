/*
 * Connects a vital-signs driver to the test through event handlers and method calls only, with no
 * serial port involved. Events raised by the driver are appended to lists, which the test reads
 * under a lock on each list, and WaitFor polls a condition until it holds or times out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using VitalSignsCommon;
using Xunit;

namespace VitalSignsCommon.Tests
{
    /// <summary>
    /// Opens a driver on a Stratus port ("S.com1"): bytes the test writes go in through
    /// SetRecievedDataFromStratusAmp, bytes the driver writes come out through StratusNotifyEvent.
    /// </summary>
    internal sealed class StratusLink : IDisposable
    {
        public readonly IVitalSignsDevice Device;
        /// <summary>
        /// These lists are filled on the driver's threads, so readers lock the list itself, as the
        /// handlers do.
        /// </summary>
        public readonly List<SpiNumericData> Data = new List<SpiNumericData>();
        public readonly List<VS_StatusChanged> Status = new List<VS_StatusChanged>();
        public readonly List<byte[]> Written = new List<byte[]>();

        public StratusLink(IVitalSignsDevice device)
        {
            Device = device;
            // Handlers are attached before Open so that anything raised while opening is recorded
            // too.
            device.NewSpiDataEvent += (s, e) => { lock (Data) Data.Add(new SpiNumericData(e.SpiData)); };
            device.StatusChangedEvent += (s, e) => { lock (Status) Status.Add(e.Change); };
            device.StratusNotifyEvent += (s, e) =>
            {
                // Only write notifications are kept, because they are the bytes the driver sends
                // towards the monitor.
                if (e.NotifyType == VS_StratusNotifyEventArgs.StratusNotifyType.Write)
                    lock (Written) Written.Add(e.WriteBuffer);
            };
            Assert.Equal(VS_SerialIO_Error.NoError, device.Open(VitalSignsDeviceSlot.VS_1_Slot, StratusVS.StratusCM1_SerialPortBaseName + "1"));
            // Reports the Stratus port as opened, after which the driver can start its
            // association.
            device.SetOpenStratusAmpPortResponse(true);
        }

        public void Send(byte[] bytes)
        {
            Device.SetRecievedDataFromStratusAmp(0, bytes);
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 3000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                // Checks every 10 ms until the deadline.
                if (condition()) return true;
                Thread.Sleep(10);
            }
            // One final check after the deadline, so a condition that becomes true just as time
            // runs out still passes.
            return condition();
        }

        public void Dispose()
        {
            Device.Close();
        }
    }
}
