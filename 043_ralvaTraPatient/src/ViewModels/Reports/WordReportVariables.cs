/*
 * Report contracts: an interface for adding a named item under a chosen report type, with getters
 * for its combo-box and new-entry labels, an enum of field kinds (string, image, table) and an
 * enum of numbered file formats.
 */
using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Reports
{
    public interface IAddSomething
    {
        ReportType[] GetReportTypes();
        void Add(ReportType type, String name);
        String GetReportTypeComboLabel();
        String GetNewLabel();
    }

    public enum WordFieldType
    {
        String,
        Image,
        Table
    }

    public enum WordFormat
    {
        /// <summary>
        /// Several members share a value (0, 1 and 7 each have two names), so they compare equal
        /// and Enum.ToString may return either name.
        /// </summary>
        wdFormatDocument97 = 0,
        wdFormatDocument = 0,
        wdFormatTemplate97 = 1,
        wdFormatTemplate = 1,
        wdFormatText = 2,
        wdFormatTextLineBreaks = 3,
        wdFormatDOSText = 4,
        wdFormatDOSTextLineBreaks = 5,
        wdFormatRTF = 6,
        wdFormatUnicodeText = 7,
        wdFormatEncodedText = 7,
        wdFormatHTML = 8,
        wdFormatWebArchive = 9,
        wdFormatFilteredHTML = 10,
        wdFormatXML = 11,
        wdFormatXMLDocument = 12,
        wdFormatXMLDocumentMacroEnabled = 13,
        wdFormatXMLTemplate = 14,
        wdFormatXMLTemplateMacroEnabled = 15,
        wdFormatDocumentDefault = 16,
        wdFormatPDF = 17,
        wdFormatXPS = 18,
        wdFormatFlatXML = 19,
        wdFormatFlatXMLMacroEnabled = 20,
        wdFormatFlatXMLTemplate = 21,
        wdFormatFlatXMLTemplateMacroEnabled = 22,
        wdFormatOpenDocumentText = 23,
    }
}
