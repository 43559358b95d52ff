/*
 * Defines the persisted video file record for a context. The key is ContextId alone, so the
 * tracker identifies at most one VideoFile for each context id. The factory fills the three Guid
 * scalars through their setters. The Context relation is reached in two ways: Context gives the
 * related entity, and ContextReference gives the reference object. Both use the relationship
 * manager entry for FK_VideoFile_Context.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.Server.Data
{
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="VideoFile")]
    public class VideoFile : EntityObject
    {
        /// <summary>
        /// All three arguments are Guids, so none can be rejected as null; they are stored as
        /// given.
        /// </summary>
        public static VideoFile CreateVideoFile(global::System.Guid contextId, global::System.Guid path, global::System.Guid videoFileId)
        {
            VideoFile videoFile = new VideoFile();
            videoFile.ContextId = contextId;
            videoFile.Path = path;
            videoFile.VideoFileId = videoFileId;
            return videoFile;
        }
    
        private global::System.Guid _ContextId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ContextId
        {
            get
            {
                return _ContextId;
            }
            set
            {
                // ContextId is the entity key here, not VideoFileId, and equal values are skipped
                // so an unchanged key sends no notification.
                if (_ContextId != value)
                {
                    ReportPropertyChanging("ContextId");
                    _ContextId = StructuralObject.SetValidValue(value, "ContextId");
                    ReportPropertyChanged("ContextId");
                }
            }
        }
    
        /// <summary>
        /// Path is typed as a Guid, not as text, so this row stores an identifier rather than a
        /// file system string.
        /// </summary>
        private global::System.Guid _Path;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Path
        {
            get
            {
                return _Path;
            }
            set
            {
                ReportPropertyChanging("Path");
                _Path = StructuralObject.SetValidValue(value, "Path");
                ReportPropertyChanged("Path");
            }
        }
    
        /// <summary>
        /// VideoFileId is an ordinary required column. Nothing here makes it unique, and assigning
        /// it again always raises notifications.
        /// </summary>
        private global::System.Guid _VideoFileId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid VideoFileId
        {
            get
            {
                return _VideoFileId;
            }
            set
            {
                ReportPropertyChanging("VideoFileId");
                _VideoFileId = StructuralObject.SetValidValue(value, "VideoFileId");
                ReportPropertyChanged("VideoFileId");
            }
        }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_VideoFile_Context", "Context")]
        public Context Context
        {
            get
            {
                // Returns null until the related Context is attached or loaded. Setting the
                // property replaces the relation, and setting null clears it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Context>("SignumFENVEZADataModel.FK_VideoFile_Context", "Context").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Context>("SignumFENVEZADataModel.FK_VideoFile_Context", "Context").Value = value;
            }
        }
    
        [DataMemberAttribute()]
        [BrowsableAttribute(false)]
        public EntityReference<Context> ContextReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Context>("SignumFENVEZADataModel.FK_VideoFile_Context", "Context");
            }
            set
            {
                // Assigning a null reference is ignored; a non-null one is attached as this
                // entity's Context reference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Context>("SignumFENVEZADataModel.FK_VideoFile_Context", "Context", value);
                }
            }
        }
    }
}
