using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Mapping;
using System.Linq;
using System.Xml;
using ralvaTra.Signum.MachineLearning.Data;
using Xunit;
using Ef4 = System.Data.Metadata.Edm;
using Ef6 = System.Data.Entity.Core.Metadata.Edm;

namespace MachineLearning.Data.Tests
{
    public class MachineLearningEntitiesTests
    {
        // Names as ConnectionStringHelper.MLConnectionString gives them: res://*/MachineLearning.csdl etc.
        private static XmlReader Resource(string name)
        {
            return XmlReader.Create(typeof(MachineLearningEntities).Assembly.GetManifestResourceStream(name));
        }

        private static IEnumerable<string> Shape(IEnumerable<Ef4.EdmProperty> properties)
        {
            return properties.Select(p => p.Name + ":" + ((Ef4.PrimitiveType)p.TypeUsage.EdmType).PrimitiveTypeKind + ":" + p.Nullable).OrderBy(s => s);
        }

        private static IEnumerable<string> Shape(IEnumerable<Ef6.EdmProperty> properties)
        {
            return properties.Select(p => p.Name + ":" + ((Ef6.PrimitiveType)p.TypeUsage.EdmType).PrimitiveTypeKind + ":" + p.Nullable).OrderBy(s => s);
        }

        [Fact]
        public void ShippedMetadataLoadsMapsAndHoldsEveryEntitySetOfTheContext()
        {
            var edm = new Ef6.EdmItemCollection(new[] { Resource("MachineLearning.csdl") });
            var store = new Ef6.StoreItemCollection(new[] { Resource("MachineLearning.ssdl") });
            var mapping = new StorageMappingItemCollection(edm, store, new[] { Resource("MachineLearning.msl") });
            var errors = new List<Ef6.EdmSchemaError>();
            mapping.GenerateViews(errors);
            Assert.Empty(errors);

            // The object side as EF4 builds it from the entity classes and the relationship attribute.
            var objectSpace = new Ef4.ObjectItemCollection();
            objectSpace.LoadFromAssembly(typeof(MachineLearningEntities).Assembly);

            var container = edm.GetEntityContainer("MachineLearningEntities");
            var sets = typeof(MachineLearningEntities).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(System.Data.Objects.ObjectSet<>))
                .ToList();
            Assert.Equal(16, sets.Count);
            Assert.Equal(container.EntitySets.Count, sets.Count);
            foreach (var set in sets)
            {
                var conceptual = container.GetEntitySetByName(set.Name, false).ElementType;
                var clr = objectSpace.GetItem<Ef4.EntityType>(set.PropertyType.GetGenericArguments()[0].FullName);
                Assert.Equal(clr.Name, conceptual.Name);
                Assert.Equal(clr.KeyMembers.Select(m => m.Name).OrderBy(n => n), conceptual.KeyMembers.Select(m => m.Name).OrderBy(n => n));
                Assert.Equal(Shape(clr.Properties), Shape(conceptual.Properties));
                Assert.Equal(
                    clr.NavigationProperties.Select(n => n.Name + ":" + n.RelationshipType.Name + ":" + n.ToEndMember.RelationshipMultiplicity),
                    conceptual.NavigationProperties.Select(n => n.Name + ":" + n.RelationshipType.Name + ":" + n.ToEndMember.RelationshipMultiplicity));
            }
        }

        [Fact]
        public void SampleAddedToClassificationTypeIsReachedThroughTheRelationship()
        {
            var type = ClassificationType.CreateClassificationType(Guid.NewGuid(), "Seizure");
            var sample = new TrainingSample { TrainingSampleId = Guid.NewGuid() };

            type.TrainingSamples.Add(sample);

            Assert.Same(sample, type.TrainingSamples.Single());
        }

        [Fact]
        public void SvmModelTypeStartsWithLibsvmRbfKernelAndCSvc()
        {
            var model = new Model { ModelId = Guid.NewGuid() };

            model.ModelType = new ModelType { ModelTypeId = MachineLearningModelTypes.SVM };

            var svm = Assert.IsType<SVMModel>(model.ExtraData);
            Assert.Equal(2, svm.KernelType);
            Assert.Equal(0, svm.SvmType);
            Assert.Equal(model.ModelId, svm.ModelId);
        }
    }
}
