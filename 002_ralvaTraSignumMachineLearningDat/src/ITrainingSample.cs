/*
 * Contract for a training sample: identifiers plus a command for deleting it.
 */
using System;
using System.Windows.Input;


namespace ralvaTra.Signum.MachineLearning.Data
{
    public interface ITrainingSample
    {
        ICommand DeleteTrainingSampleCommand { get; set; }
        Guid TrainingSampleId { get; set; }
        Guid ClassifcationTypeId { get; set; }
    }
}
