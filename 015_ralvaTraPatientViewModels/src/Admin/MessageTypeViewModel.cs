/*
 * Builds a checklist showing which message types an HL7 server handles. Assigning HL7Server
 * rebuilds the list: each non-incoming message type from the shared HL7 state becomes an unchecked
 * entry, and entries whose id appears among the server's message types are then checked. The
 * finished array is published through MessageTypeSupports. SupportedMessageTypes reads back the
 * ids whose Supported flag is currently set, including any later changes to that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.HL7;

namespace ralvaTra.Patient.ViewModels.Admin {
  public class MessageTypeViewModel: HL7ViewModelBase {
    private HL7Server _server;
    private MessageTypeSupport[] _supports;
    /// <summary>
    /// Copies the message type's id and name once, at construction. Supported is the only member
    /// that can change afterwards.
    /// </summary>
    public class MessageTypeSupport {
      public int MessageTypeId { get; private set; }
      public string MessageTypeName { get; private set; }
      public bool Supported { get; set; }

      public MessageTypeSupport(MessageType type) {
        this.MessageTypeId = type.MessageTypeId;
        this.MessageTypeName = type.Name;
        this.Supported = false;
      }
    }

    public MessageTypeViewModel(IPatientData source, PatientStateManager state): base(source,state) {}

    public HL7Server HL7Server {
      get {
        return this._server;
      }
      set {
        this._server = value;
        this._BuildMessageTypeSupports();
      }
    }

    private void _BuildMessageTypeSupports() {
      try {
        // A missing server or missing message types clears the list to null instead of building a
        // partial one.
        if(this._server == null) {
          this.MessageTypeSupports = null;
          return;
        }
        if(this.State.HL7State.MessageTypes == null) {
          this.MessageTypeSupports = null;
          return;
        }
        var l = new List < MessageTypeSupport > ();
        // Only non-incoming types get entries, so a server message type that is incoming finds no
        // entry below and is skipped.
        foreach(var type in this._GetMessageTypes(false)) {
          l.Add(new MessageTypeSupport(type));
        }
        // Þá fer ég í gegnum þau sem eru studd
        foreach(var type in this._server.MessageTypes) {
          var ts = l.FirstOrDefault(t => t.MessageTypeId == type.MessageTypeId);
          if(ts != null) {
            ts.Supported = true;
          }
        }
        this.MessageTypeSupports = l.ToArray();
      } catch(Exception e) {
        this.State.Error = e;
      }
    }

    public MessageTypeSupport[] MessageTypeSupports {
      get {
        return this._supports;
      }
      set {
        this._supports = value;
        this._SendPropertyChanged("MessageTypeSupports");
      }
    }

    /// <summary>
    /// Needs MessageTypeSupports to be non-null. The loop cannot run over the null list left when
    /// no server or no message types are available.
    /// </summary>
    public int[] SupportedMessageTypes {
      get {
        var l = new List < int > ();
        foreach(var c in this.MessageTypeSupports) {
          if(c.Supported) {
            l.Add(c.MessageTypeId);
          }
        }
        return l.ToArray();
      }
    }

    protected override void _StaticDataRefreshed(RefreshHint hint) {
    }

    protected override void _StaticHL7DataRefreshed(HL7State.HL7RefreshHint hint) {
    }
  }
}
