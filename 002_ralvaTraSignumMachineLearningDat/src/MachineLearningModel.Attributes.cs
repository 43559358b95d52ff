using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using ralvaTra.Signum.MachineLearning.Data;

// Marks the assembly as holding the SVMModel entity types and declares their one relationship, as
// the model's generated code does; MachineLearning.csdl/.ssdl/.msl ship as resources beside it.
[assembly: EdmSchema]
[assembly: EdmRelationship("SVMModel", "FK_TrainingSample_ClassificationType", "ClassificationType", RelationshipMultiplicity.One, typeof(ClassificationType), "TrainingSample", RelationshipMultiplicity.Many, typeof(TrainingSample), true)]
