/*
 * Fixed GUID identifiers for model types; each read constructs a fresh, equal Guid.
 */
using System;


namespace ralvaTra.Signum.MachineLearning.Data
{
    public static class MachineLearningModelTypes
    {
        /// <summary>
        /// Support Vector Model
        /// </summary>
        public static Guid SVM => new Guid("417C7C5C-83FA-44AE-88A2-6A4E4AD01EA6");
    }
}
