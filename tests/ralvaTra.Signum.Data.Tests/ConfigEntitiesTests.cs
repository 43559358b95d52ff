/*
 * Checks that the conceptual, store and mapping schemas embedded in the ConfigEntities assembly
 * load into the Entity Framework 6 metadata classes and generate mapping views without errors. It
 * also checks that they describe the same entity sets, keys, scalar properties and navigation
 * properties as the entity classes in that assembly. The class side is read through the older
 * System.Data.Metadata.Edm object item collection and the conceptual side through the EF6
 * collections. Both sides are therefore reduced to sorted strings before they are compared.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Mapping;
using System.Linq;
using System.Xml;
using ralvaTra.Signum.Config.Data;
using Xunit;
using Ef4 = System.Data.Metadata.Edm;
using Ef6 = System.Data.Entity.Core.Metadata.Edm;

namespace ralvaTra.Signum.Data.Tests
{
    public class ConfigEntitiesTests
    {
        // Names as ConnectionStringHelper.ConfigConnectionString gives them: res://*/Config.Config.csdl etc.
        private static XmlReader Resource(string name)
        {
            // Opens an embedded resource of the assembly holding ConfigEntities; a name that
            // matches no resource gives a null stream, which XmlReader.Create refuses.
            return XmlReader.Create(typeof(ConfigEntities).Assembly.GetManifestResourceStream(name));
        }

        /// <summary>
        /// Flattens properties to sorted name:PrimitiveTypeKind:Nullable strings, for example
        /// Id:Guid:False, so two lists compare regardless of declaration order; the cast means each
        /// property must have a primitive type or an InvalidCastException is thrown.
        /// </summary>
        private static IEnumerable<string> Shape(IEnumerable<Ef4.EdmProperty> properties)
        {
            return properties.Select(p => p.Name + ":" + ((Ef4.PrimitiveType)p.TypeUsage.EdmType).PrimitiveTypeKind + ":" + p.Nullable).OrderBy(s => s);
        }

        /// <summary>
        /// Same shape for the EF6 property type, so both metadata generations yield strings that
        /// can be compared directly.
        /// </summary>
        private static IEnumerable<string> Shape(IEnumerable<Ef6.EdmProperty> properties)
        {
            return properties.Select(p => p.Name + ":" + ((Ef6.PrimitiveType)p.TypeUsage.EdmType).PrimitiveTypeKind + ":" + p.Nullable).OrderBy(s => s);
        }

        [Fact]
        public void ShippedConfigMetadataLoadsMapsAndMatchesTheEntityClasses()
        {
            var edm = new Ef6.EdmItemCollection(new[] { Resource("Config.Config.csdl") });
            var store = new Ef6.StoreItemCollection(new[] { Resource("Config.Config.ssdl") });
            var mapping = new StorageMappingItemCollection(edm, store, new[] { Resource("Config.Config.msl") });
            var errors = new List<Ef6.EdmSchemaError>();
            // GenerateViews validates the mapping against both schemas and collects the problems
            // into errors, so the empty check below is what asserts the mapping is valid.
            mapping.GenerateViews(errors);
            Assert.Empty(errors);

            var objectSpace = new Ef4.ObjectItemCollection();
            // Loads the entity types of the assembly into the object space, so GetItem below can
            // find each class by its full name.
            objectSpace.LoadFromAssembly(typeof(ConfigEntities).Assembly);

            var container = edm.GetEntityContainer("ConfigEntities");
            // Only properties typed ObjectSet<T> count as sets; their number must equal the
            // container's entity set count, so a set missing on either side fails.
            var sets = typeof(ConfigEntities).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(System.Data.Objects.ObjectSet<>))
                .ToList();
            Assert.Equal(container.EntitySets.Count, sets.Count);
            foreach (var set in sets)
            {
                // The set property's name must equal the conceptual entity set name; false makes
                // this lookup case-sensitive.
                var conceptual = container.GetEntitySetByName(set.Name, false).ElementType;
                var clr = objectSpace.GetItem<Ef4.EntityType>(set.PropertyType.GetGenericArguments()[0].FullName);
                Assert.Equal(clr.KeyMembers.Select(m => m.Name).OrderBy(n => n), conceptual.KeyMembers.Select(m => m.Name).OrderBy(n => n));
                Assert.Equal(Shape(clr.Properties), Shape(conceptual.Properties));
                // Navigation properties are compared by their name, the relationship name and the
                // multiplicity of the far end.
                Assert.Equal(
                    clr.NavigationProperties.Select(n => n.Name + ":" + n.RelationshipType.Name + ":" + n.ToEndMember.RelationshipMultiplicity).OrderBy(s => s),
                    conceptual.NavigationProperties.Select(n => n.Name + ":" + n.RelationshipType.Name + ":" + n.ToEndMember.RelationshipMultiplicity).OrderBy(s => s));
            }
        }
    }
}
