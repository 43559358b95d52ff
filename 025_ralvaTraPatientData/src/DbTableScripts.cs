/*
 * Serializable list of per-table insert scripts held as raw bytes. Add appends entries, and the
 * Scripts property exposes them as an array for serialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class DbTableScript
    {
        [DataMember]
        public byte[] DbInsertScriptRaw { get; set; }

        [DataMember]
        public string DbTableName { get; set; }

        /// <summary>
        /// Not a DataMember, so it is not serialized; only the raw bytes are sent.
        /// </summary>
        public string[] DbInsertScript { get; set; }
    }

    [DataContract]
    public class DbTableScripts
    {
        private List<DbTableScript> _scripts;

        public DbTableScripts()
        {
            _scripts = new List<DbTableScript>();
        }

        public void Add(string tableName, byte[] insertScript)
        {
            _scripts.Add(new DbTableScript { DbTableName = tableName, DbInsertScriptRaw = insertScript });
        }

        [DataMember]
        public DbTableScript[] Scripts
        {
            get
            {
                // Returns a new array on each call, so changes to that array do not reach the
                // list; the setter also copies what it is given.
                return _scripts.ToArray();
            }
            set
            {
                _scripts = new List<DbTableScript>(value);
            }
        }

        public static string LineDelimeter
        {
            get
            {
                // Three-character string made of the control character 0x2 between two exclamation
                // marks.
                return string.Format("!{0}!", (char)0x2);
            }
        }
    }
}
