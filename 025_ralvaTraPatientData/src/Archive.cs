/*
 * Turns an existing Workarea into an archive by copying its settings, points the active path at a
 * "data" subfolder, and rejects report paths while passing exam paths to the base logic.
 */
using System;
using System.IO;

namespace ralvaTra.Patient.Data
{
    public class Archive : Workarea
    {
        public Archive(Workarea other)
        {
            // The copy is taken once here, so later property assignments on other are not
            // reflected.
            _Copy(other);
        }

        private void _Copy(Workarea other)
        {
            Current = other.Current;
            Disconnected = other.Disconnected;
            Label = other.Label;
            Path = other.Path;
            Priority = other.Priority;
            WorkareaId = other.WorkareaId;
            WorkareaTypeId = other.WorkareaTypeId;
            SiteId = other.SiteId;
        }

        /// <summary>
        /// On Windows, a Path of "arc" gives "arc\data".
        /// </summary>
        public override string ActivePath { get { return System.IO.Path.Combine(Path, "data"); } }

        protected override string _GetExamPath(Exam exam, bool reportPath)
        {
            // Asking for a report path throws; exam paths go to the base with reportPath false.
            if (reportPath)
                throw new NotSupportedException("Reports are not stored in archive");

            return base._GetExamPath(exam, false);
        }

    }
}
