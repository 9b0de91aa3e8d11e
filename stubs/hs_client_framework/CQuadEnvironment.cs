// Stand-in for the hs_client host: its one environment, with the server's tags kept in memory.
using System.Collections.Generic;

namespace hs_client_framework {
    public class CQuadEnvironment {
        private static CQuadEnvironment myItem = new CQuadEnvironment();
        private Dictionary<int, double> myTagList = new Dictionary<int, double>();

        // the display's scale (0 = none); scaleCamera: 0 = own size, 1 = fill the display, 2 = fit into it
        public double scaleWidth = 0;
        public double scaleHeight = 0;
        public int scaleCamera = 0;

        public static CQuadEnvironment _item { get { return myItem; } }

        public double readTagNum(int _tagId) {
            double value = 0;
            myTagList.TryGetValue(_tagId, out value);
            return value;
        }

        public void writeTagNum(int _tagId, double _value) {
            myTagList[_tagId] = _value;
        }

        public void toggleTagNum(int _tagId, double _value) {
            writeTagNum(_tagId, (readTagNum(_tagId) == 0) ? _value : 0);
        }
    }
}
