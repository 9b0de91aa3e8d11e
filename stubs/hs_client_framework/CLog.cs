// Stand-in for the hs_client host: its log, here the error output.
using System;

namespace hs_client_framework {
    public static class CLog {
        public static void logError(String _text) {
            Console.Error.WriteLine(_text);
        }
    }
}
