/*
 * Swaps this ResourceDictionary's Source to the dictionary chosen for the current brand. Each
 * change to the Brands collection reruns the lookup, including each item XAML adds one at a time.
 * The short brand name from BrandHelper is compared, ignoring case, against each definition's Key.
 * With a blank brand name the first definition is used, and when no Key matches, Source keeps its
 * previous value.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ralvaTra.Branding;

namespace ralvaTra.Patient.CommonUI.Brands
{
    public class BrandResourceDictionary : ResourceDictionary
    {
        readonly ObservableCollection<BrandResourceDefinition> _brands;

        public Collection<BrandResourceDefinition> Brands
        {
            get
            {
                return _brands;
            }
        }

        public BrandResourceDictionary()
        {
            _brands = new ObservableCollection<BrandResourceDefinition>();
            // Every add, remove or replace in Brands triggers _UpdateSource, so Source can change
            // several times while the list is being filled.
            _brands.CollectionChanged += _BrandsOnCollectionChanged;
        }

        void _BrandsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _UpdateSource();
        }

        void _UpdateSource()
        {
            //Get the current branding name
            var brand = BrandHelper.GetBrand().GetShortBrandName();

            //If we have a branding name, try and find the matching dictionary
            if (!string.IsNullOrWhiteSpace(brand))
            {
                // With duplicate keys the first matching definition in list order wins.
                var definition = Brands.FirstOrDefault(x => String.Equals(x.Key, brand, StringComparison.CurrentCultureIgnoreCase));

                if (definition != null)
                {
                    Source = definition.Value;
                }
            }
            else
            {
                // A blank or whitespace brand name falls back to the first definition added; an
                // empty list leaves Source untouched.
                var definition = Brands.FirstOrDefault();
                if (definition != null)
                {
                    Source = definition.Value;
                }
            }    
        }
    }

    public class BrandResourceDefinition
    {
        public string Key { get; set; }
        public Uri Value { get; set; }
    }
}
