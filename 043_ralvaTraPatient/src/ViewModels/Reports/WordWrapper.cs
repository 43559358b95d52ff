/*
 * Drives Microsoft Word through late-bound COM calls made with reflection, to fill report
 * templates. OpenTemplate starts a new Word instance and opens the document, setting the three
 * fields that the other instance methods use, so it must be called first. GetFields collects the
 * fields whose code contains " K_" from the body, headers and footers, plus the tables whose title
 * contains "K_". FillInFields writes text, pictures or table rows into them. Save or SaveAs
 * persist the result, and Close quits Word and releases the COM objects.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Reports;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ralvaTra.Patient.ViewModels.Reports
{
  public class WordWrapper
  {
    private object _wordApp;
    private object _worddoc;
    private object _wordDocuments;

    public void OpenTemplate(string templatePath)
    {
      object missing = Type.Missing;
      // Resolves Word by ProgID and starts a new instance; this throws if Word is not installed.
      Type networkType = Type.GetTypeFromProgID("Word.Application");
      _wordApp = Activator.CreateInstance(networkType);
      _wordDocuments = _wordApp.GetType().InvokeMember("Documents", BindingFlags.GetProperty, null, _wordApp, null);
      // Documents.Open is called with only the path, so Word's defaults apply to every other
      // option.
      _worddoc = _wordDocuments.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null,
                                                       _wordDocuments, new object[] { templatePath });
    }

    public void Save()
    {
      object missing = Type.Missing;
      // Saves to the document's current path, which is the template itself when it was opened by
      // OpenTemplate.
      _InvokeMethod(_worddoc, "Save", null);
    }

    public void Close()
    {
      // SaveChanges is false, so unsaved edits are dropped; call Save or SaveAs first. Afterwards
      // the fields refer to released objects, and OpenTemplate must run again before reuse.
      _InvokeMethod(_worddoc, "Close", new object[] { false, Type.Missing, Type.Missing });
      _InvokeMethod(_wordApp, "Quit", null);

      Marshal.ReleaseComObject(_worddoc);
      Marshal.ReleaseComObject(_wordDocuments);
      Marshal.ReleaseComObject(_wordApp);
    }
    public void SaveAs(string path, WordFormat format = WordFormat.wdFormatDocument97)
    {
      // Passes the format enum straight through as the file-format argument; the default is
      // wdFormatDocument97.
      _InvokeMethod(_worddoc, "SaveAs", new object[] { path, format });
    }

    public void Quit(bool saveChanges)
    {
      try
      {
        // The local variable shadows the field. This attaches to whichever Word instance is
        // registered as active, not necessarily the one opened here. Any failure, including no
        // running Word, is ignored.
        object _wordApp = Marshal.GetActiveObject("Word.Application");
        object saveOptions = saveChanges ? ReportHelper.myWdSaveOptions.wdSaveChanges : ReportHelper.myWdSaveOptions.wdDoNotSaveChanges;
        _wordApp.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null,
                                       _wordApp, new object[] { saveOptions });
      }
      catch (System.Exception)
      {
      }
    }

    public List<WordField> GetFields()
    {
      // The collection order is body fields, then header and footer fields, then tables.
      var formFields = _GetFields(_worddoc);
      formFields.AddRange(_GetFieldsFromHeadersAndFooters(_worddoc));
      var tables = _GetTables(_worddoc);

      var wordFields = new List<WordField>();

      foreach (var field in formFields)
      {
        try
        {
          var fieldName = _GetDocumentFieldName(field);

          // The match needs a space before "K_". For example, code text "X K_Name" qualifies and
          // "K_Name" does not. Fields whose code cannot be read are skipped.
          if (!fieldName.Contains(" K_"))
          {
            continue;
          }

          var wordField = new WordField(field, fieldName, WordFieldType.String);
          wordFields.Add(wordField);
        }
        catch (Exception)
        {
          
        }
      }

      foreach (var field in tables)
      {
        var fieldName = _GetProperty<string>(field, "Title");

        // Table titles need only contain "K_", with no leading space, and the stored name gets a
        // trailing space added.
        if (fieldName != null && fieldName.Contains("K_"))
        {
          var wordField = new WordField(field, fieldName + " ", WordFieldType.Table);
          wordFields.Add(wordField);
        }
      }
      return wordFields;
    }

    public bool FillInFields(IList<WordField> fields)
    {
      var isSuccessful = true;

      // Each field is tried independently. One failure marks the result false, but the loop
      // continues with the rest.
      foreach (var field in fields)
      {
        try
        {
          switch (field.FieldType)
          {
            case WordFieldType.String:
              _InsertValueToField(field.FieldObject, _wordApp, field.FieldString);
              break;
            case WordFieldType.Image:
              // FieldImage must be a string path; any other value becomes null and nothing is
              // inserted.
              _InsertPictureToField(field.FieldObject, _wordApp, field.FieldImage as string);
              break;
            case WordFieldType.Table:
              _FillPreDefinedTable(field.FieldObject, field.Table);
              break;
          }
        }
        catch (Exception)
        {
          isSuccessful = false;
        }
      }

      return isSuccessful;
    }

    static private void _InsertValueToField(object objField, object objApp, string textToInsert)
    {
      // Selecting the field first makes the application's Selection point at it, and TypeText then
      // writes there.
      _InvokeMethod(objField, "Select", null);
      var selection = _GetProperty(objApp, "Selection");

      if (!string.IsNullOrEmpty(textToInsert))
      {
        _InvokeMethod(selection, "TypeText", new object[] { textToInsert });
      }
      else
      {
        // Null or empty text types a single space instead.
        _InvokeMethod(selection, "TypeText", new object[] { " "});
      }
    }

    static private void _InsertPictureToField(object objField, object objApp, string imagePath)
    {
      _InvokeMethod(objField, "Select", null);
      var selection = _GetProperty(objApp, "Selection");
      var inlineShapes = _GetProperty(selection, "InlineShapes");

      // An empty path leaves the selected field as it is.
      if (!string.IsNullOrEmpty(imagePath))
        _InvokeMethod(inlineShapes, "AddPicture", new object[] { imagePath });
    }

    /// <summary>
    /// The table's last row serves as a template whose cell texts are the column keys, matched to
    /// InlineFieldContract.FieldName by position. Rows are 0-based list indexes, so row 0 is never
    /// written. For example, [Header, Template] with 3 items gets two rows inserted before
    /// Template, giving [Header, A, B, Template]. Items go into indexes 1, 2 and 3, so Template
    /// receives the last item. With no items, nothing changes.
    /// </summary>
    private void _FillPreDefinedTable(object table, List<List<InlineFieldContract>> objectCollection)
    {
      var rows = _GetProperty(table, "Rows");
      var lastRow = _GetProperty(rows, "Last");
      var headerCells = _GetListProperty(lastRow, "Cells").Select(s => _GetCellText(s)).ToList();
      var originalLastRow = _GetProperty(rows, "Last");
      var totalCount = objectCollection.Count;
      for (var i = 0; i < totalCount; i++)
      {
        var itemCollection = objectCollection[i];
        if (i < totalCount - 1)
        {
          _InvokeMethod(rows, "Add", new object[] { originalLastRow });
        }
        // Rows are re-read each time because the copy taken by _GetListProperty does not see rows
        // added later.
        var itemRow = _GetListProperty(table, "Rows")[i+1];
        var count = 0;
        var itemCells = _GetListProperty(itemRow, "Cells");
        foreach (var header in headerCells)
        {
          // A key with no matching contract writes "", which _InsertValueToField turns into a
          // space. A row with fewer cells than keys throws, and FillInFields catches it.
          var text = itemCollection.FirstOrDefault(o => o.FieldName == header)?.Value ?? "";
          _SetCellText(itemCells[count], text);
          count++;
        }
      }
    }

    private static string _GetCellText(object obj)
    {
      return _GetProperty<string>(_GetProperty(obj, "Range"), "Text")?.Replace("\r\u0007","");
    }

    private void _SetCellText(object obj, string text)
    {
      _InsertValueToField(_GetProperty(obj, "Range"), _wordApp, text);
    }
    
    /// <summary>
    /// Late-bound property read on the COM object's runtime type. The cast throws if the value is
    /// not a T.
    /// </summary>
    private static T _GetProperty<T>(object obj, string propertyName)
    {
      return (T)obj.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, obj, null);
    }

    private static object _GetProperty(object obj, string propertyName)
    {
      return obj.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, obj, null);
    }

    private static object _SetProperty(object obj, string propertyName)
    {
      return obj.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, obj, null);
    }

    // obj must be a late bound Word.Application, Document or Table object.
    private static object _InvokeMethod(object obj, string methodName, object[] args)
    {
      return obj.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, obj, args);
    }

    private static object _GetRange(object wordItem)
    {
      return wordItem.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, wordItem, null);
    }

    private object _GetStartOrEnd(object objRange, bool start)
    {
      var operation = start ? "Start" : "End";
      return objRange.GetType().InvokeMember(operation, BindingFlags.GetProperty, null, objRange, null);
    }

    private bool _FindAndSelectField(object objRange, string propertyName)
    {
      var formFields = _GetFields(objRange);

      object selectedField = null;

      // No break, so if several fields share the name, the last one is selected.
      foreach (var field in formFields)
      {
        if (_GetDocumentFieldName(field) == propertyName)
        {
          selectedField = field;
        }
      }

      if (selectedField == null)
      {
        return false;
      }
      _InvokeMethod(selectedField, "Select", null);
      return true;
    }

    static private string _GetDocumentFieldName(object objField)
    {
      var entry = _GetProperty(_GetProperty(objField, "Code"), "Text");
      return entry.ToString();
    }

    private List<object> _GetFields(object objWordItem)
    {
      return _GetListProperty(objWordItem, "Fields");
    }

    private List<object> _GetTables(object objWordItem)
    {
      return _GetListProperty(objWordItem, "Tables");
    }

    /// <summary>
    /// Copies a COM collection into a List so callers can count it and index it 0-based. The copy
    /// is fixed at call time.
    /// </summary>
    private List<object> _GetListProperty(object objWordItem, string propertyName)
    {
      var formFields = _GetProperty(objWordItem, propertyName);
      var fields = new List<object>();
      foreach (var field in formFields as IEnumerable)
      {
        fields.Add(field);
      }
      return fields;
    }

    private void _FillInRowLines(object objRange, object objWordApp, object objDocument, string value)
    {
      // Every field in the range receives the same value.
      var fields = _GetFields(objRange);
      foreach (var field in fields)
      {
        var fieldName = _GetDocumentFieldName(field);
        _InvokeMethod(field, "Select", null);
        _InsertValueToField(field, objWordApp, value);
      }
    }

    private List<object> _GetFieldsFromHeadersAndFooters(object wordDoc)
    {
      var fields = new List<object>();

      // Errors stop the section walk, but fields from sections already read are kept.
      try
      {
        var sections = wordDoc.GetType().InvokeMember("Sections", BindingFlags.GetProperty, null, wordDoc, null);
        
        foreach (var section in sections as IEnumerable)
        {
          fields.AddRange(_GetFieldsFromSectionHeaderAndFooters(section));
        }
      }
      catch (Exception)
      {
      
      }

      return fields;
    }

    private List<object> _GetFieldsFromSectionHeaderAndFooters(object objSection)
    {
      var objectsCollection = new List<object>();
      try
      {
        //"Headers" is always wdHeaderFooterPrimary, so only check Page Setup
        var objPageSetup = objSection.GetType().InvokeMember("PageSetup", BindingFlags.GetProperty, null, objSection, null);
        var iFirst = (int)objPageSetup.GetType().InvokeMember("DifferentFirstPageHeaderFooter", BindingFlags.GetProperty, null, objPageSetup, null);
        var iOdd = (int)objPageSetup.GetType().InvokeMember("OddAndEvenPagesHeaderFooter", BindingFlags.GetProperty, null, objPageSetup, null);
        // Any value other than 0 or 9999999 counts as enabled; for example, -1 gives true.
        var different1stPage = (iFirst == 0 || iFirst == 9999999) ? false : true;
        var different2ndPage = (iOdd == 0 || iFirst == 9999999) ? false : true;

        var objHeaders = objSection.GetType().InvokeMember("Headers", BindingFlags.GetProperty, null, objSection, null);
        var objFooters = objSection.GetType().InvokeMember("Footers", BindingFlags.GetProperty, null, objSection, null);
        // Index 1 is always read. Index 2 is read only when different1stPage is set, and index 3
        // only when different2ndPage is set.
        objectsCollection.AddRange(_GetFieldsFromHeaderOrFooter(objHeaders, 1));
        objectsCollection.AddRange(_GetFieldsFromHeaderOrFooter(objFooters, 1));

        if (different1stPage)
        {
          objectsCollection.AddRange(_GetFieldsFromHeaderOrFooter(objHeaders, 2));
          objectsCollection.AddRange(_GetFieldsFromHeaderOrFooter(objFooters, 2));
        }

        if (different2ndPage)
        {
          objectsCollection.AddRange(_GetFieldsFromHeaderOrFooter(objHeaders, 3));
          objectsCollection.AddRange(_GetFieldsFromHeaderOrFooter(objFooters, 3));
        }
      }
      catch (Exception)
      {
      }
      return objectsCollection;
    }

    private List<object> _GetFieldsFromHeaderOrFooter(object objHdrOrFtrColl, int EnumValue)
    {
      var fields = new List<object>();

      try
      {
        var headerOrFooter = objHdrOrFtrColl.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objHdrOrFtrColl, new object[] { EnumValue });

        // A header or footer linked to the previous section is skipped, so its shared content is
        // not collected again. Any error yields an empty list.
        if (!(bool)headerOrFooter.GetType().InvokeMember("LinkToPrevious", BindingFlags.GetProperty, null, headerOrFooter, null))
        {
          var objRange = headerOrFooter.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, headerOrFooter, null);
          fields.AddRange(_GetFields(objRange));
        }
      }
      catch (Exception)
      {
      }

      return fields;
    }
  }
}
