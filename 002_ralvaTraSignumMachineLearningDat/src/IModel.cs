/*
 * Contract for a stored model: a ModelId and an input check.
 */
using System;


namespace ralvaTra.Signum.MachineLearning.Data
{
    public interface IModel
    {
        Guid ModelId { get; set; }
        bool CheckInput();
    }
}
