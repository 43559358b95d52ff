/*
 * Byte-sized exam status bits. NA (0) means no bit is set, and each of the seven other members
 * owns one bit, so they combine freely with OR.
 */
using System;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.Data
{
    #region base values

    [Flags]
    public enum ExamStatus : byte
    {
        NA = 0x00,
        CanNotReview = 0x01,
        CanTransfer = 0x02,
        IsTransferring = 0x04,
        CanImportFENVEZA = 0x08,
        HasBeenPruned = 0x10,
        HasBeenSeizureDetected = 0x20,
        CanRemoteControl = 0x40
    }

    #endregion
}
