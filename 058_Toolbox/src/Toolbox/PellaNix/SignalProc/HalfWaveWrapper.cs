/*
 * Owns one native half-wave decomposer, allocated as a raw block and constructed in place. Each
 * setter and Reset forwards directly to that native object. Disposal destructs the object and then
 * deletes the block with the same size used to allocate it.
 */
using System;
using System.Runtime.InteropServices;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class HalfWaveWrapper : IDisposable
    {   
        unsafe CHalfWaveDecompose* m_pHalfWave;

        public unsafe HalfWaveWrapper()
        {

            // Allocates a raw native block of 216 bytes. If the allocation returns null, no object
            // is constructed and the pointer stays null.
            CHalfWaveDecompose* memory = (CHalfWaveDecompose*)(Signalproc.@new(216UL));
            CHalfWaveDecompose* halfWave = null;
            try
            {
                if (memory != null)
                {
                    halfWave = Signalproc.HalfWaveConstruct(memory);
                }
            }
            catch
            {
                // If construction throws, the raw block is released with the same size and the
                // exception is rethrown, so the block does not leak.
                Signalproc.delete((void*)memory, 216UL);
                throw;
            }
            m_pHalfWave = halfWave;
            GC.KeepAlive(this);
        }

        void Destroy()
        {
            FreeNative();
        }

        unsafe void FreeNative()
        {
            CHalfWaveDecompose* halfWave;
            halfWave = m_pHalfWave;
            if (halfWave != null)
            {
                // Runs the destructor before deleting the block, the reverse of construction.
                Signalproc.HalfWaveDestruct(halfWave);
                Signalproc.delete((void*)halfWave, 216UL);
            }
            // Clears the pointer so a second call does nothing.
            m_pHalfWave = null;
        }

        public unsafe void SetSamplingRate(double samplingRate)
        {
            // KeepAlive holds this instance reachable until the native call returns.
            Signalproc.HalfWaveSetSamplingRate(m_pHalfWave, samplingRate);
            GC.KeepAlive(this);
        }

        public unsafe void SetFrequencyRange(double lowerHz, double upperHz)
        {
            Signalproc.HalfWaveSetFrequencyRange(m_pHalfWave, lowerHz, upperHz);
            GC.KeepAlive(this);
        }

        public unsafe void SetAmplitudeThresholdRatio(double ratio)
        {
            Signalproc.HalfWaveSetAmplitudeThresholdRatio(m_pHalfWave, ratio);
            GC.KeepAlive(this);
        }

        public unsafe void Reset()
        {
            Signalproc.HalfWaveReset(m_pHalfWave);
            GC.KeepAlive(this);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches release the native object, since nothing managed needs disposing.
            if (disposing)
            {
                FreeNative();
                return;
            }
            FreeNative();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
