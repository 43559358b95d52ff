namespace Customers.Data
{
    /// <summary>
    /// There are no comments for CustomersEntities in the schema.
    /// </summary>
    public class CustomersEntities : global::System.Data.Objects.ObjectContext
    {
        /// <summary>
        /// Initializes a new CustomersEntities object using the connection string found in the 'CustomersEntities' section of the application configuration file.
        /// </summary>
        public CustomersEntities() : 
                base("name=CustomersEntities", "CustomersEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        /// <summary>
        /// Initialize a new CustomersEntities object.
        /// </summary>
        public CustomersEntities(string connectionString) : 
                base(connectionString, "CustomersEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        /// <summary>
        /// Initialize a new CustomersEntities object.
        /// </summary>
        public CustomersEntities(global::System.Data.EntityClient.EntityConnection connection) : 
                base(connection, "CustomersEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        private global::System.Data.Objects.ObjectSet<Customer> _Customers;
        /// <summary>
        /// There are no comments for Customers in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Customer> Customers
        {
            get
            {
                if ((this._Customers == null))
                {
                    this._Customers = base.CreateObjectSet<Customer>("Customers");
                }
                return this._Customers;
            }
        }
        private global::System.Data.Objects.ObjectSet<Distributor> _Distributors;
        /// <summary>
        /// There are no comments for Distributors in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Distributor> Distributors
        {
            get
            {
                if ((this._Distributors == null))
                {
                    this._Distributors = base.CreateObjectSet<Distributor>("Distributors");
                }
                return this._Distributors;
            }
        }
        private global::System.Data.Objects.ObjectSet<Person> _People;
        /// <summary>
        /// There are no comments for People in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Person> People
        {
            get
            {
                if ((this._People == null))
                {
                    this._People = base.CreateObjectSet<Person>("People");
                }
                return this._People;
            }
        }
        private global::System.Data.Objects.ObjectSet<ProductType> _ProductTypes;
        /// <summary>
        /// There are no comments for ProductTypes in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<ProductType> ProductTypes
        {
            get
            {
                if ((this._ProductTypes == null))
                {
                    this._ProductTypes = base.CreateObjectSet<ProductType>("ProductTypes");
                }
                return this._ProductTypes;
            }
        }
        private global::System.Data.Objects.ObjectSet<Currency> _Currencies;
        /// <summary>
        /// There are no comments for Currencies in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Currency> Currencies
        {
            get
            {
                if ((this._Currencies == null))
                {
                    this._Currencies = base.CreateObjectSet<Currency>("Currencies");
                }
                return this._Currencies;
            }
        }
        private global::System.Data.Objects.ObjectSet<ProductCurrencyPrice> _ProductCurrencyPrices;
        /// <summary>
        /// There are no comments for ProductCurrencyPrices in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<ProductCurrencyPrice> ProductCurrencyPrices
        {
            get
            {
                if ((this._ProductCurrencyPrices == null))
                {
                    this._ProductCurrencyPrices = base.CreateObjectSet<ProductCurrencyPrice>("ProductCurrencyPrices");
                }
                return this._ProductCurrencyPrices;
            }
        }
        private global::System.Data.Objects.ObjectSet<Order> _Orders;
        /// <summary>
        /// There are no comments for Orders in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Order> Orders
        {
            get
            {
                if ((this._Orders == null))
                {
                    this._Orders = base.CreateObjectSet<Order>("Orders");
                }
                return this._Orders;
            }
        }
        private global::System.Data.Objects.ObjectSet<ProductPriceInCurrencyForCustomerView> _ProductPriceInCurrencyForCustomerViews;
        /// <summary>
        /// There are no comments for ProductPriceInCurrencyForCustomerViews in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<ProductPriceInCurrencyForCustomerView> ProductPriceInCurrencyForCustomerViews
        {
            get
            {
                if ((this._ProductPriceInCurrencyForCustomerViews == null))
                {
                    this._ProductPriceInCurrencyForCustomerViews = base.CreateObjectSet<ProductPriceInCurrencyForCustomerView>("ProductPriceInCurrencyForCustomerViews");
                }
                return this._ProductPriceInCurrencyForCustomerViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<OrderView> _OrderViews;
        /// <summary>
        /// There are no comments for OrderView in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<OrderView> OrderViews
        {
            get
            {
                if ((this._OrderViews == null))
                {
                    this._OrderViews = base.CreateObjectSet<OrderView>("OrderViews");
                }
                return this._OrderViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<ChargeType> _ChargeTypes;
        /// <summary>
        /// There are no comments for ChargeTypes in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<ChargeType> ChargeTypes
        {
            get
            {
                if ((this._ChargeTypes == null))
                {
                    this._ChargeTypes = base.CreateObjectSet<ChargeType>("ChargeTypes");
                }
                return this._ChargeTypes;
            }
        }
        private global::System.Data.Objects.ObjectSet<ProductToOrder> _ProductToOrders;
        /// <summary>
        /// There are no comments for ProductToOrders in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<ProductToOrder> ProductToOrders
        {
            get
            {
                if ((this._ProductToOrders == null))
                {
                    this._ProductToOrders = base.CreateObjectSet<ProductToOrder>("ProductToOrders");
                }
                return this._ProductToOrders;
            }
        }
        private global::System.Data.Objects.ObjectSet<OrderPayment> _OrderPayments;
        /// <summary>
        /// There are no comments for OrderPayment in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<OrderPayment> OrderPayments
        {
            get
            {
                if ((this._OrderPayments == null))
                {
                    this._OrderPayments = base.CreateObjectSet<OrderPayment>("OrderPayments");
                }
                return this._OrderPayments;
            }
        }
        private global::System.Data.Objects.ObjectSet<System> _Systems;
        /// <summary>
        /// There are no comments for Systems in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<System> Systems
        {
            get
            {
                if ((this._Systems == null))
                {
                    this._Systems = base.CreateObjectSet<System>("Systems");
                }
                return this._Systems;
            }
        }
        private global::System.Data.Objects.ObjectSet<ProductPriceInCurrencyForCustomerView2> _ProductPriceInCurrencyForCustomerView2;
        /// <summary>
        /// There are no comments for ProductPriceInCurrencyForCustomerView2 in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<ProductPriceInCurrencyForCustomerView2> ProductPriceInCurrencyForCustomerView2
        {
            get
            {
                if ((this._ProductPriceInCurrencyForCustomerView2 == null))
                {
                    this._ProductPriceInCurrencyForCustomerView2 = base.CreateObjectSet<ProductPriceInCurrencyForCustomerView2>("ProductPriceInCurrencyForCustomerView2");
                }
                return this._ProductPriceInCurrencyForCustomerView2;
            }
        }
        private global::System.Data.Objects.ObjectSet<Product> _Products;
        /// <summary>
        /// There are no comments for Products in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Product> Products
        {
            get
            {
                if ((this._Products == null))
                {
                    this._Products = base.CreateObjectSet<Product>("Products");
                }
                return this._Products;
            }
        }
        private global::System.Data.Objects.ObjectSet<ProductWithOneTimeUnitsProduct> _ProductWithOneTimeUnitsProducts;
        /// <summary>
        /// There are no comments for ProductWithOneTimeUnitsProducts in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<ProductWithOneTimeUnitsProduct> ProductWithOneTimeUnitsProducts
        {
            get
            {
                if ((this._ProductWithOneTimeUnitsProducts == null))
                {
                    this._ProductWithOneTimeUnitsProducts = base.CreateObjectSet<ProductWithOneTimeUnitsProduct>("ProductWithOneTimeUnitsProducts");
                }
                return this._ProductWithOneTimeUnitsProducts;
            }
        }
        private global::System.Data.Objects.ObjectSet<CustomerSystemActivatedView> _CustomerSystemActivatedViews;
        /// <summary>
        /// There are no comments for CustomerSystemActivatedView in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CustomerSystemActivatedView> CustomerSystemActivatedViews
        {
            get
            {
                if ((this._CustomerSystemActivatedViews == null))
                {
                    this._CustomerSystemActivatedViews = base.CreateObjectSet<CustomerSystemActivatedView>("CustomerSystemActivatedViews");
                }
                return this._CustomerSystemActivatedViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<DistributersSale> _DistributersSales;
        /// <summary>
        /// There are no comments for DistributersSales in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<DistributersSale> DistributersSales
        {
            get
            {
                if ((this._DistributersSales == null))
                {
                    this._DistributersSales = base.CreateObjectSet<DistributersSale>("DistributersSales");
                }
                return this._DistributersSales;
            }
        }
        private global::System.Data.Objects.ObjectSet<Role> _Roles;
        /// <summary>
        /// There are no comments for Roles in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Role> Roles
        {
            get
            {
                if ((this._Roles == null))
                {
                    this._Roles = base.CreateObjectSet<Role>("Roles");
                }
                return this._Roles;
            }
        }
        private global::System.Data.Objects.ObjectSet<AcceptanceTest> _AcceptanceTests;
        /// <summary>
        /// There are no comments for AcceptanceTests in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<AcceptanceTest> AcceptanceTests
        {
            get
            {
                if ((this._AcceptanceTests == null))
                {
                    this._AcceptanceTests = base.CreateObjectSet<AcceptanceTest>("AcceptanceTests");
                }
                return this._AcceptanceTests;
            }
        }
        private global::System.Data.Objects.ObjectSet<AcceptanceTestItem> _AcceptanceTestItems;
        /// <summary>
        /// There are no comments for AcceptanceTestItems in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<AcceptanceTestItem> AcceptanceTestItems
        {
            get
            {
                if ((this._AcceptanceTestItems == null))
                {
                    this._AcceptanceTestItems = base.CreateObjectSet<AcceptanceTestItem>("AcceptanceTestItems");
                }
                return this._AcceptanceTestItems;
            }
        }
        private global::System.Data.Objects.ObjectSet<AcceptanceTestRun> _AcceptanceTestRuns;
        /// <summary>
        /// There are no comments for AcceptanceTestRuns in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<AcceptanceTestRun> AcceptanceTestRuns
        {
            get
            {
                if ((this._AcceptanceTestRuns == null))
                {
                    this._AcceptanceTestRuns = base.CreateObjectSet<AcceptanceTestRun>("AcceptanceTestRuns");
                }
                return this._AcceptanceTestRuns;
            }
        }
        private global::System.Data.Objects.ObjectSet<AcceptanceTestItemResult> _AcceptanceTestItemResults;
        /// <summary>
        /// There are no comments for AcceptanceTestItemResults in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<AcceptanceTestItemResult> AcceptanceTestItemResults
        {
            get
            {
                if ((this._AcceptanceTestItemResults == null))
                {
                    this._AcceptanceTestItemResults = base.CreateObjectSet<AcceptanceTestItemResult>("AcceptanceTestItemResults");
                }
                return this._AcceptanceTestItemResults;
            }
        }
        private global::System.Data.Objects.ObjectSet<TariffItemCategory> _TariffItemCategories;
        /// <summary>
        /// There are no comments for TariffItemCategories in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<TariffItemCategory> TariffItemCategories
        {
            get
            {
                if ((this._TariffItemCategories == null))
                {
                    this._TariffItemCategories = base.CreateObjectSet<TariffItemCategory>("TariffItemCategories");
                }
                return this._TariffItemCategories;
            }
        }
        private global::System.Data.Objects.ObjectSet<TariffItemType> _TariffItemTypes;
        /// <summary>
        /// There are no comments for TariffItemTypes in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<TariffItemType> TariffItemTypes
        {
            get
            {
                if ((this._TariffItemTypes == null))
                {
                    this._TariffItemTypes = base.CreateObjectSet<TariffItemType>("TariffItemTypes");
                }
                return this._TariffItemTypes;
            }
        }
        private global::System.Data.Objects.ObjectSet<TariffItem2> _TariffItem2;
        /// <summary>
        /// There are no comments for TariffItem2 in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<TariffItem2> TariffItem2
        {
            get
            {
                if ((this._TariffItem2 == null))
                {
                    this._TariffItem2 = base.CreateObjectSet<TariffItem2>("TariffItem2");
                }
                return this._TariffItem2;
            }
        }
        private global::System.Data.Objects.ObjectSet<CloudArchiveItem> _CloudArchiveItems;
        /// <summary>
        /// There are no comments for CloudArchiveItems in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CloudArchiveItem> CloudArchiveItems
        {
            get
            {
                if ((this._CloudArchiveItems == null))
                {
                    this._CloudArchiveItems = base.CreateObjectSet<CloudArchiveItem>("CloudArchiveItems");
                }
                return this._CloudArchiveItems;
            }
        }
        private global::System.Data.Objects.ObjectSet<CloudArchiveItemView> _CloudArchiveItemViews;
        /// <summary>
        /// There are no comments for CloudArchiveItemView in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CloudArchiveItemView> CloudArchiveItemViews
        {
            get
            {
                if ((this._CloudArchiveItemViews == null))
                {
                    this._CloudArchiveItemViews = base.CreateObjectSet<CloudArchiveItemView>("CloudArchiveItemViews");
                }
                return this._CloudArchiveItemViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<CloudArchiveView> _CloudArchiveViews;
        /// <summary>
        /// There are no comments for CloudArchiveView in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CloudArchiveView> CloudArchiveViews
        {
            get
            {
                if ((this._CloudArchiveViews == null))
                {
                    this._CloudArchiveViews = base.CreateObjectSet<CloudArchiveView>("CloudArchiveViews");
                }
                return this._CloudArchiveViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<sysdiagram> _sysdiagrams;
        /// <summary>
        /// There are no comments for sysdiagrams in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<sysdiagram> sysdiagrams
        {
            get
            {
                if ((this._sysdiagrams == null))
                {
                    this._sysdiagrams = base.CreateObjectSet<sysdiagram>("sysdiagrams");
                }
                return this._sysdiagrams;
            }
        }
        private global::System.Data.Objects.ObjectSet<webpages_Membership> _webpages_Membership;
        /// <summary>
        /// There are no comments for webpages_Membership in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<webpages_Membership> webpages_Membership
        {
            get
            {
                if ((this._webpages_Membership == null))
                {
                    this._webpages_Membership = base.CreateObjectSet<webpages_Membership>("webpages_Membership");
                }
                return this._webpages_Membership;
            }
        }
        private global::System.Data.Objects.ObjectSet<webpages_OAuthMembership> _webpages_OAuthMembership;
        /// <summary>
        /// There are no comments for webpages_OAuthMembership in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<webpages_OAuthMembership> webpages_OAuthMembership
        {
            get
            {
                if ((this._webpages_OAuthMembership == null))
                {
                    this._webpages_OAuthMembership = base.CreateObjectSet<webpages_OAuthMembership>("webpages_OAuthMembership");
                }
                return this._webpages_OAuthMembership;
            }
        }
        private global::System.Data.Objects.ObjectSet<webpages_Roles> _webpages_Roles;
        /// <summary>
        /// There are no comments for webpages_Roles in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<webpages_Roles> webpages_Roles
        {
            get
            {
                if ((this._webpages_Roles == null))
                {
                    this._webpages_Roles = base.CreateObjectSet<webpages_Roles>("webpages_Roles");
                }
                return this._webpages_Roles;
            }
        }
        private global::System.Data.Objects.ObjectSet<CustomerSystemDistributorView> _CustomerSystemDistributorViews;
        /// <summary>
        /// There are no comments for CustomerSystemDistributorView in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CustomerSystemDistributorView> CustomerSystemDistributorViews
        {
            get
            {
                if ((this._CustomerSystemDistributorViews == null))
                {
                    this._CustomerSystemDistributorViews = base.CreateObjectSet<CustomerSystemDistributorView>("CustomerSystemDistributorViews");
                }
                return this._CustomerSystemDistributorViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<DistributorPersonsView> _DistributorPersonsViews;
        /// <summary>
        /// There are no comments for DistributorPersonsView in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<DistributorPersonsView> DistributorPersonsViews
        {
            get
            {
                if ((this._DistributorPersonsViews == null))
                {
                    this._DistributorPersonsViews = base.CreateObjectSet<DistributorPersonsView>("DistributorPersonsViews");
                }
                return this._DistributorPersonsViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<SystemView> _SystemViews;
        /// <summary>
        /// There are no comments for SystemView in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<SystemView> SystemViews
        {
            get
            {
                if ((this._SystemViews == null))
                {
                    this._SystemViews = base.CreateObjectSet<SystemView>("SystemViews");
                }
                return this._SystemViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<UsageView> _UsageViews;
        /// <summary>
        /// There are no comments for UsageView in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<UsageView> UsageViews
        {
            get
            {
                if ((this._UsageViews == null))
                {
                    this._UsageViews = base.CreateObjectSet<UsageView>("UsageViews");
                }
                return this._UsageViews;
            }
        }
        private global::System.Data.Objects.ObjectSet<Site> _Sites;
        /// <summary>
        /// There are no comments for Sites in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Site> Sites
        {
            get
            {
                if ((this._Sites == null))
                {
                    this._Sites = base.CreateObjectSet<Site>("Sites");
                }
                return this._Sites;
            }
        }
        private global::System.Data.Objects.ObjectSet<SystemCloudArchiveInfo> _SystemCloudArchiveInfoes;
        /// <summary>
        /// There are no comments for SystemCloudArchiveInfoes in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<SystemCloudArchiveInfo> SystemCloudArchiveInfoes
        {
            get
            {
                if ((this._SystemCloudArchiveInfoes == null))
                {
                    this._SystemCloudArchiveInfoes = base.CreateObjectSet<SystemCloudArchiveInfo>("SystemCloudArchiveInfoes");
                }
                return this._SystemCloudArchiveInfoes;
            }
        }
        private global::System.Data.Objects.ObjectSet<SiteCloudArchiveInfo> _SiteCloudArchiveInfoes;
        /// <summary>
        /// There are no comments for SiteCloudArchiveInfoes in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<SiteCloudArchiveInfo> SiteCloudArchiveInfoes
        {
            get
            {
                if ((this._SiteCloudArchiveInfoes == null))
                {
                    this._SiteCloudArchiveInfoes = base.CreateObjectSet<SiteCloudArchiveInfo>("SiteCloudArchiveInfoes");
                }
                return this._SiteCloudArchiveInfoes;
            }
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the Customers EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCustomers(Customer customer)
        {
            base.AddObject("Customers", customer);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the Distributors EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToDistributors(Distributor distributor)
        {
            base.AddObject("Distributors", distributor);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the People EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToPeople(Person person)
        {
            base.AddObject("People", person);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the ProductTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToProductTypes(ProductType productType)
        {
            base.AddObject("ProductTypes", productType);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the Currencies EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCurrencies(Currency currency)
        {
            base.AddObject("Currencies", currency);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the ProductCurrencyPrices EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToProductCurrencyPrices(ProductCurrencyPrice productCurrencyPrice)
        {
            base.AddObject("ProductCurrencyPrices", productCurrencyPrice);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the Orders EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToOrders(Order order)
        {
            base.AddObject("Orders", order);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the ProductPriceInCurrencyForCustomerViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToProductPriceInCurrencyForCustomerViews(ProductPriceInCurrencyForCustomerView productPriceInCurrencyForCustomerView)
        {
            base.AddObject("ProductPriceInCurrencyForCustomerViews", productPriceInCurrencyForCustomerView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the OrderViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToOrderViews(OrderView orderView)
        {
            base.AddObject("OrderViews", orderView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the ChargeTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToChargeTypes(ChargeType chargeType)
        {
            base.AddObject("ChargeTypes", chargeType);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the ProductToOrders EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToProductToOrders(ProductToOrder productToOrder)
        {
            base.AddObject("ProductToOrders", productToOrder);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the OrderPayments EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToOrderPayments(OrderPayment orderPayment)
        {
            base.AddObject("OrderPayments", orderPayment);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the Systems EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSystems(System system)
        {
            base.AddObject("Systems", system);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the ProductPriceInCurrencyForCustomerView2 EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToProductPriceInCurrencyForCustomerView2(ProductPriceInCurrencyForCustomerView2 productPriceInCurrencyForCustomerView2)
        {
            base.AddObject("ProductPriceInCurrencyForCustomerView2", productPriceInCurrencyForCustomerView2);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the Products EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToProducts(Product product)
        {
            base.AddObject("Products", product);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the ProductWithOneTimeUnitsProducts EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToProductWithOneTimeUnitsProducts(ProductWithOneTimeUnitsProduct productWithOneTimeUnitsProduct)
        {
            base.AddObject("ProductWithOneTimeUnitsProducts", productWithOneTimeUnitsProduct);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the CustomerSystemActivatedViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCustomerSystemActivatedViews(CustomerSystemActivatedView customerSystemActivatedView)
        {
            base.AddObject("CustomerSystemActivatedViews", customerSystemActivatedView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the DistributersSales EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToDistributersSales(DistributersSale distributersSale)
        {
            base.AddObject("DistributersSales", distributersSale);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the Roles EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToRoles(Role role)
        {
            base.AddObject("Roles", role);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the AcceptanceTests EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToAcceptanceTests(AcceptanceTest acceptanceTest)
        {
            base.AddObject("AcceptanceTests", acceptanceTest);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the AcceptanceTestItems EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToAcceptanceTestItems(AcceptanceTestItem acceptanceTestItem)
        {
            base.AddObject("AcceptanceTestItems", acceptanceTestItem);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the AcceptanceTestRuns EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToAcceptanceTestRuns(AcceptanceTestRun acceptanceTestRun)
        {
            base.AddObject("AcceptanceTestRuns", acceptanceTestRun);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the AcceptanceTestItemResults EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToAcceptanceTestItemResults(AcceptanceTestItemResult acceptanceTestItemResult)
        {
            base.AddObject("AcceptanceTestItemResults", acceptanceTestItemResult);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the TariffItemCategories EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToTariffItemCategories(TariffItemCategory tariffItemCategory)
        {
            base.AddObject("TariffItemCategories", tariffItemCategory);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the TariffItemTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToTariffItemTypes(TariffItemType tariffItemType)
        {
            base.AddObject("TariffItemTypes", tariffItemType);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the TariffItem2 EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToTariffItem2(TariffItem2 tariffItem2)
        {
            base.AddObject("TariffItem2", tariffItem2);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the CloudArchiveItems EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCloudArchiveItems(CloudArchiveItem cloudArchiveItem)
        {
            base.AddObject("CloudArchiveItems", cloudArchiveItem);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the CloudArchiveItemViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCloudArchiveItemViews(CloudArchiveItemView cloudArchiveItemView)
        {
            base.AddObject("CloudArchiveItemViews", cloudArchiveItemView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the CloudArchiveViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCloudArchiveViews(CloudArchiveView cloudArchiveView)
        {
            base.AddObject("CloudArchiveViews", cloudArchiveView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the sysdiagrams EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosysdiagrams(sysdiagram sysdiagram)
        {
            base.AddObject("sysdiagrams", sysdiagram);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the webpages_Membership EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTowebpages_Membership(webpages_Membership webpages_Membership)
        {
            base.AddObject("webpages_Membership", webpages_Membership);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the webpages_OAuthMembership EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTowebpages_OAuthMembership(webpages_OAuthMembership webpages_OAuthMembership)
        {
            base.AddObject("webpages_OAuthMembership", webpages_OAuthMembership);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the webpages_Roles EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTowebpages_Roles(webpages_Roles webpages_Roles)
        {
            base.AddObject("webpages_Roles", webpages_Roles);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the CustomerSystemDistributorViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCustomerSystemDistributorViews(CustomerSystemDistributorView customerSystemDistributorView)
        {
            base.AddObject("CustomerSystemDistributorViews", customerSystemDistributorView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the DistributorPersonsViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToDistributorPersonsViews(DistributorPersonsView distributorPersonsView)
        {
            base.AddObject("DistributorPersonsViews", distributorPersonsView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the SystemViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSystemViews(SystemView systemView)
        {
            base.AddObject("SystemViews", systemView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the UsageViews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToUsageViews(UsageView usageView)
        {
            base.AddObject("UsageViews", usageView);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the Sites EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSites(Site site)
        {
            base.AddObject("Sites", site);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the SystemCloudArchiveInfoes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSystemCloudArchiveInfoes(SystemCloudArchiveInfo systemCloudArchiveInfo)
        {
            base.AddObject("SystemCloudArchiveInfoes", systemCloudArchiveInfo);
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the SiteCloudArchiveInfoes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSiteCloudArchiveInfoes(SiteCloudArchiveInfo siteCloudArchiveInfo)
        {
            base.AddObject("SiteCloudArchiveInfoes", siteCloudArchiveInfo);
        }
        /// <summary>
        /// There are no comments for GetLicenseUsagePerCustomerForDistributorAndMonth in the schema.
        /// </summary>
        public global::System.Data.Objects.ObjectResult<LicenseUsagePerCustomerResult> GetLicenseUsagePerCustomerForDistributorAndMonth(global::System.Nullable<int> year, global::System.Nullable<int> month, global::System.Nullable<global::System.Guid> distributorId)
        {
            global::System.Data.Objects.ObjectParameter yearParameter;
            if ((year.HasValue == true))
            {
                yearParameter = new global::System.Data.Objects.ObjectParameter("year", year);
            }
            else
            {
                yearParameter = new global::System.Data.Objects.ObjectParameter("year", typeof(int));
            }
            global::System.Data.Objects.ObjectParameter monthParameter;
            if ((month.HasValue == true))
            {
                monthParameter = new global::System.Data.Objects.ObjectParameter("month", month);
            }
            else
            {
                monthParameter = new global::System.Data.Objects.ObjectParameter("month", typeof(int));
            }
            global::System.Data.Objects.ObjectParameter distributorIdParameter;
            if ((distributorId.HasValue == true))
            {
                distributorIdParameter = new global::System.Data.Objects.ObjectParameter("distributorId", distributorId);
            }
            else
            {
                distributorIdParameter = new global::System.Data.Objects.ObjectParameter("distributorId", typeof(global::System.Guid));
            }
            return base.ExecuteFunction<LicenseUsagePerCustomerResult>("GetLicenseUsagePerCustomerForDistributorAndMonth", yearParameter, monthParameter, distributorIdParameter);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public global::System.Data.Objects.ObjectResult<LicenseUsagePerDistributorResult> GetLicenseUsagePerDistributorForMonth(global::System.Nullable<int> year, global::System.Nullable<int> month)
        {
            global::System.Data.Objects.ObjectParameter yearParameter;
            if ((year.HasValue == true))
            {
                yearParameter = new global::System.Data.Objects.ObjectParameter("year", year);
            }
            else
            {
                yearParameter = new global::System.Data.Objects.ObjectParameter("year", typeof(int));
            }
            global::System.Data.Objects.ObjectParameter monthParameter;
            if ((month.HasValue == true))
            {
                monthParameter = new global::System.Data.Objects.ObjectParameter("month", month);
            }
            else
            {
                monthParameter = new global::System.Data.Objects.ObjectParameter("month", typeof(int));
            }
            return base.ExecuteFunction<LicenseUsagePerDistributorResult>("GetLicenseUsagePerDistributorForMonth", yearParameter, monthParameter);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int sp_alterdiagram(string diagramname, global::System.Nullable<int> owner_id, global::System.Nullable<int> version, byte[] definition)
        {
            global::System.Data.Objects.ObjectParameter diagramnameParameter;
            if ((diagramname != null))
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", diagramname);
            }
            else
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", typeof(string));
            }
            global::System.Data.Objects.ObjectParameter owner_idParameter;
            if ((owner_id.HasValue == true))
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", owner_id);
            }
            else
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", typeof(int));
            }
            global::System.Data.Objects.ObjectParameter versionParameter;
            if ((version.HasValue == true))
            {
                versionParameter = new global::System.Data.Objects.ObjectParameter("version", version);
            }
            else
            {
                versionParameter = new global::System.Data.Objects.ObjectParameter("version", typeof(int));
            }
            global::System.Data.Objects.ObjectParameter definitionParameter;
            if ((definition != null))
            {
                definitionParameter = new global::System.Data.Objects.ObjectParameter("definition", definition);
            }
            else
            {
                definitionParameter = new global::System.Data.Objects.ObjectParameter("definition", typeof(byte[]));
            }
            return base.ExecuteFunction("sp_alterdiagram", diagramnameParameter, owner_idParameter, versionParameter, definitionParameter);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int sp_creatediagram(string diagramname, global::System.Nullable<int> owner_id, global::System.Nullable<int> version, byte[] definition)
        {
            global::System.Data.Objects.ObjectParameter diagramnameParameter;
            if ((diagramname != null))
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", diagramname);
            }
            else
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", typeof(string));
            }
            global::System.Data.Objects.ObjectParameter owner_idParameter;
            if ((owner_id.HasValue == true))
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", owner_id);
            }
            else
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", typeof(int));
            }
            global::System.Data.Objects.ObjectParameter versionParameter;
            if ((version.HasValue == true))
            {
                versionParameter = new global::System.Data.Objects.ObjectParameter("version", version);
            }
            else
            {
                versionParameter = new global::System.Data.Objects.ObjectParameter("version", typeof(int));
            }
            global::System.Data.Objects.ObjectParameter definitionParameter;
            if ((definition != null))
            {
                definitionParameter = new global::System.Data.Objects.ObjectParameter("definition", definition);
            }
            else
            {
                definitionParameter = new global::System.Data.Objects.ObjectParameter("definition", typeof(byte[]));
            }
            return base.ExecuteFunction("sp_creatediagram", diagramnameParameter, owner_idParameter, versionParameter, definitionParameter);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int sp_dropdiagram(string diagramname, global::System.Nullable<int> owner_id)
        {
            global::System.Data.Objects.ObjectParameter diagramnameParameter;
            if ((diagramname != null))
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", diagramname);
            }
            else
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", typeof(string));
            }
            global::System.Data.Objects.ObjectParameter owner_idParameter;
            if ((owner_id.HasValue == true))
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", owner_id);
            }
            else
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", typeof(int));
            }
            return base.ExecuteFunction("sp_dropdiagram", diagramnameParameter, owner_idParameter);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int sp_helpdiagramdefinition(string diagramname, global::System.Nullable<int> owner_id)
        {
            global::System.Data.Objects.ObjectParameter diagramnameParameter;
            if ((diagramname != null))
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", diagramname);
            }
            else
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", typeof(string));
            }
            global::System.Data.Objects.ObjectParameter owner_idParameter;
            if ((owner_id.HasValue == true))
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", owner_id);
            }
            else
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", typeof(int));
            }
            return base.ExecuteFunction("sp_helpdiagramdefinition", diagramnameParameter, owner_idParameter);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int sp_helpdiagrams(string diagramname, global::System.Nullable<int> owner_id)
        {
            global::System.Data.Objects.ObjectParameter diagramnameParameter;
            if ((diagramname != null))
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", diagramname);
            }
            else
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", typeof(string));
            }
            global::System.Data.Objects.ObjectParameter owner_idParameter;
            if ((owner_id.HasValue == true))
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", owner_id);
            }
            else
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", typeof(int));
            }
            return base.ExecuteFunction("sp_helpdiagrams", diagramnameParameter, owner_idParameter);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int sp_renamediagram(string diagramname, global::System.Nullable<int> owner_id, string new_diagramname)
        {
            global::System.Data.Objects.ObjectParameter diagramnameParameter;
            if ((diagramname != null))
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", diagramname);
            }
            else
            {
                diagramnameParameter = new global::System.Data.Objects.ObjectParameter("diagramname", typeof(string));
            }
            global::System.Data.Objects.ObjectParameter owner_idParameter;
            if ((owner_id.HasValue == true))
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", owner_id);
            }
            else
            {
                owner_idParameter = new global::System.Data.Objects.ObjectParameter("owner_id", typeof(int));
            }
            global::System.Data.Objects.ObjectParameter new_diagramnameParameter;
            if ((new_diagramname != null))
            {
                new_diagramnameParameter = new global::System.Data.Objects.ObjectParameter("new_diagramname", new_diagramname);
            }
            else
            {
                new_diagramnameParameter = new global::System.Data.Objects.ObjectParameter("new_diagramname", typeof(string));
            }
            return base.ExecuteFunction("sp_renamediagram", diagramnameParameter, owner_idParameter, new_diagramnameParameter);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int sp_upgraddiagrams()
        {
            return base.ExecuteFunction("sp_upgraddiagrams");
        }
    }
}
