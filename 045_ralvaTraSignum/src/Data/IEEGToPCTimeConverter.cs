using System;

namespace ralvaTra.Signum.Data;
/// <summary>
/// Converts between FENVEZA time and PC clock time in both directions.
/// </summary>
public interface IEEGToPCTimeConverter
{
    DateTime FENVEZAToPCTime(DateTime fenvezaTime);

    DateTime PCToFENVEZATime(DateTime pcTime);
}
