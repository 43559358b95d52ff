/*
 * Holds one named field for a Word document, together with the object it came from, its declared
 * kind and a single stored value. FieldString, FieldImage and Table are three typed views of that
 * same value, so writing any one of them replaces what the other two return.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels.Reports
{
    public class WordField
    {
        private object fieldValue;

        internal WordField(object objField, String fieldName, WordFieldType type = WordFieldType.String)
        {
            this.FieldObject = objField;
            this.FieldName = fieldName;
            this.FieldType = type;
        }


        public WordFieldType FieldType { get; private set; }

        internal Object FieldObject { get; private set; }

        public String FieldName { get; private set; }

        /// <summary>
        /// Returns null unless the stored value is a string, while FieldImage returns the value
        /// unchanged whatever its type, and Table returns null unless the value is that nested list
        /// type.
        /// </summary>
        public String FieldString
        {
            get
            {
                return fieldValue as String;
            }

            set
            {
                this.fieldValue = value;
            }
        }

        public Object FieldImage
        {
            get
            {
                return this.fieldValue as Object;
            }

            set
            {
                this.fieldValue = value;
            }
        }

        public List<List<InlineFieldContract>> Table
        {
            get
            {
                return this.fieldValue as List<List<InlineFieldContract>>;
            }

            set
            {
                this.fieldValue = value;
            }
        }
    }
}
