/*
 * Declares two GUIDs a file structure exposes: read-only own ID, settable structure GUID.
 */
using System;


namespace ralvaTra.Signum.FileFormats.Signum
{
    public interface IFileStructure
    {
        System.Guid MyID        { get; }
        System.Guid StructGuid { get; set; }

    }
}
