/*
 * Defines six fixed GUID identifiers for panel item kinds and maps each one to a display name and
 * to an enum value. The name and id lists are both built from the name dictionary, so a new kind
 * has to be added to that dictionary, to the enum and to the enum dictionary to stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.Data
{
    public class PanelItemTypes
    {
        /// <summary>
        /// Items types
        /// </summary>     
        public static readonly Guid Events = new Guid("ABDDD296-220F-40FF-B3B5-DEB4307894BF");
        public static readonly Guid Toolbar = new Guid("32DC9EC0-F33A-4870-AD24-3D4FE2E6EFC0");
        public static readonly Guid HV = new Guid("056D5937-F78F-4E1B-A1D7-B90C2E4FF40E");
        public static readonly Guid RTS = new Guid("2A373D24-D553-47E9-946F-815573531EBF");
        public static readonly Guid Photic = new Guid("49C57B9D-E003-457B-A1A5-8FA6D300428B");
        public static readonly Guid Video = new Guid("F50FDA76-46CC-4E24-94FE-C6D528F4E7A6");

        /// <summary>
        /// Each read builds a new dictionary, so callers can change the result without affecting
        /// other callers, but reading it inside a loop allocates it again every time.
        /// </summary>
        public static Dictionary<Guid, string> PanelItemsAllTypesAvailable
        {
            get
            {
                return new Dictionary<Guid, string>
                {
                    {Events,"Events"},
                    {Toolbar,"Toolbar"},
                    {HV,"HV"},
                    {RTS,"RTS"},
                    {Photic,"Photic"},
                    {Video,"Video"},
                };
            }
        }
        public static List<string> AllPanelItemsNames
        {
            // Builds the name dictionary again and takes its values, giving six names.
            get { return PanelItemsAllTypesAvailable.Select(s => s.Value).ToList(); }
        }
        
        public static List<Guid> AllPanelItemsIds
        {
            // Takes the keys of a newly built name dictionary, giving the six ids.
            get { return PanelItemsAllTypesAvailable.Select(s => s.Key).ToList(); }
        }

        public enum PanelItemEnum
        {
            events,
            toolbar,
            hv,
            rts,
            photic,
            video
        }

        /// <summary>
        /// Holds the same six ids as the name dictionary. Using the indexer with any other id
        /// throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<Guid, PanelItemEnum> PanelItemEnumTypesAvailable
        {
            get
            {
                return new Dictionary<Guid, PanelItemEnum>()
                {
                    {Events,PanelItemEnum.events },
                    {Toolbar,PanelItemEnum.toolbar },
                    {HV,PanelItemEnum.hv },
                    {RTS,PanelItemEnum.rts },
                    {Photic,PanelItemEnum.photic },
                    {Video,PanelItemEnum.video },
                };
            }
        }

    }

}
