/*
 * Maps access levels to localized display text and converts them to and from LegacyAccessLevel.
 * GetAccessLevelName returns a localized string for each known level and falls back to the enum's
 * own text for anything else. ToLegacyAccessLevel matches exact values first, then masks off the
 * listed bits for other values. ToAccessLevel maps the three legacy levels back and casts
 * everything else unchanged. The int overloads reinterpret the integer's bits as uint and then
 * delegate to the enum overloads.
 */
namespace ralvaTra.Patient.Extensions {
    /// <summary>
    /// Utility class, which gives access to human readable access level names and legacy access levels.
    /// </summary>
    public static class AccessLevels {

        /// <summary>
        /// Gets a human readable version of the given access level
        /// </summary>
        /// <param name="level">The access level to check</param>
        /// <returns>A description of the level in human readable form</returns>
        public static string GetAccessLevelName(this AccessLevel level) {
            // A value not listed here, including any combination of levels, reaches the default
            // and shows the enum's ToString text rather than a localized string.
            switch (level) {
                case AccessLevel.FullReadOnlyAccess:
                    return Localization.Strings.ReadOnlyString;
                case AccessLevel.FullReadOnlyAccess20:
                    // The "20" variants reuse the base localized string with a literal suffix, so
                    // they have no translation of their own.
                    return Localization.Strings.ReadOnlyString + "20";
                case AccessLevel.FullAccess:
                    return Localization.Strings.FullAccessString;
                case AccessLevel.FullAccess20:
                    return Localization.Strings.FullAccessString + "20";
                case AccessLevel.Anonymous:
                    return Localization.Strings.AnonymizedString;
                case AccessLevel.NoAccess:
                    return Localization.Strings.NoAccessString;
                case AccessLevel.Analysis:
                    return Localization.Strings.AnalysisString;
                case AccessLevel.Blinded:
                    return Localization.Strings.BlindedString;
                default:
                    return level.ToString();
            }
        }

        public static LegacyAccessLevel ToLegacyAccessLevel(this AccessLevel accessLevel) {
            switch (accessLevel) {
                // Blinded has no legacy counterpart and collapses to Anonymous, and Analysis
                // collapses to FullAccess below, so converting either back with ToAccessLevel
                // yields Anonymous or FullAccess instead.
                case AccessLevel.Anonymous:
                case AccessLevel.Blinded:
                    return LegacyAccessLevel.Anonymous;
                case AccessLevel.FullReadOnlyAccess:
                    return LegacyAccessLevel.FullReadOnlyAccess;
                case AccessLevel.Analysis:
                case AccessLevel.FullAccess:
                    return LegacyAccessLevel.FullAccess;
                default:
                    // Cases match exact values only, so FullAccess combined with any other bit
                    // lands here. The bits of the listed members and of the literal 114 are
                    // cleared, and any remaining bits pass through and are reinterpreted as a
                    // legacy value.
                    return (LegacyAccessLevel)((uint)accessLevel &
                               ~(uint)AccessLevel.Analysis &
                               ~(uint)AccessLevel.Blinded &
                               ~(uint)AccessLevel.FullReadOnlyAccess20 &
                               ~(uint)AccessLevel.FullAccess20 &
                               ~114u &
                               ~(uint)AccessLevel.ExportAnonymizedDataFiles &
                               ~(uint)AccessLevel.ExportDataFiles &
                               ~(uint)AccessLevel.EditReport &
                               ~(uint)AccessLevel.EditDiagnosis &
                               ~(uint)AccessLevel.EditSeizureClassification &
                               ~(uint)AccessLevel.ExportForPublication &
                               ~(uint)AccessLevel.UseOperationalMode &
                               ~(uint)AccessLevel.EditPatientInformation &
                               ~(uint)AccessLevel.DisplayPatientInformation &
                               ~(uint)AccessLevel.DisplayRawData &
                               ~(uint)AccessLevel.ExportRawData &
                               ~(uint)AccessLevel.See4ADNotifications &
                               ~(uint)AccessLevel.Review4ADNotifications);
            }
        }

        /// <summary>
        /// In an unchecked context the uint cast keeps the bit pattern, so -1 becomes 0xFFFFFFFF
        /// before the masking above.
        /// </summary>
        public static LegacyAccessLevel ToLegacyAccessLevel(this int accessLevel) {
            return ToLegacyAccessLevel((AccessLevel)(uint)accessLevel);
        }

        /// <summary>
        /// Only these three legacy values are mapped by name. Any other value is cast bit for bit
        /// with no masking, so this is not an inverse of ToLegacyAccessLevel for levels collapsed
        /// there.
        /// </summary>
        public static AccessLevel ToAccessLevel(this LegacyAccessLevel legacyAccessLevel) {
            switch (legacyAccessLevel) {
                case LegacyAccessLevel.Anonymous:
                    return AccessLevel.Anonymous;
                case LegacyAccessLevel.FullReadOnlyAccess:
                    return AccessLevel.FullReadOnlyAccess;
                case LegacyAccessLevel.FullAccess:
                    return AccessLevel.FullAccess;
                default:
                    return (AccessLevel)(uint)legacyAccessLevel;
            }
        }

        /// <summary>
        /// Uses the same bit reinterpretation as the int overload of ToLegacyAccessLevel and then
        /// applies the legacy mapping.
        /// </summary>
        public static AccessLevel ToAccessLevel(this int accessLevel) {
            return ToAccessLevel((LegacyAccessLevel)(uint)accessLevel);
        }

    }
}
