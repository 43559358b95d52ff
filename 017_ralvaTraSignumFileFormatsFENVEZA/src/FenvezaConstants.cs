/*
 * Internal enums for text encodings and log event kinds.
 */
namespace ralvaTra.Signum.FileFormats.FENVEZA;

internal enum CharacterType
{
    ASCII,
    ShiftJIS
}

internal enum LogEventType
{
    ConditionEvent,
    ImpedanceCheckEvent,
    WaveCommentEvent
}
