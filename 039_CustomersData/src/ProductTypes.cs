using System;

namespace Customers.Data
{
    /// <summary>
    /// The definition of the product types.
    /// </summary>
    public static class ProductTypes
    {
        /// <summary>
        /// Gets the unique identifiers for the server/web system variant product.
        /// </summary>
        public static Guid ServerSystemVariant
        {
            // Each property builds a new Guid on every call; comparisons use value equality, so
            // this does not matter to callers.
            get { return new Guid("7E31DA49-70FD-4C3B-B10C-5F80C80DF6B3"); }
        }

        /// <summary>
        /// Gets the unique identifiers for the system variant product.
        /// </summary>
        public static Guid SystemVariant
        {
            get { return new Guid("958bad75-9df1-48b3-8979-d7b05a7f58bc"); }
        }

        /// <summary>
        /// Gets the feature type.
        /// </summary>
        public static Guid Feature
        {
            get { return new Guid("74d97670-d985-49a3-a85c-494ae3dbb8f7"); }
        }

        /// <summary>
        /// Gets the one time unit type.
        /// </summary>
        public static Guid OneTimeUnits
        {
            get { return new Guid("f6132a00-b0ab-11e1-8c57-39f26188709b"); }
        }

        /// <summary>
        /// Gets the monthly unit type.
        /// </summary>
        public static Guid MonthlyUnits
        {
            get { return new Guid("fb2caf02-b0ab-11e1-905e-3af26188709b"); }
        }
        
        /// <summary>
        /// Determines if the given product type is a "system type".
        /// </summary>
        /// <param name="typeId">The ID of the type.</param>
        /// <returns>True if the product type is a system type.</returns>
        public static bool IsSystemType(Guid typeId)
        {
            // A system type is either the server or the desktop variant.
            return typeId == ServerSystemVariant || typeId == SystemVariant;
        }

        /// <summary>
        /// Determines if the given product type is a "server system type".
        /// </summary>
        /// <param name="typeId">The ID of the type.</param>
        /// <returns>True if the product type is a server system type.</returns>
        public static bool IsServerSystem(Guid typeId)
        {
            return typeId == ServerSystemVariant;
        }

        /// <summary>
        /// Determines if the given product type is a "desktop system type".
        /// </summary>
        /// <param name="typeId">The ID of the type.</param>
        /// <returns>True if the product type is a desktop system type.</returns>
        public static bool IsDesktopSystem(Guid typeId)
        {
            return typeId == SystemVariant;
        }

        /// <summary>
        /// Determines if the given product type is a "feature type".
        /// </summary>
        /// <param name="typeId">The ID of the type.</param>
        /// <returns>True if the product type is a feature type.</returns>
        public static bool IsFeature(Guid typeId)
        {
            return typeId == Feature;
        }

        /// <summary>
        /// Determines if the given product type is a "units type".
        /// </summary>
        /// <param name="typeId">The ID of the type.</param>
        /// <returns>True if the product type is a 'units' type.</returns>
        public static bool IsUnits(Guid typeId)
        {
            // Both one-time and monthly unit types count as units.
            return typeId == OneTimeUnits || typeId == MonthlyUnits;
        }

        /// <summary>
        /// Determines if the given product type is a "monthly units type".
        /// </summary>
        /// <param name="typeId">The ID of the type.</param>
        /// <returns>True if the product type is a 'monthly units' type.</returns>
        public static bool IsMonthlyUnits(Guid typeId)
        {
            // The server system variant is also counted as monthly units, though IsUnits does not
            // include it.
            return typeId == MonthlyUnits || typeId == ServerSystemVariant;
        }

    }
}
