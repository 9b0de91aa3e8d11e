// Stand-in for the hs_client host: the calls the host makes on a plug-in.
using System;
using System.Windows.Controls;

namespace hs_client_framework {
    public interface IQuadContent {
        int _id { get; set; }
        String _title { get; set; }
        void init(int _id, string _titel);
        void onDesignData(byte[] _data);
        void onProjectData(byte[] _data);
        void onUserDefData(byte[] _data);
        void run(Canvas _display);
        void show(int _pos);
        void clear();
        void onHaltPlugin();
        void onAbortAction();
        void onSetConfigState(bool _state);
        void onBroadcast(string _msg, string _value);
        void onDataChanged(int _type, int _key);
    }
}
