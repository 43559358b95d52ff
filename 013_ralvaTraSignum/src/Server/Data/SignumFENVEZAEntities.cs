/*
 * Maps the exam database through Entity Framework's ObjectContext. The assembly attributes declare
 * the model's associations, and every one except Context–VideoFile has a Many end.
 * SignumFENVEZAEntities exposes the entity sets for queries, inserts and deletes. Changes made
 * through the sets stay in the context until SaveChanges, and entities loaded by one context
 * instance are tracked by it.
 */
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using ralvaTra.Signum.Server.Data;

// The Signum exam model (SignumFENVEZADataModel): entity types of this assembly and their relationships, as the
// model's generated code declares them; SignumFENVEZADataModel.csdl/.ssdl/.msl ship as resources beside it.
[assembly: EdmSchema]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_LabelParameter_Context", "Context", RelationshipMultiplicity.ZeroOrOne, typeof(Context), "LabelParameter", RelationshipMultiplicity.Many, typeof(LabelParameter), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_LabelParameter_Label", "Label", RelationshipMultiplicity.One, typeof(Label), "LabelParameter", RelationshipMultiplicity.Many, typeof(LabelParameter), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_MatrixDescription_Datablock", "Datablock", RelationshipMultiplicity.One, typeof(Datablock), "MatrixDescription", RelationshipMultiplicity.Many, typeof(MatrixDescription), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_AnalysisSession_Exam", "Exam", RelationshipMultiplicity.One, typeof(Exam), "AnalysisSession", RelationshipMultiplicity.Many, typeof(AnalysisSession), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_LabelParameter_Exam", "Exam", RelationshipMultiplicity.One, typeof(Exam), "LabelParameter", RelationshipMultiplicity.Many, typeof(LabelParameter), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_OverviewSetup_Exam", "Exam", RelationshipMultiplicity.One, typeof(Exam), "OverviewSetup", RelationshipMultiplicity.Many, typeof(OverviewSetup), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_segment_exam", "Exam", RelationshipMultiplicity.One, typeof(Exam), "Segment", RelationshipMultiplicity.Many, typeof(Segment), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_TransformationParameter2_Exam", "Exam", RelationshipMultiplicity.One, typeof(Exam), "TransformationParameter", RelationshipMultiplicity.Many, typeof(TransformationParameter), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_Overview_OverviewSetup1", "OverviewSetup", RelationshipMultiplicity.One, typeof(OverviewSetup), "Overview", RelationshipMultiplicity.Many, typeof(Overview), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_TransformationParameter_Label", "Label", RelationshipMultiplicity.One, typeof(Label), "TransformationParameter", RelationshipMultiplicity.Many, typeof(TransformationParameter), true)]
[assembly: EdmRelationship("SignumFENVEZADataModel", "FK_VideoFile_Context", "Context", RelationshipMultiplicity.One, typeof(Context), "VideoFile", RelationshipMultiplicity.ZeroOrOne, typeof(VideoFile), true)]

