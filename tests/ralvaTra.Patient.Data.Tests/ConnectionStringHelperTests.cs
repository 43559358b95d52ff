/*
 * Checks that the connection strings built from DatabaseSettings carry the server, catalog and
 * sign-in settings, and that the model metadata they name loads, maps without view errors and
 * matches the context classes. Each test first swaps in its own settings through UseSettings and
 * only then reads a string, because the helper keeps the string it built.
 * AssertMetadataLoadsAndFitsTheContext reads the csdl, ssdl and msl resources named in the string
 * and compares the conceptual model with the Edm attributes that Cecil reads from the compiled
 * assembly. The shared collection keeps xUnit from running these tests in parallel with others
 * that also replace the static settings.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Mapping;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Xml;
using Mono.Cecil;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.HL7;
using ralvaTra.Patient.Server.Data;
using Xunit;
using Ef6 = System.Data.Entity.Core.Metadata.Edm;

namespace ralvaTra.Patient.Data.Tests
{
    [Collection("DatabaseSettings")]
    public class ConnectionStringHelperTests
    {
        // DatabaseSettings.Current reads a machine-wide file; the tests put their settings in its place.
        private static void UseSettings(DatabaseSettings settings)
        {
            // Writing the private static field changes what Current returns; the Reset after it
            // drops any string built from the earlier settings, as the caching test below relies
            // on.
            typeof(DatabaseSettings).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, settings);
            ConnectionStringHelper.Reset();
        }

        private static XmlReader[] Resources(string metadata, string extension)
        {
            return metadata.Split('|').Where(p => p.EndsWith(extension))
                .Select(p => XmlReader.Create(typeof(PatientEntities).Assembly.GetManifestResourceStream(p.Substring("res://*/".Length))))
                .ToArray();
        }

        /// <summary>
        /// Gives the name that is compared with the model's primitive kind. Nullable&lt;T&gt; is
        /// unwrapped to T and byte[] becomes Binary, so int? gives Int32 and byte[] gives Binary;
        /// any other type keeps its short name, such as String.
        /// </summary>
        private static string Kind(TypeReference type)
        {
            var generic = type as GenericInstanceType;
            if (generic != null && generic.ElementType.FullName == "System.Nullable`1")
                type = generic.GenericArguments[0];
            return type.FullName == "System.Byte[]" ? "Binary" : type.Name;
        }

        /// <summary>
        /// Reads a named property of the attribute, not a constructor argument, and returns the
        /// fallback when the attribute does not set it; callers pass true for IsNullable and false
        /// for EntityKeyProperty.
        /// </summary>
        private static T Named<T>(CustomAttribute attribute, string name, T otherwise)
        {
            var argument = attribute.Properties.Where(p => p.Name == name).Select(p => (object)p.Argument.Value).FirstOrDefault();
            return argument == null ? otherwise : (T)argument;
        }

        /// <summary>
        /// Compares full names as Cecil reports them, so the attribute type never has to be loaded;
        /// gives null when the member has no such attribute.
        /// </summary>
        private static CustomAttribute Attribute(Mono.Cecil.ICustomAttributeProvider provider, string name)
        {
            return provider.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "System.Data.Objects.DataClasses." + name);
        }

        // Loads and maps the model the connection string names, and checks it against the context's
        // sets and the Edm attributes of the entity classes and the assembly (read with Cecil, as
        // Mono cannot load the entity types that implement WPF-typed interfaces).
        private static void AssertMetadataLoadsAndFitsTheContext(string connectionString, Type context, string container)
        {
            // The conceptual and store collections are built first because the mapping collection
            // is constructed from both of them.
            var metadata = new EntityConnectionStringBuilder(connectionString).Metadata;
            var edm = new Ef6.EdmItemCollection(Resources(metadata, ".csdl"));
            var store = new Ef6.StoreItemCollection(Resources(metadata, ".ssdl"));
            var mapping = new StorageMappingItemCollection(edm, store, Resources(metadata, ".msl"));
            var errors = new List<Ef6.EdmSchemaError>();
            // GenerateViews reports mapping problems into the list, so an empty list means every
            // set in the model maps to the store.
            mapping.GenerateViews(errors);
            Assert.Empty(errors);

            // The relationships are keyed "namespace.name" from the first two constructor
            // arguments of each EdmRelationshipAttribute, which is the key the navigation
            // attributes build below; two declarations with the same key would make ToDictionary
            // throw.
            var module = ModuleDefinition.ReadModule(context.Assembly.Location);
            var relationships = module.Assembly.CustomAttributes
                .Where(a => a.AttributeType.FullName == "System.Data.Objects.DataClasses.EdmRelationshipAttribute")
                .ToDictionary(a => (string)a.ConstructorArguments[0].Value + "." + (string)a.ConstructorArguments[1].Value, a => a.ConstructorArguments);
            // Every property typed ObjectSet<T> counts as a set, and their number must equal the
            // number of entity sets in the container, so a set missing on either side fails here.
            var sets = module.GetType(context.FullName).Properties
                .Where(p => p.PropertyType is GenericInstanceType && ((GenericInstanceType)p.PropertyType).ElementType.Name == "ObjectSet`1")
                .ToList();
            var conceptualContainer = edm.GetEntityContainer(container);
            Assert.Equal(conceptualContainer.EntitySets.Count, sets.Count);
            foreach (var set in sets)
            {
                // The lookup is case-sensitive, so a context set whose name differs from the model
                // only in case does not match.
                var conceptual = conceptualContainer.GetEntitySetByName(set.Name, false).ElementType;
                var clr = ((GenericInstanceType)set.PropertyType).GenericArguments[0].Resolve();
                // When the entity class's attribute sets no Name, the fallback "" is compared and
                // the assert fails.
                Assert.Equal(Named(Attribute(clr, "EdmEntityTypeAttribute"), "Name", ""), conceptual.Name);
                var scalars = clr.Properties.Where(p => Attribute(p, "EdmScalarPropertyAttribute") != null).ToList();
                // Keys are compared as sorted name lists, so the order in which the properties are
                // declared does not matter.
                Assert.Equal(scalars.Where(p => Named(Attribute(p, "EdmScalarPropertyAttribute"), "EntityKeyProperty", false)).Select(p => p.Name).OrderBy(n => n),
                    conceptual.KeyMembers.Select(m => m.Name).OrderBy(n => n));
                // Each scalar is compared as name:kind:nullable, for example Age:Int32:True for a
                // nullable int on both sides. Kind must spell the CLR type the way
                // PrimitiveTypeKind does, which is why byte[] becomes Binary. The cast requires
                // every conceptual property of the entity to be primitive.
                Assert.Equal(scalars.Select(p => p.Name + ":" + Kind(p.PropertyType) + ":" + Named(Attribute(p, "EdmScalarPropertyAttribute"), "IsNullable", true)).OrderBy(n => n),
                    conceptual.Properties.Select(p => p.Name + ":" + ((Ef6.PrimitiveType)p.TypeUsage.EdmType).PrimitiveTypeKind + ":" + p.Nullable).OrderBy(n => n));

                // Only properties that carry the navigation attribute count, and checking the
                // count first catches a navigation that exists on one side only.
                var navigations = clr.Properties.Select(p => new { p.Name, Attribute = Attribute(p, "EdmRelationshipNavigationPropertyAttribute") }).Where(n => n.Attribute != null).ToList();
                Assert.Equal(navigations.Count, conceptual.NavigationProperties.Count);
                foreach (var navigation in navigations)
                {
                    var arguments = navigation.Attribute.ConstructorArguments;
                    // Arguments 1 and 2 of the property's attribute are compared with the
                    // relationship name and the target end of the model's navigation.
                    var conceptualNavigation = conceptual.NavigationProperties[navigation.Name];
                    Assert.Equal((string)arguments[1].Value, conceptualNavigation.RelationshipType.Name);
                    Assert.Equal((string)arguments[2].Value, conceptualNavigation.ToEndMember.Name);

                    // The relationship the property names is declared on the assembly, with the ends of the model.
                    var relationship = relationships[(string)arguments[0].Value + "." + (string)arguments[1].Value];
                    // The end triples begin at argument 2 and argument 5: role name at i,
                    // multiplicity at i+1 and type at i+2. Each end becomes
                    // role:type:multiplicity, matching the name:element type:multiplicity strings
                    // built from the model on the next line.
                    var declaredEnds = new[] { 2, 5 }.Select(i => relationship[i].Value + ":" + ((TypeReference)relationship[i + 2].Value).Name + ":" + (int)relationship[i + 1].Value);
                    var modelEnds = conceptualNavigation.RelationshipType.RelationshipEndMembers.Select(e => e.Name + ":" + ((Ef6.RefType)e.TypeUsage.EdmType).ElementType.Name + ":" + (int)e.RelationshipMultiplicity);
                    Assert.Equal(modelEnds.OrderBy(e => e), declaredEnds.OrderBy(e => e));
                }
            }
        }

        [Fact]
        public void PatientConnectionStringCarriesTheSettingsAndTheModelItNamesLoads()
        {
            // SQL Server authentication is used so the user name has to reach the provider string
            // and integrated security has to stay off.
            UseSettings(new DatabaseSettings("127.0.0.1", "Patient") { Authentication = DatabaseAuthentication.SQLServer, SQLUserName = "user", SQLPassword = "secret" });

            var connectionString = ConnectionStringHelper.ConnectionString;

            // The entity string wraps a SqlClient string, so it is unpacked in two steps to reach
            // the values the settings put in. The helper is also expected to turn on
            // MultipleActiveResultSets.
            var entity = new EntityConnectionStringBuilder(connectionString);
            Assert.Equal("System.Data.SqlClient", entity.Provider);
            var sql = new SqlConnectionStringBuilder(entity.ProviderConnectionString);
            Assert.Equal("127.0.0.1", sql.DataSource);
            Assert.Equal("Patient", sql.InitialCatalog);
            Assert.Equal("user", sql.UserID);
            Assert.False(sql.IntegratedSecurity);
            Assert.True(sql.MultipleActiveResultSets);
            AssertMetadataLoadsAndFitsTheContext(connectionString, typeof(PatientEntities), "PatientEntities");
        }

        [Fact]
        public void HisConnectionStringUsesWindowsAuthenticationAndItsModelLoads()
        {
            // A user name is set together with Windows authentication, so the test shows that the
            // name is left out when integrated security is chosen.
            UseSettings(new DatabaseSettings { HISServerName = "127.0.0.1", HISDatabaseName = "HL7", HISAuthentication = DatabaseAuthentication.WindowsAuthentication, HISSQLUserName = "ignored" });

            var connectionString = ConnectionStringHelper.HISConnectionString;

            var sql = new SqlConnectionStringBuilder(new EntityConnectionStringBuilder(connectionString).ProviderConnectionString);
            Assert.True(sql.IntegratedSecurity);
            Assert.Equal("", sql.UserID);
            AssertMetadataLoadsAndFitsTheContext(connectionString, typeof(MALinkEntities), "MALinkEntities");
        }

        [Fact]
        public void StringIsCachedUntilResetAndMissingServerIsNotConfigured()
        {
            // Changing DatabaseName after the first read must not change the result, and
            // Assert.Same requires the very same string instance back.
            UseSettings(new DatabaseSettings("127.0.0.1", "Patient"));
            var first = ConnectionStringHelper.ConnectionString;
            DatabaseSettings.Current.DatabaseName = "Other";
            Assert.Same(first, ConnectionStringHelper.ConnectionString);

            // UseSettings clears the cache, so this read rebuilds from settings without a server
            // and must throw.
            UseSettings(new DatabaseSettings(null, "Patient"));
            Assert.Throws<ServerNotConfiguredException>(() => ConnectionStringHelper.ConnectionString);
        }
    }
}
