// Stand-in for the hs_client host: a button's place and size, read from a cmd_btn element of the design data.
using System;
using System.Xml;

namespace hs_client_framework {
    public class CButtonData {
        public double myX = 0;
        public double myY = 0;
        public double myWidth = 0;
        public double myHeight = 0;

        public CButtonData(XmlReader _xml) {
            myX = readValue(_xml, "x");
            myY = readValue(_xml, "y");
            myWidth = readValue(_xml, "width");
            myHeight = readValue(_xml, "height");
        }

        private static double readValue(XmlReader _xml, String _name) {
            String str = _xml.GetAttribute(_name);
            return (str != null) ? Double.Parse(str) : 0;
        }
    }
}
