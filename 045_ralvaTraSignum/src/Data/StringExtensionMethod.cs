/*
 * Supplies enum descriptions: an attribute whose Description text is read from resources by key,
 * and an extension that turns an enum value, including a combined flags value, into description
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Reflection;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// This will be used instead of the inbuilt description
    /// mechanism so that it will support localisation
    /// </summary>
    public class LocalizedDescriptionAttribute: 
        System.ComponentModel.DescriptionAttribute
    {

     
                /// <summary>
        /// The key to be loaded fromresoures file
        /// </summary>
        private readonly string _resourceKey;

        /// <summary>
        /// The constructor stored the message to the string constant
        /// </summary>
        public LocalizedDescriptionAttribute(string resourceKey): base()
        {
            _resourceKey = resourceKey;
        }


        public override string Description
        {
            get
            {
                // An empty key or a failed lookup both give an empty string, never null.
                if (string.IsNullOrEmpty(_resourceKey))
                    return "";

                string description = StringLoader.LoadString(_resourceKey);
                if (!string.IsNullOrEmpty(description))
                    return description;
                else
                    return "";
            }
        }
    }

    public static class EnumExtensions
    {
      public static string GetDescription(this Enum enumValue)
        {
          // A combined flags value prints as comma-separated names, such as "Read, Write", so each
          // name is looked up separately.
          var enumValues = enumValue
         .ToString()
        .Split(new char[] { ',' }).Select(s => s.Trim());

          var values = new List<string>();

          foreach(var value in enumValues)
          {
              // For an unnamed numeric value such as "5", GetField returns null and the raw text
              // is kept. LocalizedDescriptionAttribute is found here too, because it derives from
              // DescriptionAttribute.
              var attributes = (System.ComponentModel.DescriptionAttribute[])enumValue
                  .GetType()
                  .GetField(value)
                  ?.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

              if(attributes != null && attributes.Length > 0)
              {
                  values.Add(attributes[0].Description);
              }
              else
              {
                  values.Add(value);
              }
          }

          return string.Join(", ", values);
        }

    }
}
