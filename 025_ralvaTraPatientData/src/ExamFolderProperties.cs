using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// The files of an exam folder on the recording system: one entry per file in FileNames,
    /// FileSize and LastModified, same order.
    /// </summary>
    [DataContract]
    public class ExamFolderProperties
    {
        [DataMember]
        public string ExamFullPath { get; set; }

        [DataMember]
        public List<string> FileNames { get; set; } = new List<string>();

        [DataMember]
        public List<long> FileSize { get; set; } = new List<long>();

        [DataMember]
        public List<DateTime> LastModified { get; set; } = new List<DateTime>();

        /// <summary>
        /// The files as a table (name, size in bytes, last modified) for a grid.
        /// </summary>
        public DataTable ExamFolderInfoTable
        {
            get
            {
                var table = new DataTable();
                table.Columns.Add("Name", typeof(string));
                table.Columns.Add("Size", typeof(long));
                table.Columns.Add("LastModified", typeof(DateTime));
                for (int i = 0; i < FileNames.Count; i++)
                    table.Rows.Add(FileNames[i], FileSize[i], LastModified[i]);
                return table;
            }
        }
    }
}
