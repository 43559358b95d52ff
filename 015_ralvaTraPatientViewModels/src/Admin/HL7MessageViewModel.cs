/*
 * Drives an admin screen that links HL7 message components to simple fields, for either the
 * incoming or the outgoing direction. Choices cascade: the direction gives the message types, the
 * message type gives segment types, the segment type gives setup segments (one per component
 * type), and the chosen setup segment gives setup components (one per composite position), each of
 * which can be linked to a simple field. Lists are read from State.HL7State and rebuilt when a
 * selection changes; only the setup segments are cached, in _setupSegments, which is cleared when
 * its inputs change or HL7 data is refreshed. Commands write through _PatientDataSource, ask
 * HL7State to refresh, and report exceptions through State.Error instead of throwing.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.HL7;
using ConnectionStatus = ralvaTra.Patient.Data.HL7.ConnectionStatus;
using ralvaTra.Patient.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin {
    public class HL7MessageViewModel : HL7ViewModelBase {
        /// <summary>
        /// Set by the SelectedSimpleField setter on every change, including changes made while
        /// SimpleFields is being read; ExecuteSaveLink writes a field id to the data source only
        /// when this is true.
        /// </summary>
        private bool _simpleFieldChanged;
        private string _testMessageText;
        private MessageType _selectedMessageType;
        private SegmentType _selectedSegmentType;
        private bool _isIncomingMessage;
        private SetupSegment _selectedSetupSegment;
        /// <summary>
        /// Cache behind SetupSegments; null means the next read rebuilds it.
        /// </summary>
        private SetupSegment[] _setupSegments;
        /// <summary>
        /// The entry picked in the SetupComponents list; _selectedSetupComponent holds the one
        /// being edited, taken from it through Tools.Copy.
        /// </summary>
        private SetupComponent _listSelectedSetupComponent;
        private SetupComponent _selectedSetupComponent;
        private SimpleField _selectedSimpleField;
        private SimpleField[] _simpleFields;

        public Command TestMessageCommand  { get; private set; }
        public Command SaveLinkCommand     { get; private set; }
        public Command CancelSetupComponentCommand  { get; private set; }
        public Command DeleteLinkCommand  { get; private set; }

        public HL7MessageViewModel(IPatientData source, PatientStateManager state)
          : base(source, state) {
            // Setting the direction runs the whole selection cascade (message type, segment type,
            // setup segments) before the commands exist and before HL7State events are subscribed.
            IsIncomingMessage = true;
            this.TestMessageCommand = new Command(this.CanTestMessage, this.ExecuteTestMessage);
            this.SaveLinkCommand = new Command(this.CanSaveLink, this.ExecuteSaveLink);
            this.DeleteLinkCommand = new Command(this.CanDeleteLink, this.ExecuteDeleteLink);
            this.CancelSetupComponentCommand = new Command(this.CanCancelSetup, this.ExecuteCancelSetup);

            // Reset after the cascade above, because any read of SimpleFields during it can set
            // this flag through SelectedSimpleField.
            _simpleFieldChanged = false;
            // Only ConnectionStatus changes are forwarded; other HL7State property changes are
            // ignored here.
            this.State.HL7State.PropertyChanged += HL7State_PropertyChanged;
        }

        public bool CanDeleteLink() {
            return true;
        }
        public void ExecuteDeleteLink() {
            try {
                using (new WaitCursor(false)) {
                    // Filters by the component type of the selected setup segment; the next step
                    // picks the entry for the current direction.
                    var activeComponentsTemp = State.HL7State.ActiveComponents
                        .Where(u => u.ComponentTypeId == SelectedSetupSegment.ComponentTypeId).ToList();
                    if (activeComponentsTemp.Count() > 0) {
                        var activeComponentId = activeComponentsTemp.FirstOrDefault(u => u.Incoming == IsIncomingMessage).ActiveComponentId;
                        // The edited component is stored with this fixed field id against the
                        // selected message type and the found active component, and all HL7 data
                        // is then reloaded.
                        SelectedSetupComponent.SimpleFieldId = 57;
                        _PatientDataSource.UpdateSetupComponent(SelectedSetupComponent, SelectedMessageType.MessageTypeId, activeComponentId);
                        this.State.HL7State.RefreshStaticDataHL7(HL7State.HL7RefreshHint.AllHl7);
                    }
                }
            } catch (Exception ex) {
                // The using block is left before this runs, so the wait cursor is disposed even
                // when a step fails.
                this.State.Error = ex;
            }
        }
        private void HL7State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "ConnectionStatus") {
                // Re-raised so bindings to this view model's ConnectionStatus update; the value
                // itself is always read live from HL7State.
                this._SendPropertyChanged("ConnectionStatus");
            }
        }
        public ConnectionStatus ConnectionStatus {
            get { return this.State.HL7State.ConnectionStatus; }
        }

        public bool CanCancelSetup() {
            return true;
        }
        public void ExecuteCancelSetup() {
            ListSelectedSetupComponent = null;
            SelectedSetupComponent = null;
            // Raised explicitly because both setters skip notification when the value is already
            // null.
            _SendPropertyChanged("ListSelectedSetupComponent");
            _SendPropertyChanged("SelectedSetupComponent");
        }

        public bool CanSaveLink() {
            return true;
        }
        public void ExecuteSaveLink() {
            try {
                using (new WaitCursor(false)) {
                    // Looks for an active component of the selected component type in the current
                    // direction; if none exists, one is created with a new Guid and added through
                    // the data source, so the link always has an active component id to attach to.
                    var activeComponentsTemp = State.HL7State.ActiveComponents
                        .Where(u => u.ComponentTypeId == SelectedSetupSegment.ComponentTypeId && u.Incoming == IsIncomingMessage).ToList();
                    Guid activeComponentId;
                    if (activeComponentsTemp.Count() > 0) {
                        activeComponentId = activeComponentsTemp.FirstOrDefault(u => u.Incoming == IsIncomingMessage).ActiveComponentId;
                    } else {
                        var activeComponent = new ActiveComponent();
                        activeComponent.ActiveComponentId = Guid.NewGuid();
                        activeComponent.ComponentTypeId = SelectedSetupSegment.ComponentTypeId;
                        activeComponent.Incoming = IsIncomingMessage;
                        activeComponentId = activeComponent.ActiveComponentId;
                        this._PatientDataSource.AddActiveComponent(activeComponent);
                    }

                    // The chosen field id is written to both the edited component and the list
                    // entry, so the list entry matches what is saved.
                    if (_simpleFieldChanged) {
                        SelectedSetupComponent.SimpleFieldId = SelectedSimpleField.SimpleFieldId;
                        ListSelectedSetupComponent.SimpleFieldId = SelectedSimpleField.SimpleFieldId;
                        _PatientDataSource.UpdateSetupComponent(SelectedSetupComponent, SelectedMessageType.MessageTypeId, activeComponentId);
                    }

                    // All HL7 static data is reloaded whether or not a field changed.
                    if (_simpleFieldChanged) {
                        this.State.HL7State.RefreshStaticDataHL7(HL7State.HL7RefreshHint.AllHl7);
                    } else {
                        this.State.HL7State.RefreshStaticDataHL7(HL7State.HL7RefreshHint.AllHl7);
                    }
                }
            } catch (Exception ex) {
                this.State.Error = ex;
            }
        }

        public bool CanTestMessage() {
            return true;
        }
        public void ExecuteTestMessage() {
            try {
                using (new WaitCursor(false)) {
                    // Builds a sample message for the selected message type and current direction;
                    // with no message type selected this throws and the error lands in
                    // State.Error.
                    string test = this._PatientDataSource.GetMessage(SelectedMessageType.MessageTypeId, 0, IsIncomingMessage);
                    TestMessageText = test;
                }
            } catch (Exception ex) {
                this.State.Error = ex;
            }
        }

        public string TestMessageText {
            get { return _testMessageText; }
            set {
                if (_testMessageText == value) {
                    return;
                }
                _testMessageText = value;
                _SendPropertyChanged("TestMessageText");
            }
        }

        public MessageType SelectedMessageType {
            get { return _selectedMessageType; }
            set {
                try {
                    // Null is ignored, so once a message type is set it cannot be cleared through
                    // this setter.
                    if (value == null) {
                        return;
                    }
                    if (_selectedMessageType == value) {
                        return;
                    }
                    _selectedMessageType = value;
                    SelectedSetupComponent = null;
                    _SendPropertyChanged("SelectedMessageType");
                    _SendPropertyChanged("SegmentTypes");
                    TestMessageText = "";
                    // If the new type has no segment types, FirstOrDefault gives null, which
                    // SelectedSegmentType ignores, so the previous segment type stays selected.
                    SelectedSegmentType = SegmentTypes.FirstOrDefault();
                } catch (Exception ex) {
                    this.State.Error = ex;
                }
            }
        }
        /// <summary>
        /// Recomputed on every read from the base lookup for the current direction; nothing is
        /// cached.
        /// </summary>
        public MessageType[] MessageTypes {
            get {
                return this._GetMessageTypes(IsIncomingMessage);
            }
        }

        public SegmentType SelectedSegmentType {
            get { return _selectedSegmentType; }
            set {
                try {
                    if (value == null) {
                        return;
                    }
                    if (_selectedSegmentType == value) {
                        return;
                    }
                    _selectedSegmentType = value;
                    this._SendPropertyChanged("SelectedSegmentType");
                    _setupSegments = null;
                    this._SendPropertyChanged("SetupSegments");
                    // Notifying SetupSegments lets bound views read the getter, which refills
                    // _setupSegments; the first setup segment is auto-selected only if such a read
                    // happened during that notification.
                    if (_setupSegments != null) {
                        SelectedSetupSegment = _setupSegments.FirstOrDefault();
                    }
                } catch (Exception ex) {
                    this.State.Error = ex;
                }
            }
        }
        /// <summary>
        /// Empty when no message type is chosen; null after an exception has been stored in
        /// State.Error.
        /// </summary>
        public SegmentType[] SegmentTypes {
            get {
                try {
                    if (this.SelectedMessageType == null) {
                        return new SegmentType[0];
                    }
                    return this._GetSegmentTypes(this.SelectedMessageType.MessageTypeId);
                } catch (Exception ex) {
                    this.State.Error = ex;
                }
                return null;
            }
        }

        public bool IsIncomingMessage {
            get {
                return _isIncomingMessage;
            }
            set {
                // There is no equality check, so every assignment, even of the same value,
                // re-raises notifications and revalidates the message type.
                _isIncomingMessage = value;
                this._SendPropertyChanged("IsIncomingMessage");
                _SendPropertyChanged("MessageTypes");
                if (this.SelectedMessageType == null) {
                    this.SelectedMessageType = MessageTypes.FirstOrDefault();
                }
                // Keeps the selected message type only if it also exists for the new direction,
                // matched by MessageTypeId: switching to outgoing with type 5 selected keeps it
                // only if an outgoing type has id 5, otherwise the first outgoing type is chosen.
                if (MessageTypes.FirstOrDefault(u => u.MessageTypeId == this.SelectedMessageType.MessageTypeId) == null) {
                    this.SelectedMessageType = MessageTypes.FirstOrDefault();
                }
                // Setup segments depend on the direction, so the cache is dropped and both
                // dependent lists are re-announced.
                _setupSegments = null;
                _SendPropertyChanged("SetupSegments");
                _SendPropertyChanged("SetupComponents");
            }
        }

        public SetupSegment SelectedSetupSegment {
            get { return _selectedSetupSegment; }
            set {
                if (_selectedSetupSegment == value) {
                    return;
                }
                _selectedSetupSegment = value;
                _SendPropertyChanged("SelectedSetupSegment");
                _SendPropertyChanged("SetupComponents");
                // Changing the segment clears the list selection, which through its setter also
                // re-derives SelectedSetupComponent.
                ListSelectedSetupComponent = null;
            }
        }
        public SetupSegment[] SetupSegments {
            get {
                try {
                    // A missing segment type or message type yields an empty array and clears the
                    // cache, so a later read rebuilds it.
                    if ((SelectedSegmentType == null) || (SelectedMessageType == null)) {
                        _setupSegments = null;
                        return new SetupSegment[0];
                    }
                    if (_setupSegments == null) {
                        _setupSegments = _GetSetupSegment(SelectedSegmentType.SegmentTypeId, IsIncomingMessage, SelectedMessageType.MessageTypeId);
                    }
                    return _setupSegments;
                } catch (Exception ex) {
                    this.State.Error = ex;
                }
                return null;
            }
            // Assigning null forces the next read to rebuild; _StaticHL7DataRefreshed uses this.
            set { _setupSegments = value; }
        }

        public SetupComponent ListSelectedSetupComponent {
            get {
                return _listSelectedSetupComponent;
            }
            set {
                if (_listSelectedSetupComponent == value) {
                    return;
                }
                _listSelectedSetupComponent = value;
                // The editor works on SelectedSetupComponent, produced by Tools.Copy from the list
                // item; ExecuteSaveLink later writes the chosen field id to both.
                SelectedSetupComponent = Tools.Copy<SetupComponent>(ListSelectedSetupComponent);
                _SendPropertyChanged("ListSelectedSetupComponent");
                // Announcing SimpleFields makes bound views re-read it, which reselects
                // SelectedSimpleField to match the new component.
                _SendPropertyChanged("SimpleFields");
            }
        }
        public SetupComponent SelectedSetupComponent {
            get {
                return _selectedSetupComponent;
            }
            set {
                if (_selectedSetupComponent == value) {
                    return;
                }
                _selectedSetupComponent = value;
                _SendPropertyChanged("SelectedSetupComponent");
            }
        }
        public SetupComponent[] SetupComponents {
            get {
                try {
                    if ((SelectedMessageType == null) || (SelectedSetupSegment == null)) {
                        return new SetupComponent[0];
                    }
                    // Rebuilt on every read with new SetupComponent objects and new
                    // SetupComponentId Guids, so two reads never share instances.
                    return _GetSetupComponents(SelectedMessageType.MessageTypeId, SelectedSetupSegment.ComponentTypeId, IsIncomingMessage);
                } catch (Exception ex) {
                    this.State.Error = ex;
                }
                return null;
            }
        }

        public SimpleField SelectedSimpleField {
            get { return _selectedSimpleField; }
            set {
                if (_selectedSimpleField == value) {
                    return;
                }
                _selectedSimpleField = value;
                _SendPropertyChanged("SelectedSimpleField");
                // Set on any change, including to null and including selections made by the
                // SimpleFields getter; nothing here resets it.
                _simpleFieldChanged = true;
            }
        }

        public SimpleField[] SimpleFields {
            get {
                if (State.HL7State.SimpleFields != null) {
                    // Reading this has side effects: it first selects the first field, then, while
                    // a component is being edited, the field whose id matches that component (null
                    // if none matches). Each change goes through the SelectedSimpleField setter
                    // and so sets _simpleFieldChanged.
                    SelectedSimpleField = State.HL7State.SimpleFields.FirstOrDefault();
                    _simpleFields = this.State.HL7State.SimpleFields.ToArray();
                    if (SelectedSetupComponent != null) {
                        SelectedSimpleField = _simpleFields.Where(u => u.SimpleFieldId == SelectedSetupComponent.SimpleFieldId).FirstOrDefault();
                    }
                    return _simpleFields;
                }
                return null;
            }
        }

        /// <summary>
        /// Builds one SetupSegment per component type of the segment type, each with a new Guid.
        /// Supported means an active component exists for that type and direction; InUse also needs
        /// at least one ActiveToSimpleViews row for that type in the current direction. Errors go
        /// to State.Error and give an empty array.
        /// </summary>
        private SetupSegment[] _GetSetupSegment(int segmentTypeId, bool isIncomingMessage, int messageTypeId) {
            try {
                var componentsTemp = State.HL7State.ComponentTypes.Where(u => u.SegmentTypeId == segmentTypeId).ToList();
                List<SetupSegment> ss = new List<SetupSegment>();
                foreach (var tempComponentType in componentsTemp) {
                    var tempSetup = new SetupSegment();
                    tempSetup.SetupSegmentId = Guid.NewGuid();
                    tempSetup.ComponentTypeId = tempComponentType.ComponentTypeId;
                    tempSetup.ComponentType = tempComponentType.Name;
                    var activeComponent = State.HL7State.ActiveComponents.Where(a => a.ComponentTypeId == tempComponentType.ComponentTypeId).Where(b => b.Incoming == isIncomingMessage).FirstOrDefault();
                    tempSetup.Supported = activeComponent != null;
                    if (tempSetup.Supported) {
                        tempSetup.InUse = State.HL7State.ActiveToSimpleViews.Where(u => u.ComponentTypeId == tempComponentType.ComponentTypeId).Where(u => u.Incoming == IsIncomingMessage).Count() > 0;
                    } else {
                        tempSetup.InUse = false;
                    }
        
                    ss.Add(tempSetup);            
                }
                return ss.ToArray();
            } catch(Exception ex) {
                State.Error = ex;
            }
            return new SetupSegment[0];
        }
        /// <summary>
        /// Inner join of SegmentTypes with the message's MessageToSegments links: the result
        /// follows SegmentTypes order, and a segment type linked twice appears twice.
        /// </summary>
        private SegmentType[] _GetSegmentTypes(int messageTypeId) {
            var pickLinks = State.HL7State.MessageToSegments.Where(a => a.MessageTypeId == messageTypeId).ToList();
            var sts = State.HL7State.SegmentTypes;
            return sts.Join(pickLinks,
                             m => m.SegmentTypeId,
                             m2s => m2s.SegmentTypeId,
                             (m, m2s) => m).ToArray();
        }
        private SetupComponent[] _GetSetupComponents(int messageTypeId, int componentTypeId, bool isIncomingMessage) {
            try {
                // One SetupComponent per saved link row for this direction and component type,
                // with stored indices shifted by _GetIndex; _PopulateAllSetup then matches these
                // to composite positions.
                var activeSetup = State.HL7State.ActiveToSimpleViews.Where(u => u.Incoming == isIncomingMessage).Where(r => r.ComponentTypeId == componentTypeId).ToList();
                List<SetupComponent> scs = new List<SetupComponent>();
                foreach (var tempActive in activeSetup) {
                    var tempSetup = new SetupComponent();
                    tempSetup.SimpleFieldId = tempActive.SimpleFieldId;
                    tempSetup.ChildCompositeIndex = _GetIndex(tempActive.ChildIndex);
                    tempSetup.ParentCompositeIndex = _GetIndex(tempActive.ParentIndex);
                    tempSetup.ActiveSubComponentId = tempActive.ActiveSubComponentId;
                    tempSetup.Description = tempActive.Description;
                    tempSetup.GrandChildCompositeIndex = -1;
                    tempSetup.SetupComponentId = Guid.NewGuid();
                    scs.Add(tempSetup);
                }
                return _PopulateAllSetup(scs.ToArray(), componentTypeId);
            } catch (Exception ex) {
                State.Error = ex;
            }
            return new SetupComponent[0];
        }
        private SetupComponent[] _PopulateAllSetup(SetupComponent[] ss, int componentTypeId) {
            var co = new CompositeHelper(this.State.HL7State.Composites, this.State.HL7State.CompositeToComposites);
            // Single and First throw when the component type or its composite is missing, and
            // Single also throws on duplicates; _GetSetupComponents catches this into State.Error.
            int MainCompositeId = this.State.HL7State.ComponentTypes.Where(u => u.ComponentTypeId == componentTypeId).Single().CompositeId;
            var compositeDescription = this.State.HL7State.Composites.Where(u => u.CompositeId == MainCompositeId).First().Description;
            // Populate fills co.Containers with the positions of the main composite; the result
            // has one SetupComponent per container, in container order.
            co.Populate(componentTypeId, MainCompositeId);
            var cc = co.Containers;

            List<SetupComponent> dcc = new List<SetupComponent>();
            foreach (var tempC in cc) {
                // A saved link at this position is reused; otherwise a new empty SetupComponent
                // represents an unlinked position.
                var sc = _GetSetupComponent(tempC, ss);
                
                if (sc == null) {
                    sc = new SetupComponent();
                } 
                // Positive ids are resolved to the field's Name from SimpleFields; other ids show
                // an empty name.
                if (sc.SimpleFieldId > 0) {
                    sc.SimpleField = this.State.HL7State.SimpleFields.FirstOrDefault(u => u.SimpleFieldId == sc.SimpleFieldId).Name;
                }
                else {
                    sc.SimpleField = "";
                }
                
                
                // Indices and description always come from the container, overwriting whatever the
                // saved link held.
                sc.ParentCompositeIndex = tempC.ParentIndex;
                sc.ChildCompositeIndex = tempC.ChildIndex;
                sc.Description = tempC.CompositeDesc;
                dcc.Add(sc);
            }
            return dcc.ToArray();
        }
        private SetupComponent _GetSetupComponent(CompositeContainer cc, SetupComponent[] ss) {
            List<SetupComponent> paired = ss.Where(u => u.ParentCompositeIndex == cc.ParentIndex).ToList();
            if (paired.Count == 0) {
                return null;
            }
            // The first pairing's child index decides the mode. A -1 child is matched only by
            // containers with ChildIndex ≤0. Other cases fall through to FirstOrDefault, which
            // returns null when nothing matches.
            if (paired[0].ChildCompositeIndex == -1) {
                if (cc.ChildIndex <= 0) {
                    return paired.FirstOrDefault();
                }
            } else {
                return paired.FirstOrDefault(u => u.ChildCompositeIndex == cc.ChildIndex);
            }
            // Reached only when the first pairing has child -1 and the container's child index is
            // above 0; it then looks for a component with the same parent and exactly this child
            // index, so a container at parent 2, child 1 matches only a link stored with parent 2,
            // child 1.
            return ss.Where(u => u.ChildCompositeIndex == cc.ChildIndex).Where(i => i.ParentCompositeIndex == cc.ParentIndex).FirstOrDefault();
        }
        /// <summary>
        /// Shifts a stored index down by one with -1 as the floor: 3 becomes 2, 1 becomes 0, and 0
        /// or any negative becomes -1.
        /// </summary>
        private int _GetIndex(int index) {
            return Math.Max(index - 1, -1);
        }

        protected override void _StaticDataRefreshed(RefreshHint hint) {
            if (hint == RefreshHint.HL7MessageType) {
                this._SendPropertyChanged("MessageTypes");
            }
            if (hint == RefreshHint.HL7ValidateMessage) {
                // After validation with no message type chosen, the direction is reset to
                // incoming, which reruns the full selection cascade; otherwise only the direction
                // is re-announced.
                if (SelectedMessageType == null) {
                    IsIncomingMessage = true;
                } else {
                    _SendPropertyChanged("IsIncomingMessage");
                }
            }
        }
        protected override void _StaticHL7DataRefreshed(HL7State.HL7RefreshHint hint) {
            // A full HL7 refresh can change component types and active components, so the setup
            // segment cache is dropped and re-announced for rebuild.
            if (hint == HL7State.HL7RefreshHint.AllHl7) {
                SetupSegments = null;
                _SendPropertyChanged("SetupSegments");
            }
        }
    }
}
