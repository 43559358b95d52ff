/*
 * Picks one of four templates for a TransformationItem from the TransformationId of its
 * SelectedTransformation, mapping groups of TransformationGUIDs values to TransformationTemplate,
 * PowerSpecTemplate, MinimalTemplate and AEEGTemplate. Any other item, a missing selection or an
 * unlisted id falls back to the base DataTemplateSelector, which returns null.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Transformations
{
    class TrendsPopupSelector : DataTemplateSelector
    {
        /// <summary>
        /// Set by whoever creates the selector; one left unset makes SelectTemplate return null for
        /// its group of ids.
        /// </summary>
        public DataTemplate PowerSpecTemplate { get; set; }
        public DataTemplate AEEGTemplate { get; set; }
        public DataTemplate MinimalTemplate { get; set; }
        public DataTemplate TransformationTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var output = item as TransformationItem;
            var t = item as TransformationItem;
            // The null-conditional gives a null id when no transformation is selected, and an item
            // that is not a TransformationItem gives null through the failed cast.
            var transformationGuid = (t is TransformationItem) ? t.SelectedTransformation?.TransformationId : null;
            if (output == null || !transformationGuid.HasValue)
                return base.SelectTemplate(item, container); 
            // Comparisons use lifted nullable equality, and the id is already known to have a
            // value here.
            if (transformationGuid == TransformationGUIDs.MA ||
                transformationGuid == TransformationGUIDs.RAV ||
                transformationGuid == TransformationGUIDs.PSADR ||
                transformationGuid == TransformationGUIDs.General ||
                transformationGuid == TransformationGUIDs.HBSN ||
                transformationGuid == TransformationGUIDs.HSD ||
                transformationGuid == TransformationGUIDs.BAI)
                return TransformationTemplate;
            if (transformationGuid == TransformationGUIDs.PSD ||
                transformationGuid == TransformationGUIDs.RASSYM)
                return PowerSpecTemplate;
            if (transformationGuid == TransformationGUIDs.BSR ||
                transformationGuid == TransformationGUIDs.BPM ||
                transformationGuid == TransformationGUIDs.IBI ||
                transformationGuid == TransformationGUIDs.NLEO ||
                transformationGuid == TransformationGUIDs.HR ||
                transformationGuid == TransformationGUIDs.RR)
                return MinimalTemplate;
            if (transformationGuid == TransformationGUIDs.aFENVEZA)
                return AEEGTemplate;
            return base.SelectTemplate(item, container);
        }
    }
}
