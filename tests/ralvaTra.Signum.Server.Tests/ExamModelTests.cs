/*
 * Checks the Entity Framework model embedded as resources in the SignumFENVEZAEntities assembly,
 * and two conversions of the server's data classes. The first test loads the conceptual, store and
 * mapping schemas with EF6 metadata, generates mapping views, and then compares each ObjectSet
 * property of the context with its entity set through EF4 object metadata. The other tests check
 * that a trace's colour survives conversion to Trace and back, and how Datablock turns a time into
 * a data id and a column.
 */
using System.Collections.Generic;
using System.Data.Entity.Core.Mapping;
using System.Linq;
using System.Xml;
using ralvaTra.Signum.Server.Data;
using Xunit;
using Ef4 = System.Data.Metadata.Edm;
using Ef6 = System.Data.Entity.Core.Metadata.Edm;

namespace ralvaTra.Signum.Server.Tests
{
    public class ExamModelTests
    {
        private static XmlReader Resource(string name)
        {
            return XmlReader.Create(typeof(SignumFENVEZAEntities).Assembly.GetManifestResourceStream(name));
        }

        [Fact]
        public void ShippedExamModelMapsAndMatchesTheEntityClasses()
        {
            var edm = new Ef6.EdmItemCollection(new[] { Resource("SignumFENVEZADataModel.csdl") });
            var store = new Ef6.StoreItemCollection(new[] { Resource("SignumFENVEZADataModel.ssdl") });
            var mapping = new StorageMappingItemCollection(edm, store, new[] { Resource("SignumFENVEZADataModel.msl") });
            var errors = new List<Ef6.EdmSchemaError>();
            // GenerateViews collects mapping problems into the list instead of throwing, so an
            // empty list means the csdl, ssdl and msl agree.
            mapping.GenerateViews(errors);
            Assert.Empty(errors);

            var objectSpace = new Ef4.ObjectItemCollection();
            objectSpace.LoadFromAssembly(typeof(SignumFENVEZAEntities).Assembly);
            var container = edm.GetEntityContainer("SignumFENVEZAEntities");
            // Every public ObjectSet<T> property of the context must match one entity set in the
            // container, so the counts must be equal.
            var sets = typeof(SignumFENVEZAEntities).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(System.Data.Objects.ObjectSet<>))
                .ToList();
            Assert.Equal(container.EntitySets.Count, sets.Count);
            foreach (var set in sets)
            {
                var conceptual = container.GetEntitySetByName(set.Name, false).ElementType;
                var clr = objectSpace.GetItem<Ef4.EntityType>(set.PropertyType.GetGenericArguments()[0].FullName);
                // Names are sorted on both sides so declaration order doesn't matter; navigation
                // properties are compared by name together with their relationship name.
                Assert.Equal(clr.KeyMembers.Select(m => m.Name).OrderBy(n => n), conceptual.KeyMembers.Select(m => m.Name).OrderBy(n => n));
                Assert.Equal(clr.Properties.Select(p => p.Name).OrderBy(n => n), conceptual.Properties.Select(p => p.Name).OrderBy(n => n));
                Assert.Equal(clr.NavigationProperties.Select(n => n.Name + ":" + n.RelationshipType.Name).OrderBy(n => n),
                    conceptual.NavigationProperties.Select(n => n.Name + ":" + n.RelationshipType.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void StoredTraceKeepsTheAlphaOfItsColour()
        {
            var trace = new ralvaTra.Signum.Data.MontageTrace(System.Guid.NewGuid(), 0, "Fp1-F3", false, 0xFF336699u, true, true, false,
                new ralvaTra.Signum.Data.MontageDisplayParameter(20, 90), new ralvaTra.Signum.Data.Filter[0], new ralvaTra.Signum.Data.TraceCombination[0]);
            // The full value, top byte included, must come back from the round trip through Trace.
            Assert.Equal(0xFF336699u, new Trace(trace).ToMontageTrace().Color);
        }

        [Fact]
        public void DataIdOfATimeOnABlockBorderIsTheNextBlock()
        {
            // 10 data ids per second, 256 samples each: 0.3 s is the start of data id 3
            var block = new Datablock { StartTime = new System.DateTime(2024, 1, 1), BaseDenominator = 1, BaseNumerator = 256 };
            short column;
            // 3,000,000 ticks of 100 ns make the 0.3 s; a time on a border belongs to the block it
            // starts, at column 0.
            Assert.Equal(3, block.DataIdFromDateTime(block.StartTime.AddTicks(3000000), 10, out column));
            Assert.Equal(0, column);
        }
    }
}
