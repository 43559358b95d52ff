using System.Data.Objects;
using System.Data.EntityClient;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data.HL7
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public class MALinkEntities : ObjectContext
    {
        #region ObjectSet Properties
    
        /// <summary>
        /// Each backing field starts null and is filled the first time its property is read. The
        /// assignment expression inside the getter both stores and returns the new set, so a set is
        /// built at most once per context instance and never built for a set that goes unused.
        /// </summary>
        private ObjectSet<ComponentType> _ComponentTypes;
    
        /// <summary>
        /// The returned ObjectSet runs no query by itself. A query composed on it executes only
        /// when enumerated, and the entities it returns are tracked by this context.
        /// </summary>
        public ObjectSet<ComponentType> ComponentTypes
        {
            // The string is the entity set name in the model's container, not the CLR type name.
            // CreateObjectSet throws InvalidOperationException when no set of that name exists for
            // the type, so renaming a set in the model means changing this literal too. The same
            // rule holds for every set property in this class.
            get  { return _ComponentTypes  ?? (_ComponentTypes = CreateObjectSet<ComponentType>("ComponentTypes")); }
        }
    
        private ObjectSet<Composite> _Composites;
    
        public ObjectSet<Composite> Composites
        {
            get  { return _Composites  ?? (_Composites = CreateObjectSet<Composite>("Composites")); }
        }
    
        private ObjectSet<CompositeToComposite> _CompositeToComposites;
    
        public ObjectSet<CompositeToComposite> CompositeToComposites
        {
            get  { return _CompositeToComposites  ?? (_CompositeToComposites = CreateObjectSet<CompositeToComposite>("CompositeToComposites")); }
        }
    
        private ObjectSet<DefTable> _DefTables;
    
        public ObjectSet<DefTable> DefTables
        {
            get  { return _DefTables  ?? (_DefTables = CreateObjectSet<DefTable>("DefTables")); }
        }
    
        private ObjectSet<DefTableType> _DefTableTypes;
    
        public ObjectSet<DefTableType> DefTableTypes
        {
            get  { return _DefTableTypes  ?? (_DefTableTypes = CreateObjectSet<DefTableType>("DefTableTypes")); }
        }
    
        private ObjectSet<EventType> _EventTypes;
    
        public ObjectSet<EventType> EventTypes
        {
            get  { return _EventTypes  ?? (_EventTypes = CreateObjectSet<EventType>("EventTypes")); }
        }
    
        private ObjectSet<MessageToSegment> _MessageToSegments;
    
        public ObjectSet<MessageToSegment> MessageToSegments
        {
            get  { return _MessageToSegments  ?? (_MessageToSegments = CreateObjectSet<MessageToSegment>("MessageToSegments")); }
        }
    
        private ObjectSet<MessageTypeToEventType> _MessageTypeToEventTypes;
    
        public ObjectSet<MessageTypeToEventType> MessageTypeToEventTypes
        {
            get  { return _MessageTypeToEventTypes  ?? (_MessageTypeToEventTypes = CreateObjectSet<MessageTypeToEventType>("MessageTypeToEventTypes")); }
        }
    
        private ObjectSet<Misc> _Miscs;
    
        public ObjectSet<Misc> Miscs
        {
            get  { return _Miscs  ?? (_Miscs = CreateObjectSet<Misc>("Miscs")); }
        }
    
        private ObjectSet<SegmentLog> _SegmentLogs;
    
        public ObjectSet<SegmentLog> SegmentLogs
        {
            get  { return _SegmentLogs  ?? (_SegmentLogs = CreateObjectSet<SegmentLog>("SegmentLogs")); }
        }
    
        private ObjectSet<SegmentType> _SegmentTypes;
    
        public ObjectSet<SegmentType> SegmentTypes
        {
            get  { return _SegmentTypes  ?? (_SegmentTypes = CreateObjectSet<SegmentType>("SegmentTypes")); }
        }
    
        private ObjectSet<SetupSegment> _SetupSegments;
    
        public ObjectSet<SetupSegment> SetupSegments
        {
            get  { return _SetupSegments  ?? (_SetupSegments = CreateObjectSet<SetupSegment>("SetupSegments")); }
        }
    
        private ObjectSet<SimpleField> _SimpleFields;
    
        public ObjectSet<SimpleField> SimpleFields
        {
            get  { return _SimpleFields  ?? (_SimpleFields = CreateObjectSet<SimpleField>("SimpleFields")); }
        }
    
        private ObjectSet<SimpleFieldType> _SimpleFieldTypes;
    
        public ObjectSet<SimpleFieldType> SimpleFieldTypes
        {
            get  { return _SimpleFieldTypes  ?? (_SimpleFieldTypes = CreateObjectSet<SimpleFieldType>("SimpleFieldTypes")); }
        }
    
        private ObjectSet<SubComponentLog> _SubComponentLogs;
    
        public ObjectSet<SubComponentLog> SubComponentLogs
        {
            get  { return _SubComponentLogs  ?? (_SubComponentLogs = CreateObjectSet<SubComponentLog>("SubComponentLogs")); }
        }
    
        private ObjectSet<UniversalTestType> _UniversalTestTypes;
    
        public ObjectSet<UniversalTestType> UniversalTestTypes
        {
            get  { return _UniversalTestTypes  ?? (_UniversalTestTypes = CreateObjectSet<UniversalTestType>("UniversalTestTypes")); }
        }
    
        private ObjectSet<ActiveSubComponentOrg> _ActiveSubComponentOrgs;
    
        public ObjectSet<ActiveSubComponentOrg> ActiveSubComponentOrgs
        {
            get  { return _ActiveSubComponentOrgs  ?? (_ActiveSubComponentOrgs = CreateObjectSet<ActiveSubComponentOrg>("ActiveSubComponentOrgs")); }
        }
    
        private ObjectSet<SetupComponent> _SetupComponents;
    
        public ObjectSet<SetupComponent> SetupComponents
        {
            get  { return _SetupComponents  ?? (_SetupComponents = CreateObjectSet<SetupComponent>("SetupComponents")); }
        }
    
        private ObjectSet<ActiveComponent> _ActiveComponents;
    
        public ObjectSet<ActiveComponent> ActiveComponents
        {
            get  { return _ActiveComponents  ?? (_ActiveComponents = CreateObjectSet<ActiveComponent>("ActiveComponents")); }
        }
    
        private ObjectSet<ActiveSubComponent> _ActiveSubComponents;
    
        public ObjectSet<ActiveSubComponent> ActiveSubComponents
        {
            get  { return _ActiveSubComponents  ?? (_ActiveSubComponents = CreateObjectSet<ActiveSubComponent>("ActiveSubComponents")); }
        }
    
        private ObjectSet<MessageType> _MessageTypes;
    
        public ObjectSet<MessageType> MessageTypes
        {
            get  { return _MessageTypes  ?? (_MessageTypes = CreateObjectSet<MessageType>("MessageTypes")); }
        }
    
        private ObjectSet<Parameter> _Parameters;
    
        public ObjectSet<Parameter> Parameters
        {
            get  { return _Parameters  ?? (_Parameters = CreateObjectSet<Parameter>("Parameters")); }
        }
    
        private ObjectSet<SupportedLogView> _SupportedLogViews;
    
        public ObjectSet<SupportedLogView> SupportedLogViews
        {
            get  { return _SupportedLogViews  ?? (_SupportedLogViews = CreateObjectSet<SupportedLogView>("SupportedLogViews")); }
        }
    
        private ObjectSet<HL7Server> _HL7Server;
    
        /// <summary>
        /// Unlike the other sets, this property and its set name are singular. The literal must
        /// stay "HL7Server" as long as the model names the set that way, even if the property
        /// itself is renamed.
        /// </summary>
        public ObjectSet<HL7Server> HL7Server
        {
            get  { return _HL7Server  ?? (_HL7Server = CreateObjectSet<HL7Server>("HL7Server")); }
        }
    
        private ObjectSet<MessageLog> _MessageLogs;
    
        public ObjectSet<MessageLog> MessageLogs
        {
            get  { return _MessageLogs  ?? (_MessageLogs = CreateObjectSet<MessageLog>("MessageLogs")); }
        }
    
        private ObjectSet<ErrorLog> _ErrorLogs;
    
        public ObjectSet<ErrorLog> ErrorLogs
        {
            get  { return _ErrorLogs  ?? (_ErrorLogs = CreateObjectSet<ErrorLog>("ErrorLogs")); }
        }
    
        private ObjectSet<ErrorType> _ErrorTypes;
    
        public ObjectSet<ErrorType> ErrorTypes
        {
            get  { return _ErrorTypes  ?? (_ErrorTypes = CreateObjectSet<ErrorType>("ErrorTypes")); }
        }
    
        private ObjectSet<OutMessage> _OutMessages;
    
        public ObjectSet<OutMessage> OutMessages
        {
            get  { return _OutMessages  ?? (_OutMessages = CreateObjectSet<OutMessage>("OutMessages")); }
        }

        private ObjectSet<ActiveToSimpleView> _ActiveToSimpleViews;
    
        public ObjectSet<ActiveToSimpleView> ActiveToSimpleViews
        {
            get  { return _ActiveToSimpleViews  ?? (_ActiveToSimpleViews = CreateObjectSet<ActiveToSimpleView>("ActiveToSimpleViews")); }
        }

        private ObjectSet<LogToSimpleView> _LogToSimpleViews;
    
        public ObjectSet<LogToSimpleView> LogToSimpleViews
        {
            get  { return _LogToSimpleViews  ?? (_LogToSimpleViews = CreateObjectSet<LogToSimpleView>("LogToSimpleViews")); }
        }
    
        private ObjectSet<SRPatient> _SRPatients;
    
        public ObjectSet<SRPatient> SRPatients
        {
            get  { return _SRPatients  ?? (_SRPatients = CreateObjectSet<SRPatient>("SRPatients")); }
        }
    
        private ObjectSet<SuccessMessageLog> _SuccessMessageLogs;
    
        public ObjectSet<SuccessMessageLog> SuccessMessageLogs
        {
            get  { return _SuccessMessageLogs  ?? (_SuccessMessageLogs = CreateObjectSet<SuccessMessageLog>("SuccessMessageLogs")); }
        }

        #endregion

        /// <summary>
        /// Initializes a new MALinkEntities object using the connection string found in the 'MALinkEntities' section of the application configuration file.
        /// </summary>
        public MALinkEntities() : base("name=MALinkEntities", "MALinkEntities")
        {
    		// The parameterless form looks up the connection string named MALinkEntities in the
    		// application configuration and throws during construction if that entry is absent.
    		// The second base argument sets the default container, which is what lets the bare set
    		// names used throughout this class resolve. Lazy loading makes navigation properties
    		// fetch related rows on first access. That fetch needs this context still open, so
    		// relations not yet loaded cannot be read after disposal.
    		ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Initialize a new MALinkEntities object.
        /// </summary>
        public MALinkEntities(string connectionString) : base(connectionString, "MALinkEntities")
        {
    		// The string must be an entity connection string carrying model metadata, or a "name="
    		// reference to one. A plain database connection string is not accepted here. Lazy
    		// loading is switched on in every constructor so that behavior does not depend on how
    		// the context was built. Any added constructor should do the same.
    		ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Initialize a new MALinkEntities object.
        /// </summary>
        public MALinkEntities(EntityConnection connection) : base(connection, "MALinkEntities")
        {
    		// A context built from an existing EntityConnection does not dispose that connection
    		// when the context is disposed. The caller keeps ownership and must close it. Its
    		// metadata must describe the MALinkEntities container.
    		ContextOptions.LazyLoadingEnabled = true;
        }

        #region AddTo Methods
    
        /// <summary>
        /// Deprecated Method for adding a new object to the ComponentTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToComponentTypes(ComponentType componentType)
        {
            // Each AddTo method attaches the entity in the Added state under the named set, and
            // nothing reaches the database until SaveChanges. A null argument throws
            // ArgumentNullException. An entity already attached to a different context throws
            // InvalidOperationException. As with the properties, the literal must match the
            // model's set name.
            base.AddObject("ComponentTypes", componentType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Composites EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToComposites(Composite composite)
        {
            // This is equivalent to calling AddObject on the matching ObjectSet property. The
            // wrappers differ only in the set name they pass.
            base.AddObject("Composites", composite);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the CompositeToComposites EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCompositeToComposites(CompositeToComposite compositeToComposite)
        {
            base.AddObject("CompositeToComposites", compositeToComposite);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the DefTables EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToDefTables(DefTable defTable)
        {
            base.AddObject("DefTables", defTable);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the DefTableTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToDefTableTypes(DefTableType defTableType)
        {
            base.AddObject("DefTableTypes", defTableType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the EventTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToEventTypes(EventType eventType)
        {
            base.AddObject("EventTypes", eventType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the MessageToSegments EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToMessageToSegments(MessageToSegment messageToSegment)
        {
            base.AddObject("MessageToSegments", messageToSegment);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the MessageTypeToEventTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToMessageTypeToEventTypes(MessageTypeToEventType messageTypeToEventType)
        {
            base.AddObject("MessageTypeToEventTypes", messageTypeToEventType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Miscs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToMiscs(Misc misc)
        {
            base.AddObject("Miscs", misc);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SegmentLogs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSegmentLogs(SegmentLog segmentLog)
        {
            base.AddObject("SegmentLogs", segmentLog);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SegmentTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSegmentTypes(SegmentType segmentType)
        {
            base.AddObject("SegmentTypes", segmentType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SetupSegments EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSetupSegments(SetupSegment setupSegment)
        {
            base.AddObject("SetupSegments", setupSegment);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SimpleFields EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSimpleFields(SimpleField simpleField)
        {
            base.AddObject("SimpleFields", simpleField);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SimpleFieldTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSimpleFieldTypes(SimpleFieldType simpleFieldType)
        {
            base.AddObject("SimpleFieldTypes", simpleFieldType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SubComponentLogs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSubComponentLogs(SubComponentLog subComponentLog)
        {
            base.AddObject("SubComponentLogs", subComponentLog);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the UniversalTestTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToUniversalTestTypes(UniversalTestType universalTestType)
        {
            base.AddObject("UniversalTestTypes", universalTestType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the ActiveSubComponentOrgs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToActiveSubComponentOrgs(ActiveSubComponentOrg activeSubComponentOrg)
        {
            base.AddObject("ActiveSubComponentOrgs", activeSubComponentOrg);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SetupComponents EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSetupComponents(SetupComponent setupComponent)
        {
            base.AddObject("SetupComponents", setupComponent);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the ActiveComponents EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToActiveComponents(ActiveComponent activeComponent)
        {
            base.AddObject("ActiveComponents", activeComponent);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the ActiveSubComponents EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToActiveSubComponents(ActiveSubComponent activeSubComponent)
        {
            base.AddObject("ActiveSubComponents", activeSubComponent);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the MessageTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToMessageTypes(MessageType messageType)
        {
            base.AddObject("MessageTypes", messageType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Parameters EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToParameters(Parameter parameter)
        {
            base.AddObject("Parameters", parameter);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SupportedLogViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSupportedLogViews(SupportedLogView supportedLogView)
        {
            base.AddObject("SupportedLogViews", supportedLogView);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the HL7Server EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToHL7Server(HL7Server hL7Server)
        {
            // This method passes the singular set name, matching the HL7Server property rather
            // than the plural form the other sets use.
            base.AddObject("HL7Server", hL7Server);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the MessageLogs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToMessageLogs(MessageLog messageLog)
        {
            base.AddObject("MessageLogs", messageLog);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the ErrorLogs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToErrorLogs(ErrorLog errorLog)
        {
            base.AddObject("ErrorLogs", errorLog);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the ErrorTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToErrorTypes(ErrorType errorType)
        {
            base.AddObject("ErrorTypes", errorType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the OutMessages EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToOutMessages(OutMessage outMessage)
        {
            base.AddObject("OutMessages", outMessage);
        }  

        /// <summary>
        /// Deprecated Method for adding a new object to the ActiveToSimpleView EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToActiveToSimpleViews(ActiveToSimpleView activeToSimpleView)
        {
            base.AddObject("ActiveToSimpleViews", activeToSimpleView);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the LogToSimpleView EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToLogToSimpleViews(LogToSimpleView logToSimpleView)
        {
            base.AddObject("LogToSimpleViews", logToSimpleView);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SRPatients EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSRPatients(SRPatient sRPatient)
        {
            base.AddObject("SRPatients", sRPatient);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SuccessMessageLogs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSuccessMessageLogs(SuccessMessageLog successMessageLog)
        {
            base.AddObject("SuccessMessageLogs", successMessageLog);
        }

        #endregion
    
    }
}