namespace ralvaTra.Signum.Server.Data
{
    /// <summary>Object context of the Signum exam model.</summary>
    public partial class SignumFENVEZAEntities : ObjectContext
    {
        /// <summary>
        /// The second argument is the default container, in which the entity set names below are
        /// looked up. The connection string must therefore carry this model's metadata.
        /// </summary>
        public SignumFENVEZAEntities(string connectionString)
            : base(connectionString, "SignumFENVEZAEntities")
        {
            // Reading a navigation property, such as an exam's segments, queries the database on
            // first access. That read must happen before the context is disposed.
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Every property calls CreateObjectSet on each read, and nothing is cached. Each string
        /// must match an entity set name in the model's container. A Datablock is the required end
        /// of its MatrixDescriptions.
        /// </summary>
        public ObjectSet<Datablock> Datablocks => CreateObjectSet<Datablock>("Datablocks");
        public ObjectSet<Job> Jobs => CreateObjectSet<Job>("Jobs");
        public ObjectSet<JobType> JobTypes => CreateObjectSet<JobType>("JobTypes");
        /// <summary>
        /// A Label is required by each LabelParameter and each TransformationParameter.
        /// </summary>
        public ObjectSet<Label> Labels => CreateObjectSet<Label>("Labels");
        public ObjectSet<LabelCombination> LabelCombinations => CreateObjectSet<LabelCombination>("LabelCombinations");
        /// <summary>
        /// Each LabelParameter needs an Exam and a Label, while its Context is optional.
        /// </summary>
        public ObjectSet<LabelParameter> LabelParameters => CreateObjectSet<LabelParameter>("LabelParameters");
        /// <summary>
        /// Each MatrixDescription belongs to exactly one Datablock.
        /// </summary>
        public ObjectSet<MatrixDescription> MatrixDescriptions => CreateObjectSet<MatrixDescription>("MatrixDescriptions");
        public ObjectSet<MeasureBox> MeasureBoxs => CreateObjectSet<MeasureBox>("MeasureBoxs");
        /// <summary>
        /// Each Overview needs its OverviewSetup.
        /// </summary>
        public ObjectSet<Overview> Overviews => CreateObjectSet<Overview>("Overviews");
        public ObjectSet<OverviewParameter> OverviewParameters => CreateObjectSet<OverviewParameter>("OverviewParameters");
        /// <summary>
        /// Each AnalysisSession belongs to exactly one Exam.
        /// </summary>
        public ObjectSet<AnalysisSession> AnalysisSessions => CreateObjectSet<AnalysisSession>("AnalysisSessions");
        /// <summary>
        /// A Context has at most one VideoFile, and may be referenced by many LabelParameters.
        /// </summary>
        public ObjectSet<Context> Contexts => CreateObjectSet<Context>("Contexts");
        public ObjectSet<Description> Descriptions => CreateObjectSet<Description>("Descriptions");
        public ObjectSet<EventType> EventTypes => CreateObjectSet<EventType>("EventTypes");
        /// <summary>
        /// An Exam is the required end for its AnalysisSessions, LabelParameters, OverviewSetups,
        /// Segments and TransformationParameters.
        /// </summary>
        public ObjectSet<Exam> Exams => CreateObjectSet<Exam>("Exams");
        public ObjectSet<ExamDataset> ExamDatasets => CreateObjectSet<ExamDataset>("ExamDatasets");
        public ObjectSet<FilterGroup> FilterGroups => CreateObjectSet<FilterGroup>("FilterGroups");
        /// <summary>
        /// Each OverviewSetup belongs to one Exam and owns its Overviews.
        /// </summary>
        public ObjectSet<OverviewSetup> OverviewSetups => CreateObjectSet<OverviewSetup>("OverviewSetups");
        /// <summary>
        /// Each Segment belongs to exactly one Exam.
        /// </summary>
        public ObjectSet<Segment> Segments => CreateObjectSet<Segment>("Segments");
        public ObjectSet<Event> Events => CreateObjectSet<Event>("Events");
        public ObjectSet<Filter> Filters => CreateObjectSet<Filter>("Filters");
        public ObjectSet<Montage> Montages => CreateObjectSet<Montage>("Montages");
        public ObjectSet<MontageDisplayParameter> MontageDisplayParameters => CreateObjectSet<MontageDisplayParameter>("MontageDisplayParameters");
        public ObjectSet<Timestamp> Timestamps => CreateObjectSet<Timestamp>("Timestamps");
        public ObjectSet<Trace> Traces => CreateObjectSet<Trace>("Traces");
        public ObjectSet<TraceCombination> TraceCombinations => CreateObjectSet<TraceCombination>("TraceCombinations");
        /// <summary>
        /// Each TransformationParameter needs both an Exam and a Label.
        /// </summary>
        public ObjectSet<TransformationParameter> TransformationParameters => CreateObjectSet<TransformationParameter>("TransformationParameters");
        public ObjectSet<Version> Versions => CreateObjectSet<Version>("Versions");
        /// <summary>
        /// Each VideoFile requires its Context.
        /// </summary>
        public ObjectSet<VideoFile> VideoFiles => CreateObjectSet<VideoFile>("VideoFiles");
        public ObjectSet<VideoSync> VideoSyncs => CreateObjectSet<VideoSync>("VideoSyncs");
    }
}
