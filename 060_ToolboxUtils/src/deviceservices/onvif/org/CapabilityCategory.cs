using System;

namespace Toolbox.Utils.deviceservices.onvif.org
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum CapabilityCategory
    {
        All,

        Analytics,

        Device,

        Events,

        Imaging,

        Media,

        PTZ,
    }
}
