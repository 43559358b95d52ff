namespace ralvaTra.Signum.Server.Operations
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// Reads operation parameters from xml of the form &lt;Root&gt;&lt;Name&gt;value&lt;/Name&gt;...&lt;/Root&gt;.
    /// </summary>
    public class XmlHelper
    {
        public class XmlParameter
        {
            public XmlParameter(string name, Type type)
            {
                Name = name;
                Type = type;
            }

            public string Name { get; }

            public Type Type { get; }
        }

        private XElement _root;

        public void StartReading(string rootName, string xml)
        {
            _root = XElement.Parse(xml);
            if (_root.Name.LocalName != rootName)
                throw new FormatException("Root element " + rootName + " expected, found " + _root.Name.LocalName);
        }

        /// <summary>The element's text converted to the parameter's type; null when it is absent.</summary>
        public object ReadElement(XmlParameter parameter)
        {
            var element = _root.Element(parameter.Name);
            if (element == null)
                return null;
            return Convert.ChangeType(element.Value, parameter.Type, CultureInfo.InvariantCulture);
        }
    }
}
