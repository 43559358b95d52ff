using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Mapping;
using System.Linq;
using System.Xml;
using Customers.Data;
using Xunit;
using Ef4 = System.Data.Metadata.Edm;
using Ef6 = System.Data.Entity.Core.Metadata.Edm;

namespace Customers.Data.Tests
{
    public class CustomersModelTests
    {
        private static XmlReader Resource(string name)
        {
            return XmlReader.Create(typeof(CustomersEntities).Assembly.GetManifestResourceStream(name));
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
        public void ShippedMetadataLoadsMapsAndMatchesEveryEntitySetOfTheContext()
        {
            var edm = new Ef6.EdmItemCollection(new[] { Resource("CustomersModel.csdl") });
            var store = new Ef6.StoreItemCollection(new[] { Resource("CustomersModel.ssdl") });
            var mapping = new StorageMappingItemCollection(edm, store, new[] { Resource("CustomersModel.msl") });
            var errors = new List<Ef6.EdmSchemaError>();
            mapping.GenerateViews(errors);
            Assert.Empty(errors);

            // The object side as EF4 builds it from the entity classes and the relationship attributes.
            var objectSpace = new Ef4.ObjectItemCollection();
            objectSpace.LoadFromAssembly(typeof(CustomersEntities).Assembly);

            var container = edm.GetEntityContainer("CustomersEntities");
            var sets = typeof(CustomersEntities).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(global::System.Data.Objects.ObjectSet<>))
                .ToList();
            Assert.Equal(container.EntitySets.Count, sets.Count);
            foreach (var set in sets)
            {
                var conceptual = container.GetEntitySetByName(set.Name, false).ElementType;
                var clr = objectSpace.GetItem<Ef4.EntityType>(set.PropertyType.GetGenericArguments()[0].FullName);
                Assert.Equal(clr.Name, conceptual.Name);
                Assert.Equal(clr.KeyMembers.Select(m => m.Name).OrderBy(n => n), conceptual.KeyMembers.Select(m => m.Name).OrderBy(n => n));
                Assert.Equal(Shape(clr.Properties), Shape(conceptual.Properties));
                Assert.Equal(
                    clr.NavigationProperties.Select(n => n.Name + ":" + n.RelationshipType.Name + ":" + n.FromEndMember.Name + ">" + n.ToEndMember.Name + ":" + n.ToEndMember.RelationshipMultiplicity).OrderBy(s => s),
                    conceptual.NavigationProperties.Select(n => n.Name + ":" + n.RelationshipType.Name + ":" + n.FromEndMember.Name + ">" + n.ToEndMember.Name + ":" + n.ToEndMember.RelationshipMultiplicity).OrderBy(s => s));
            }
        }

        [Fact]
        public void OrderTotalWithDiscountFollowsTheNavigationProperties()
        {
            var customer = new Customer { DiscountLevel = 0.15 };
            var system = new Customers.Data.System();
            system.Customer = customer;
            var order = new Order();
            order.System = system;
            order.ProductToOrders.Add(new ProductToOrder { ProductUnitPrice = 400m, Quantity = 2, CurrencyId = 1 });
            order.ProductToOrders.Add(new ProductToOrder { ProductUnitPrice = 200m, Quantity = 1, CurrencyId = 1 });

            Assert.Same(order, system.Orders.Single());
            Assert.Same(system, customer.Systems.Single());
            Assert.Equal(850m, order.OrderTotalWithCustomerDiscount);
        }

        [Fact]
        public void OrderTotalStringRefusesMixedCurrencies()
        {
            var order = new Order();
            order.ProductToOrders.Add(new ProductToOrder { ProductUnitPrice = 1m, Quantity = 1, CurrencyId = 1 });
            order.ProductToOrders.Add(new ProductToOrder { ProductUnitPrice = 1m, Quantity = 1, CurrencyId = 2 });

            Assert.Throws<InvalidOperationException>(() => order.OrderTotalString);
        }
    }
}
