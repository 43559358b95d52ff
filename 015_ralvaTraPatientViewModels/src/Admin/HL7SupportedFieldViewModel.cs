/*
 * Lets a user paste an HL7 message, parse it through the patient data source and view three WPF
 * FlowDocuments: the fields that matched report fields, the supported fields the message left
 * unfilled, and the values the data source reports as unsupported. Everything runs from the parse
 * command. It parses MessageText in the direction given by Incoming, caches the matched fields in
 * _matchedReportFields and only then builds each document, because the unmatched document reads
 * that cache. Supported fields are gathered from the shared HL7 state by the message's type and
 * that type's segments. Parsing failures go to the shared state's Error instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.HL7;
using ralvaTra.Patient.HISBase;
using static ralvaTra.Patient.ViewModels.HL7State;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin {
  public class HL7SupportedFieldViewModel: HL7ViewModelBase {
    public Command ParseMessageCommand { get; private set; }
    public Command AddSupportCommand { get; private set; }
    /// <summary>
    /// Matched fields of the last parsed message. The field is null until the first parse, and both
    /// the matched and the unmatched table builders read it, so they can only run after it is
    /// filled.
    /// </summary>
    private List <LogToSimpleView> _matchedReportFields;
    private string _messageText;
    private string _resultText;
    private string _sendToAddress;
    private string _sendToPort;
    private FlowDocument _matchedFieldDoc;
    private FlowDocument _unMatchedFieldDoc;
    private FlowDocument _unSupportedValuesDoc;
    /// <summary>
    /// Direction flag passed to ParseMessage and used to pick supported fields. Setting the current
    /// value again raises no notification.
    /// </summary>
    private bool _incoming;
    public HL7SupportedFieldViewModel(IPatientData source, PatientStateManager state) : base(source, state) {
      this.ParseMessageCommand = new Command(OnCanParseMessage, OnExecuteParseMessage);
      this.AddSupportCommand = new Command(OnCanAddSupport, OnExecuteAddSupport);
      // Preloads a sample message so the parse command has input straight away. Its segments are
      // separated by CR LF.
      MessageText = "MSH|^~|JALNOVEX_HIS|JALNOVEX_HIS|GLIMS|Rannsóknarsvið JALNOVEX|201010041600||ADT^A01||P|2.4|||AL|NE|ÍSL\r\nEVN|A01|201010041553\r\nPID|||1111111119||Prufusjúklingur|||1|||Testgata\u00A0 7^^^^101\r\nPV1|359072|11|lyf2_krabb_11E^Ga^1||||1541||||||||||||348190|||||||||||||||||||||||||201010041553\r\n";
      this._matchedReportFields = null;
    }

    public void OnExecuteAddSupport() {
    }

    public bool OnCanAddSupport() {
      return true;
    }

    public bool OnCanParseMessage() {
      return true;
    }

    /// <summary>
    /// Runs inside a WaitCursor whose disposal restores the cursor even when a step throws. Any
    /// exception is stored in State.Error, which can leave MatchedFieldDoc updated while the later
    /// documents still show the previous message.
    /// </summary>
    public void OnExecuteParseMessage() {
      try {
        using(new WaitCursor(false)) {
          MessageLog mlog = this._PatientDataSource.ParseMessage(this.MessageText, this.Incoming);
          // This has to come before the document builders, because the matched document and the
          // unmatched document both read this cached list.
          this._matchedReportFields = this._PatientDataSource.MatchedReportFields(mlog).ToList();
          this.MatchedFieldDoc = this._GenerateMatchedFieldDoc();
          this.UnMatchedFieldDoc = this._GenerateUnMatchedFieldDoc(mlog);
          this.UnSupportedValuesDoc = this._GenerateUnSupportedValues(mlog);
          this._SendPropertyChanged("MatchedFieldDoc");
          this._SendPropertyChanged("UnMatchedFieldDoc");
          this._SendPropertyChanged("UnSupportedValuesDoc");
        }
      } catch(Exception e) {
        State.Error = e;
      }
    }

    /// <summary>
    /// Setur saman texta fyrir skeyti sem ekki passa
    /// </summary>
    private FlowDocument _GenerateUnSupportedValues(MessageLog mlog) {
      // The result is an empty paragraph followed by one row per value the data source flags as
      // unsupported. With no such values, the table still has its column but no rows.
      FlowDocument newDoc = new FlowDocument();
      Paragraph p = new Paragraph();
      newDoc.Blocks.Add(p);
      List <SubComponentLog> unmatch = this._PatientDataSource.UnSupportedValues(mlog).ToList();
      Table t = _GetTable(unmatch);
      if(t != null) {
        newDoc.Blocks.Add(t);
      }
      return newDoc;
    }
    /// <summary>
    /// Setur saman texta fyrir skeyti sem ekki passa
    /// </summary>
    private FlowDocument _GenerateUnMatchedFieldDoc(MessageLog mlog) {
      // Same layout as the unsupported-values document, but listing supported fields that found no
      // match in the parsed message.
      FlowDocument newDoc = new FlowDocument();
      Paragraph p = new Paragraph();
      newDoc.Blocks.Add(p);
      Table t = this._AddToSupportedUnmatchedTable(mlog);
      if(t != null) {
        newDoc.Blocks.Add(t);
      }
      return newDoc;
    }

    /// <summary>
    /// Relies on _matchedReportFields being set. The object initializer adds the paragraph first
    /// and the table after it, which fixes their order in the document.
    /// </summary>
    private FlowDocument _GenerateMatchedFieldDoc() {
      Paragraph p = new Paragraph();
      FlowDocument newDoc = new FlowDocument {
        Blocks = {
          p,
          this._AddToMatchedTable(this._matchedReportFields)
        }
      };
      return newDoc;
    }

    /// <summary>
    /// Each row gets two cells. Even j (column 0) holds the default simple-field value looked up by
    /// the field's SimpleFieldId, and odd j (column 1) holds the logged value. For example, two
    /// matched fields give two rows of name and value cells. Row i is read back right after being
    /// appended, so the indices stay aligned.
    /// </summary>
    private Table _AddToMatchedTable(List < LogToSimpleView > logValues) {
      var items = new DataHelper().GetDefaultSimpleFieldValues();
      var t = new Table();
      // FindResource throws when no TableStyleHL7 resource is found, so every table builder here
      // needs that style in the application resources.
      t.Style = (Style)Application.Current.FindResource("TableStyleHL7");
      int intColumns = 2;
      int total = logValues.Count();
      for(int i = 0; i < intColumns; i++) {
        t.Columns.Add(new TableColumn());
      }
      t.RowGroups.Add(new TableRowGroup());
      for(int i = 0; i < total; i++) {
        t.RowGroups[0].Rows.Add(new TableRow());
        TableRow r = t.RowGroups[0].Rows[i];
        // iterate cells of the row
        for(int j = 0; j < intColumns; j++) {
          if((j % 2) == 0) {
            r.Cells.Add(new TableCell(new Paragraph(new Run(items[logValues[i].SimpleFieldId].ToString()))));
          } else {
            r.Cells.Add(new TableCell(new Paragraph(new Run(logValues[i].Value.ToString()))));
          }
        }
      }
      return t;
    }

    private List < LogToSimpleView > _GetMatchedLogFields( MessageLog mlog) {
      return HL7Context.NewContext.LogToSimpleViews.Where(l => l.MessageLogId == mlog.MessageLogId).Where(u => u.Incoming == mlog.Incoming).Where(u => u.SimpleFieldId != 57).ToList();
    }

    private List < ActiveToSimpleView > _GetSupportedReportFields(MessageLog mlog) {
      // núna vantar mig listann af þekktum skeytum og skýrslan completely
      var reportCount = this.State.HL7State.MessageToSegments.Where(u => u.MessageTypeId == mlog.MessageTypeId).ToList();
      var supported = new List < ActiveToSimpleView > ();
      foreach(var mtos in reportCount) {
        supported.AddRange(this.State.HL7State.ActiveToSimpleViews.Where(u => u.SegmentTypeId == mtos.SegmentTypeId && u.Incoming == this.Incoming).ToList());
      }
      return supported;
    }

    private Table _AddToSupportedUnmatchedTable(MessageLog mlog) {
      // Hér nær ég í lista af öllu sem ég styð
      List < ActiveToSimpleView > supported = this._GetSupportedReportFields(mlog);
      // Keeps each supported field whose ActiveSubComponentId appears in no matched field,
      // comparing it against the whole matched list. Example: supported ids 1, 2, 3 with matched
      // id 2 leave rows for 1 and 3.
      var list = new List < ActiveToSimpleView > ();
      foreach(var item in supported) {
        if(this._matchedReportFields.FirstOrDefault(u => u.ActiveSubComponentId == item.ActiveSubComponentId) == null) {
          list.Add(item);
        }
      }
      var t = new Table();
      t.Style = (Style)Application.Current.FindResource("TableStyleHL7");
      int total = list.Count();
      t.Columns.Add(new TableColumn());
      t.RowGroups.Add(new TableRowGroup());
      for(int i = 0; i < total; i++) {
        t.RowGroups[0].Rows.Add(new TableRow());
        t.RowGroups[0].Rows[i].Cells.Add(new TableCell(new Paragraph(new Run(list[i].SimpleField.ToString()))));
      }
      return t;
    }

    /// <summary>
    /// Builds one single-column row per SubComponentLog, showing its Value. An empty list gives a
    /// table with a column and no rows.
    /// </summary>
    private static Table _GetTable(List < SubComponentLog > unmatch) {
      var t = new Table();
      t.Style = (Style)Application.Current.FindResource("TableStyleHL7");
      int total = unmatch.Count();
      t.Columns.Add(new TableColumn());
      t.RowGroups.Add(new TableRowGroup());
      for(int i = 0; i < total; i++) {
        t.RowGroups[0].Rows.Add(new TableRow());
        t.RowGroups[0].Rows[i].Cells.Add(new TableCell(new Paragraph(new Run(unmatch[i].Value.ToString()))));
      }
      return t;
    }

    /// <summary>
    /// Nota seinasta skeyta og finn öll svið sem passa við skeytið
    /// </summary>
    private List < LogToSimpleView > _GetSupportedUnmatchedFields() {
      if(LogState.SubComponentLogs.Count() == 0) {
        return null;
      }
      var mlog = LogState.MessageLogs.FirstOrDefault();
      MALinkEntities context = HL7Context.NewContext;
      long lastMessageLogId = context.MessageLogs.OrderByDescending(u => u.MessageLogId).First().MessageLogId;
      // simpleFieldId 57 is the SimpleField Id of unknownfield
      return context.LogToSimpleViews.Where(l => l.MessageLogId == lastMessageLogId).Where(u => u.Incoming == mlog.Incoming).Where(u => u.SimpleFieldId == 57).ToList();
    }

    public string MessageText {
      get {
        return this._messageText;
      }
      set {
        this._messageText = value;
      }
    }

    public string ResultText {
      get {
        return this._resultText;
      }
      set {
        this._resultText = value;
        this._SendPropertyChanged("ResultText");
      }
    }

    public string SendToAddress {
      get {
        return this._sendToAddress;
      }
      set {
        this._sendToAddress = value;
        this._SendPropertyChanged("SendToAddress");
      }
    }

    public string SendToPort {
      get {
        return this._sendToPort;
      }
      set {
        this._sendToPort = value;
        this._SendPropertyChanged("SendToPort");
      }
    }

    public FlowDocument MatchedFieldDoc {
      get {
        return this._matchedFieldDoc;
      }
      set {
        if(value == this._matchedFieldDoc) {    
          return;
        }
        this._matchedFieldDoc = value;
        this._SendPropertyChanged("MatchedFieldDoc");
      }
    }

    public FlowDocument UnMatchedFieldDoc {
      get {
        return this._unMatchedFieldDoc;
      }
      set {
        if(value == this._unMatchedFieldDoc) {    
          return;
        }
        this._unMatchedFieldDoc = value;
        this._SendPropertyChanged("UnMatchedFieldDoc");
      }
    }

    public FlowDocument UnSupportedValuesDoc {
      get {
        return this._unSupportedValuesDoc;
      }
      set {
        if(value == this._unSupportedValuesDoc) {    
          return;
        }
        this._unSupportedValuesDoc = value;
        this._SendPropertyChanged("UnSupportedValuesDoc");
      }
    }

    public bool Incoming {
      get {
        return this._incoming;
      }
      set {
        if(value == this._incoming) {
          return;
        }
        this._incoming = value;
        this._SendPropertyChanged("Incoming");
      }
    }

    protected override void _StaticHL7DataRefreshed(HL7RefreshHint hint) {
    }

    protected override void _StaticDataRefreshed(RefreshHint hint) {
    }
  }
}
