using System.Data.Common;
using System.Data.Metadata.Edm;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public partial class MachineLearningEntities : ObjectContext
    {
        #region Constructors
    
        /// <summary>
        /// Initialize a new MachineLearningEntities object.
        /// </summary>
        public MachineLearningEntities()
            : base("name=MachineLearningEntities", "MachineLearningEntities")
        {
            // Lazy loading makes navigation properties such as TrainingSamples query the database
            // on first access, which needs the context still open.
            this.ContextOptions.LazyLoadingEnabled = true;
            OnContextCreated();
        }
    
        /// <summary>
        /// Initialize a new MachineLearningEntities object.
        /// </summary>
        public MachineLearningEntities(string connectionString)
            : base(connectionString, "MachineLearningEntities")
        {
            // The connection string must be an Entity Framework string carrying the metadata; a
            // plain provider string is rejected.
            this.ContextOptions.LazyLoadingEnabled = true;
            OnContextCreated();
        }
    
        /// <summary>
        /// Initialize a new MachineLearningEntities object.
        /// </summary>
        public MachineLearningEntities(EntityConnection connection)
            : base(connection, "MachineLearningEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
            OnContextCreated();
        }

        #endregion

        #region Partial Methods

        /// <summary>
        /// Hook for a partial class to run setup after every constructor; with no implementation
        /// the call is removed at compile time.
        /// </summary>
        partial void OnContextCreated();

        #endregion
    
        #region ObjectSet Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<ModelType> ModelTypes
        {
            // Each set is created once per context and cached, so repeated access returns the same
            // ObjectSet instance.
            get { return _ModelTypes  ?? (_ModelTypes = CreateObjectSet<ModelType>("ModelTypes")); }
        }
        private ObjectSet<ModelType> _ModelTypes;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Problem> Problems
        {
            get { return _Problems  ?? (_Problems = CreateObjectSet<Problem>("Problems")); }
        }
        private ObjectSet<Problem> _Problems;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Estimation> Estimations
        {
            get  { return _Estimations  ?? (_Estimations = CreateObjectSet<Estimation>("Estimations")); }
        }
        private ObjectSet<Estimation> _Estimations;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<SourceType> SourceTypes
        {
            get  { return _SourceTypes  ?? (_SourceTypes = CreateObjectSet<SourceType>("SourceTypes")); }
        }
        private ObjectSet<SourceType> _SourceTypes;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<FeatureCalculator> FeatureCalculators
        {
            get  { return _FeatureCalculators  ?? (_FeatureCalculators = CreateObjectSet<FeatureCalculator>("FeatureCalculators")); }
        }
        private ObjectSet<FeatureCalculator> _FeatureCalculators;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<DecisionFunctionConstant> DecisionFunctionConstants
        {
            get  { return _DecisionFunctionConstants  ?? (_DecisionFunctionConstants = CreateObjectSet<DecisionFunctionConstant>("DecisionFunctionConstants")); }
        }
        private ObjectSet<DecisionFunctionConstant> _DecisionFunctionConstants;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<SupportVector> SupportVectors
        {
            get  { return _SupportVectors  ?? (_SupportVectors = CreateObjectSet<SupportVector>("SupportVectors")); }
        }
        private ObjectSet<SupportVector> _SupportVectors;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<SupportVectorCoef> SupportVectorCoefs
        {
            get  { return _SupportVectorCoefs  ?? (_SupportVectorCoefs = CreateObjectSet<SupportVectorCoef>("SupportVectorCoefs")); }
        }
        private ObjectSet<SupportVectorCoef> _SupportVectorCoefs;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<SupportVectorEntry> SupportVectorEntries
        {
            get  { return _SupportVectorEntries  ?? (_SupportVectorEntries = CreateObjectSet<SupportVectorEntry>("SupportVectorEntries")); }
        }
        private ObjectSet<SupportVectorEntry> _SupportVectorEntries;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<SVMModel> SVMModels
        {
            get  { return _SVMModels  ?? (_SVMModels = CreateObjectSet<SVMModel>("SVMModels")); }
        }
        private ObjectSet<SVMModel> _SVMModels;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Model> Models
        {
            get  { return _Models  ?? (_Models = CreateObjectSet<Model>("Models")); }
        }
        private ObjectSet<Model> _Models;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<ClassificationType> ClassificationTypes
        {
            get  { return _ClassificationTypes  ?? (_ClassificationTypes = CreateObjectSet<ClassificationType>("ClassificationTypes")); }
        }
        private ObjectSet<ClassificationType> _ClassificationTypes;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Classification> Classifications
        {
            get  { return _Classifications  ?? (_Classifications = CreateObjectSet<Classification>("Classifications")); }
        }
        private ObjectSet<Classification> _Classifications;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Parameter> Parameters
        {
            get  { return _Parameters  ?? (_Parameters = CreateObjectSet<Parameter>("Parameters")); }
        }
        private ObjectSet<Parameter> _Parameters;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<TrainingSample> TrainingSamples
        {
            get  { return _TrainingSamples  ?? (_TrainingSamples = CreateObjectSet<TrainingSample>("TrainingSamples")); }
        }
        private ObjectSet<TrainingSample> _TrainingSamples;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<SVMLabel> SVMLabels
        {
            get  { return _SVMLabels  ?? (_SVMLabels = CreateObjectSet<SVMLabel>("SVMLabels")); }
        }
        private ObjectSet<SVMLabel> _SVMLabels;

        #endregion

        #region AddTo Methods
    
        /// <summary>
        /// Deprecated Method for adding a new object to the ModelTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToModelTypes(ModelType modelType)
        {
            // The set name must match the container's entity set name; a mismatch throws at run
            // time.
            base.AddObject("ModelTypes", modelType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Problems EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToProblems(Problem problem)
        {
            base.AddObject("Problems", problem);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Estimations EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToEstimations(Estimation estimation)
        {
            base.AddObject("Estimations", estimation);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SourceTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSourceTypes(SourceType sourceType)
        {
            base.AddObject("SourceTypes", sourceType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the FeatureCalculators EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToFeatureCalculators(FeatureCalculator featureCalculator)
        {
            base.AddObject("FeatureCalculators", featureCalculator);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the DecisionFunctionConstants EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToDecisionFunctionConstants(DecisionFunctionConstant decisionFunctionConstant)
        {
            base.AddObject("DecisionFunctionConstants", decisionFunctionConstant);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SupportVectors EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSupportVectors(SupportVector supportVector)
        {
            base.AddObject("SupportVectors", supportVector);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SupportVectorCoefs EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSupportVectorCoefs(SupportVectorCoef supportVectorCoef)
        {
            base.AddObject("SupportVectorCoefs", supportVectorCoef);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SupportVectorEntries EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSupportVectorEntries(SupportVectorEntry supportVectorEntry)
        {
            base.AddObject("SupportVectorEntries", supportVectorEntry);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SVMModels EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSVMModels(SVMModel sVMModel)
        {
            // Adding attaches the whole graph reachable from the entity, so related objects not
            // yet tracked are added as well.
            base.AddObject("SVMModels", sVMModel);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Models EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToModels(Model model)
        {
            base.AddObject("Models", model);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the ClassificationTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToClassificationTypes(ClassificationType classificationType)
        {
            base.AddObject("ClassificationTypes", classificationType);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Classifications EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToClassifications(Classification classification)
        {
            base.AddObject("Classifications", classification);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Parameters EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToParameters(Parameter parameter)
        {
            base.AddObject("Parameters", parameter);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the TrainingSamples EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToTrainingSamples(TrainingSample trainingSample)
        {
            base.AddObject("TrainingSamples", trainingSample);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the SVMLabels EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSVMLabels(SVMLabel sVMLabel)
        {
            base.AddObject("SVMLabels", sVMLabel);
        }

        #endregion
    }
}
