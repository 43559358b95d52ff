/*
 * Carries the MeasurementTool chosen for MeasurementToolSelected. The tool is fixed at
 * construction because the setter is private.
 */
using System;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The measurement tool chosen (MeasurementToolsViewModel.MeasurementToolSelected).
    /// </summary>
    public class MeasurementToolEventArgs : EventArgs
    {
        public MeasurementToolEventArgs(MeasurementTool measurementTool)
        {
            MeasurementTool = measurementTool;
        }

        public MeasurementTool MeasurementTool { get; private set; }
    }
}
