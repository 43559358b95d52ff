/*
 * Base class for report calculators that fill report fields for one exam. Subclasses give their id
 * through ReportCalculatorId and implement Populate. _AddInlineFieldsToDB writes inline field
 * values for a report result into the database and updates existing values in place.
 * FormatProvider picks the culture from LCID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Extensions;
using System.Data.Objects;
using System.Data;
using ralvaTra.Patient.Data;
using log4net;
using System.Globalization;

namespace ralvaTra.Patient.Data
{
    public abstract class ReportCalculatorBase
    {
        public Guid ExamId { get; set; }

        public ReportCalculatorBase() { }

        public ReportCalculatorBase(Guid examId)
        {
            ExamId = examId;
        }

        public int LCID { get; set; }

        public IFormatProvider FormatProvider
        {
            get
            {
                // An LCID of 0 means no culture was chosen and gives the invariant culture. Any
                // other value builds a new CultureInfo on every read, and an unknown id throws.
                if (LCID == 0)
                    return CultureInfo.InvariantCulture;
                return new CultureInfo(LCID);
            }
        }

        public abstract string ReportCalculatorId { get; }

        public abstract void Populate(Guid reportResultId, IEnumerable<InlineFieldContract> lstFields, PatientEntities context, User user, Guid accessCode, ServiceAccessInfo info);

        protected void _AddInlineFieldsToDB(IEnumerable<InlineFieldContract> lstFields, PatientEntities context, Guid reportResultId)
        {
            foreach (InlineFieldContract field in lstFields)
            {
                // Empty or null values are skipped, so they never clear a value that is already
                // stored.
                if (!string.IsNullOrEmpty(field.Value))
                {
                    ResultToFieldValue resultToField = new ResultToFieldValue();
                    resultToField.ReportResultId = reportResultId;
                    resultToField.ReportHistoryId = Guid.Empty;

                    // Fields are matched by a ReportFieldId equal to the inline FieldName, and
                    // unknown names are skipped.
                    ReportField reportField = context.ReportFields.FirstOrDefault(u => u.ReportFieldId == field.FieldName);

                    if (reportField == null)
                        continue;

                    resultToField.ReportFieldId = reportField.ReportFieldId;

                    if (resultToField.ReportFieldId == null)
                        continue;

                    resultToField.ValueString = field.Value;

                    // Looks for an existing value for the same result and field, so repeated calls
                    // overwrite it instead of adding a duplicate.
                    ResultToFieldValue existingResultToField = context.ResultToFieldValues.Where(u => u.ReportResultId == reportResultId).FirstOrDefault(u => u.ReportFieldId == resultToField.ReportFieldId);

                    if ((existingResultToField != null) && (resultToField != null))
                        existingResultToField.ValueString = resultToField.ValueString;
                    else
                        context.ResultToFieldValues.AddObject(resultToField);

                    // Saves after every field, so each value commits on its own, and an error
                    // leaves the earlier fields stored.
                    context.SaveChanges();
                }
            }
        }
    }
}
