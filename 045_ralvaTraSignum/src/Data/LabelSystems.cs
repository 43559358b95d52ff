/*
 * Holds the one predefined label system, 10-20, as a fixed id and its 21 electrode labels.
 */
using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Class holding predefined LabelSystems
    /// </summary>
    public static class LabelSystems
    {
        public static Guid TenTwenty
        {
            get
            {
                // A new Guid is built on each read, but Guid compares by value, so equality checks
                // such as IsPredefined still hold.
                return new Guid("71bb62ec-93de-497f-b768-40c8611f5f2f");
            }
        }

        public static readonly String[] TenTwentyLabels = new[]
            {
                "Fp1","Fp2","F3","F4","C3","C4","P3","P4","O1","O2","F7","F8","T3","T4","T5","T6","Fz","Cz","Pz","A1","A2"
            };

        public static bool IsPredefined(Guid labelSystemId)
        {
            // Only the 10-20 id counts as predefined.
            return (labelSystemId == TenTwenty);
        }
    }
}
