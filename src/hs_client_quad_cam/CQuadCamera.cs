/*
 * Shows JPEG snapshots from a list of network cameras on a canvas, one camera at a time, with up
 * to six command buttons that write or toggle numeric tags through CQuadEnvironment. Project XML
 * builds the camera list (URL, optional credentials taken from the URL's user info, refresh
 * period, up to six commands), and design XML builds the button definitions by position. show()
 * creates the canvas, image, hidden buttons and a one-shot timer, then showCam() raises the
 * session counter and starts the timer. Each tick downloads a frame on a timer thread, hands it to
 * the UI thread through displayCam, and restarts the timer only while the session is unchanged.
 * Camera switching restarts that cycle, clear() tears the view down, and onHaltPlugin sets the
 * session to -1 so showCam no longer starts the timer.
 */
using hs_client_framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;

namespace hs_client_quad_cam {
    /// <summary>
    /// One command read from a cmd element: tag id, operation code (1 = set, 2 = toggle, 0 = none),
    /// numeric value and the label shown on its button.
    /// </summary>
    class CQuadCameraCommand {
        private int myTagId = 0;
        private int myType = 0;
        private double myValue = 0;
        private String myText = null;

        public CQuadCameraCommand(XmlReader _xml) {
            loadData(_xml);
        }

        public String _text { get { return myText; } }

        /// <summary>
        /// GetAttribute reads the current element without moving the reader. Missing attributes
        /// keep the defaults of tag 0, type 0 and value 0. Non-numeric tag or value text throws
        /// from Parse into the caller's try block.
        /// </summary>
        private void loadData(XmlReader _xml) {
            myText = _xml.GetAttribute("text");
            String str = _xml.GetAttribute("tag");
            if (str != null)
                myTagId = Int32.Parse(str);
            str = _xml.GetAttribute("op");
            if (str != null) {
                // The op match ignores case, so "SET" and "Set" both give 1. Any other text leaves
                // myType at 0, and callCmd then does nothing.
                switch (str.ToLower()) {
                    case "set":
                        myType = 1;
                        break;
                    case "toggle":
                        myType = 2;
                        break;
                }
            }
            str = _xml.GetAttribute("value");
            // Double.Parse uses the current culture, so the decimal separator in the XML must
            // match the machine's culture.
            if (str != null)
                myValue = Double.Parse(str);
        }

        /// <summary>
        /// Acts only for a positive tag id and a recognised op. Set writes myValue, and toggle
        /// passes myValue on to toggleTagNum. Failures are logged and not rethrown, so a button
        /// click never throws.
        /// </summary>
        public void callCmd() {
            try {
                if (myTagId > 0) {
                    switch(myType) {
                        case 1:
                            CQuadEnvironment._item.writeTagNum(myTagId, myValue);
                            break;
                        case 2:
                            CQuadEnvironment._item.toggleTagNum(myTagId, myValue);
                            break;
                    }
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }
    }

    /// <summary>
    /// One camera entry. myRefresh is in milliseconds because it becomes the timer interval.
    /// myCmdList stays null until the first valid cmd child and then holds six slots, indexed by
    /// pos - 1.
    /// </summary>
    class CQuadCameraItem {
        public String myTitel = null;
        public String myUrl = null;
        public int myRefresh = 1000;
        public CQuadCameraCommand[] myCmdList = null;
        public Uri myUri = null;
        public System.Net.NetworkCredential myCredential = null;

        /// <summary>
        /// Reads the cam element's attributes, then consumes its children up to its own end tag, so
        /// the caller's read loop resumes after this element.
        /// </summary>
        public void onProjectData(XmlReader _xml) {
            myTitel = _xml.GetAttribute("titel");
            myUrl = _xml.GetAttribute("url");
            if (myUrl != null && myUrl.Length > 0) {
                if (!myUrl.ToLower().StartsWith("http://")) {
                    myUrl = "http://" + myUrl;
                }
                myUri = new Uri(myUrl);
                if (myUri.UserInfo != null) {
                    String[] listCred = myUri.UserInfo.Split(':');
                    if (listCred.Length == 2) {
                        myCredential = new System.Net.NetworkCredential(listCred[0], listCred[1]);
                    }
                }
            }
            String str = _xml.GetAttribute("refresh");
            if (str != null)
                myRefresh = Int32.Parse(str);
            // A self-closing <cam/> has no children and no end tag, so the loop is skipped.
            // Otherwise the element name is remembered to stop at its matching end tag.
            if (!_xml.IsEmptyElement) {
                String currNode = _xml.Name;
                while (_xml.Read()) {
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == currNode))
                        break;
                    if (_xml.NodeType == XmlNodeType.Element) {
                        switch(_xml.Name) {
                            case "cmd":
                                str = _xml.GetAttribute("pos");
                                if (str != null) {
                                    int cmdPos = Int32.Parse(str);
                                    // A pos outside 1..6 is ignored, and a repeated pos replaces
                                    // the earlier command in that slot.
                                    if ((cmdPos >= 1) && (cmdPos <= 6)) {
                                        if (myCmdList == null)
                                            myCmdList = new CQuadCameraCommand[6];
                                        myCmdList[cmdPos - 1] = new CQuadCameraCommand(_xml);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

    public class CQuadCamera : IQuadContent {
        private String myTitel = null;
        private int myId = 0;

        /// <summary>
        /// Besides showing frames, camImage serves as the lock in displayCam, and its null check
        /// tells the timer thread that the view was cleared.
        /// </summary>
        internal System.Windows.Controls.Image camImage = null;
        private List<CQuadCameraItem> camList = null;
        private CQuadSubControl camControl = null;
        /// <summary>
        /// Index into camList of the camera being shown. It stays within the list because show
        /// clamps it and the left/right handlers check bounds.
        /// </summary>
        private int aktCamImage = 0;

        /// <summary>
        /// Generation counter shared by the UI and timer threads. showCam increments it, each
        /// download carries the value it started with, and only downloads whose value still matches
        /// draw or reschedule. clear sets it to 0 and onHaltPlugin sets it to -1.
        /// </summary>
        public long threadSession = 0;

        private Canvas myDisplay = null;
        private Canvas myCamCanvas = null;

        /// <summary>
        /// Frame size of the last layout in calcImage. show resets it to 0 so the first frame
        /// always triggers a layout.
        /// </summary>
        private double baseWidth = 0;
        private double baseHeight = 0;

        /// <summary>
        /// Button definitions and live buttons share slot n = pos - 1 with each camera's command
        /// list.
        /// </summary>
        private CButtonData[] cmdBtnDataList = new CButtonData[6];
        private CButton[] cmdBtnList = new CButton[6];

        /// <summary>
        /// One-shot timer: AutoReset is false and loadCamPic restarts it after each download, so
        /// downloads for this view never overlap.
        /// </summary>
        private System.Timers.Timer camTimer = null;

        public CQuadCamera() {
            camList = new List<CQuadCameraItem>();
        }

        public int _id { 
            get { return myId; } 
            set { myId = value; }
        }

        public String _title { 
            get { return myTitel; } 
            set { myTitel = value; }
        }

        public void onBroadcast(string _msg, string _value) {
        }

        public void onAbortAction() {
        }

        /// <summary>
        /// With the session at -1, showCam skips starting the timer, and a running download's
        /// captured value no longer matches, so it does not reschedule. If show never ran, camTimer
        /// is null and the Stop call is caught and logged.
        /// </summary>
        public void onHaltPlugin() {
            try {
                lock (this) {
                    threadSession = -1;
                    camTimer.Stop();
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }

        public void onSetConfigState(bool _state) {
        }

        /// <summary>
        /// Only cmd_btn children with pos 1..6 are stored, and other elements are ignored. A parse
        /// error ends the loop, but entries already stored stay in place.
        /// </summary>
        public void onDesignData(byte[] _data) {
            try {
                XmlReader xmlData = XmlReader.Create(new System.IO.MemoryStream(_data));
                xmlData.MoveToContent();
                if (!xmlData.IsEmptyElement) {
                    String currNode = xmlData.Name;
                    while (xmlData.Read()) {
                        if ((xmlData.NodeType == XmlNodeType.EndElement) && (xmlData.Name == currNode))
                            break;
                        if (xmlData.NodeType == XmlNodeType.Element) {
                            switch (xmlData.Name) {
                                case "cmd_btn":
                                    String sKey = xmlData.GetAttribute("pos");
                                    if (sKey != null) {
                                        int key = Int32.Parse(sKey);
                                        if ((key >= 1) && (key <= 6))
                                            cmdBtnDataList[key - 1] = new CButtonData(xmlData);
                                    }
                                    break;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Each cam element is appended in document order, which defines left/right navigation and
        /// the index show accepts. camList is not cleared here, so a second call adds to the
        /// existing list.
        /// </summary>
        public void onProjectData(byte[] _data) {
            try {
                XmlReader xmlData = XmlReader.Create(new System.IO.MemoryStream(_data));
                xmlData.MoveToContent();
                if (!xmlData.IsEmptyElement) {
                    String currNode = xmlData.Name;
                    while (xmlData.Read()) {
                        if ((xmlData.NodeType == XmlNodeType.EndElement) && (xmlData.Name == currNode))
                            break;
                        if (xmlData.NodeType == XmlNodeType.Element) {
                            switch (xmlData.Name) {
                                case "cam":
                                    CQuadCameraItem item = new CQuadCameraItem();
                                    item.onProjectData(xmlData);
                                    camList.Add(item);
                                    break;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }

        public void onUserDefData(byte[] _data) {
        }

        public void init(int _id, string _titel) {
            myId = _id;
            myTitel = _titel;
        }

        /// <summary>
        /// Only stores the display canvas. show, calcImage and clear all rely on it being set
        /// first.
        /// </summary>
        public void run(Canvas _display) {
            try {
                myDisplay = _display;
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. The session is read at tick
        /// time and passed along, so the download can later tell whether it is stale.
        /// </summary>
        private void onCamTimerElapsed(object source, System.Timers.ElapsedEventArgs e) {
            try {
                loadCamPic(threadSession);
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// A _pos outside the list falls back to camera 0, and nothing is built for an empty list.
        /// The timer and image must exist before showCam, which stops and starts camTimer and hides
        /// camImage. On any failure, clear() removes whatever was built.
        /// </summary>
        public void show(int _pos) {
            try {
                if (camList.Count > 0) {
                    aktCamImage = 0;
                    if ((_pos >= 0) && (_pos < camList.Count))
                        aktCamImage = _pos;
                    myCamCanvas = new Canvas();
                    myCamCanvas.SetValue(Canvas.TopProperty, 0.0d);
                    myCamCanvas.SetValue(Canvas.LeftProperty, 0.0d);
                    // A left click anywhere on the display shows or hides the command buttons.
                    myDisplay.MouseLeftButtonDown += new MouseButtonEventHandler(onMouseLeftButtonDown);
                    myDisplay.Children.Add(myCamCanvas);
                    myCamCanvas.ClipToBounds = true;
                    for (int n = 0; n < 6; n++) {
                        if (cmdBtnDataList[n] != null) {
                            // Slot n is passed as the click key, so button n runs command n of
                            // whichever camera is current.
                            cmdBtnList[n] = CButton.create(cmdBtnDataList[n], myDisplay, new CButton.DelegateOnClickKey(onCmdClick), n);
                            cmdBtnList[n]._visible = false;
                        }
                    }
                    baseWidth = 0;
                    baseHeight = 0;
                    camImage = new System.Windows.Controls.Image();
                    myCamCanvas.Children.Add(camImage);
                    camTimer = new System.Timers.Timer(1000);
                    camTimer.AutoReset = false;
                    camTimer.Elapsed += new System.Timers.ElapsedEventHandler(onCamTimerElapsed);
                    showCam();
                    if (camList.Count > 1) {
                        camControl = new CQuadSubControl();
                        myDisplay.Children.Add(camControl);
                        camControl.run(onLeftClick, onRightClick);
                        camControl._leftActive = aktCamImage > 0;
                        camControl._rightActive  = aktCamImage < (camList.Count - 1);
                        camControl._text = camList[aktCamImage].myTitel;
                    }
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
                clear();
            }
        }

        /// <summary>
        /// The key is the 0-based slot. Buttons are shared across cameras, so a slot with no
        /// command on the current camera does nothing.
        /// </summary>
        private void onCmdClick(int _key) {
            try {
                if ((_key >= 0) && (_key < 6)) {
                    if ((camList[aktCamImage].myCmdList != null) && (camList[aktCamImage].myCmdList[_key] != null)) {
                        camList[aktCamImage].myCmdList[_key].callCmd();
                    }
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Each button's visibility flips separately, and only when the current camera has a
        /// command list at all.
        /// </summary>
        private void onMouseLeftButtonDown(object sender, MouseEventArgs e) {
            try {
                if (camList[aktCamImage].myCmdList != null) {
                    for (int n = 0; n < 6; n++) {
                        if (cmdBtnList[n] != null) {
                            cmdBtnList[n]._visible = !cmdBtnList[n]._visible;
                        }
                    }
                }
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Lays out only when the frame size changes. The display size times the environment scale
        /// gives the space available. scaleCamera 1 takes the larger ratio (fill, with the overflow
        /// clipped by ClipToBounds), 2 takes the smaller (fit), and other values leave the camera
        /// unscaled. Example with a 800x600 display, environment scale 1 and a 640x360 frame: w1 =
        /// 1.25 and h1 = 1.667. Fill gives a 480x360 canvas with the image at left -80, top 0, so
        /// the sides are cropped. Fit gives a 640x480 canvas with the image at top 60.
        /// </summary>
        public void calcImage(double _width, double _height) {
            if ((baseWidth != _width) || (baseHeight != _height)) {
                double width = myDisplay.Width;
                double height = myDisplay.Height;
                double scaleWidth = 1;
                double scaleHeight = 1;
                if ((CQuadEnvironment._item.scaleWidth > 0) && (CQuadEnvironment._item.scaleHeight > 0)) {
                    scaleWidth = 1 / CQuadEnvironment._item.scaleWidth;
                    scaleHeight = 1 / CQuadEnvironment._item.scaleHeight;
                    width *= CQuadEnvironment._item.scaleWidth;
                    height *= CQuadEnvironment._item.scaleHeight;
                }
                if (CQuadEnvironment._item.scaleCamera == 1) {
                    double w1 = width / _width;
                    double h1 = height / _height;
                    scaleWidth *= Math.Max(w1, h1);
                    scaleHeight *= Math.Max(w1, h1);
                } else if (CQuadEnvironment._item.scaleCamera == 2) {
                    double w1 = width / _width;
                    double h1 = height / _height;
                    scaleWidth *= Math.Min(w1, h1);
                    scaleHeight *= Math.Min(w1, h1);
                }
                // A non-positive scale leaves the canvas at display size, and its RenderTransform
                // is left unchanged.
                if ((scaleWidth > 0d) && (scaleHeight > 0d)) {
                    myCamCanvas.Width = myDisplay.Width / scaleWidth;
                    myCamCanvas.Height = myDisplay.Height / scaleHeight;
                    myCamCanvas.RenderTransform = new ScaleTransform(scaleWidth, scaleHeight);
                } else {
                    myCamCanvas.Width = myDisplay.Width;
                    myCamCanvas.Height = myDisplay.Height;
                }
                // Centres the frame in unscaled canvas units. The offsets go negative when the
                // frame is larger than the canvas, and the clipping hides the overflow.
                camImage.SetValue(Canvas.TopProperty, (myCamCanvas.Height - _height) / 2d);
                camImage.SetValue(Canvas.LeftProperty, (myCamCanvas.Width - _width) / 2d);
                baseWidth = _width;
                baseHeight = _height;
            }
        }

        /// <summary>
        /// These handlers come from camControl, which exists only with two or more cameras. The
        /// bounds check keeps the index inside camList.
        /// </summary>
        public void onLeftClick() {
            try {
                if (aktCamImage > 0) {
                    aktCamImage -= 1;
                    setAktCam();
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }

        public void onRightClick() {
            try {
                if (aktCamImage < (camList.Count - 1)) {
                    aktCamImage += 1;
                    setAktCam();
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Updates the arrows and title first, then showCam restarts loading for the newly selected
        /// camera.
        /// </summary>
        private void setAktCam() {
            camControl._leftActive = aktCamImage > 0;
            camControl._rightActive = aktCamImage < (camList.Count - 1);
            camControl._text = camList[aktCamImage].myTitel;
            showCam();
        }

        /// <summary>
        /// Tears down in an order that stops further work: the timer first, then buttons and
        /// navigation, then the session reset to 0 so running downloads no longer match, then the
        /// image reference, so loadCamPic and displayCam see null. Each step has its own catch so
        /// one failure does not skip the rest. Removing a new delegate instance works because
        /// delegate equality compares target and method.
        /// </summary>
        public void clear() {
            try {
                if (camTimer != null) {
                    try {
                        camTimer.Stop();
                    } catch (Exception ex) {
                        CLog.logError(ex.ToString());
                    } finally {
                        camTimer = null;
                    }
                }
                for (int n = 0; n < 6; n++) {
                    try {
                        if (cmdBtnList[n] != null) {
                            cmdBtnList[n].clear();
                            cmdBtnList[n] = null;
                        }
                    } catch (Exception ex) {
                        CLog.logError(ex.ToString());
                    }
                }
                if (camControl != null) {
                    try {
                        if (myDisplay.Children.Contains(camControl))
                            myDisplay.Children.Remove(camControl);
                        camControl.clear();
                    } catch (Exception ex) {
                        CLog.logError(ex.ToString());
                    } finally {
                        camControl = null;
                    }
                }
                // Locks the same monitor as showCam and onHaltPlugin when changing the session.
                lock (this) {
                    threadSession = 0;
                }
                if (camImage != null) {
                    try {
                        if (myCamCanvas.Children.Contains(camImage))
                            myCamCanvas.Children.Remove(camImage);
                    } catch (Exception ex) {
                        CLog.logError(ex.ToString());
                    } finally {
                        camImage = null;
                    }
                }
                if (myCamCanvas != null) {
                    try {
                        if (myDisplay.Children.Contains(myCamCanvas))
                            myDisplay.Children.Remove(myCamCanvas);
                    } catch (Exception ex) {
                        CLog.logError(ex.ToString());
                    } finally {
                        myCamCanvas = null;
                    }
                }
                myDisplay.MouseLeftButtonDown -= new MouseButtonEventHandler(onMouseLeftButtonDown);
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the timer thread, and DownloadData blocks it until the camera answers. The frame
        /// is frozen so the UI thread can use it. Dispatcher.Invoke waits until displayCam has run.
        /// The inner catch lets a failed download still reach the reschedule, so an unreachable
        /// camera is retried after its refresh period.
        /// </summary>
        private void loadCamPic(long _threadSession) {
            try {
                try {
                    if (camImage != null) {
                        if (camList[aktCamImage].myUri != null) {
                            System.Net.WebClient webClient = new System.Net.WebClient();
                            if (camList[aktCamImage].myCredential != null) {
                                webClient.Credentials = camList[aktCamImage].myCredential;
                            }
                            byte[] jpegData = webClient.DownloadData(camList[aktCamImage].myUri);
                            System.IO.MemoryStream streamImage = new System.IO.MemoryStream(jpegData);
                            var jpegDecoder = new JpegBitmapDecoder(streamImage, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.None);
                            jpegDecoder.Frames[0].Freeze();
                            if (camImage != null) {
                                camImage.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new dlgDisplayCam(displayCam), jpegDecoder.Frames[0], _threadSession);
                            }
                        }
                    }
                } catch (Exception ex) {
                    CLog.logError(ex.ToString());
                }
                // Only the current session keeps the chain going. After a camera switch, clear or
                // halt, the stale chain ends here. The interval is read from the camera that is
                // current at this moment.
                if (threadSession == _threadSession) {
                    camTimer.Interval = camList[aktCamImage].myRefresh;
                    camTimer.Start();
                }
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Signature that Dispatcher.Invoke uses to pass the frame and its session to displayCam on
        /// the UI thread.
        /// </summary>
        public delegate void dlgDisplayCam(BitmapFrame _bmFrame, long _threadSession);
        /// <summary>
        /// Checks the session again on the UI thread, so a frame fetched for a camera replaced in
        /// the meantime is dropped. Layout runs before the source is set, and the image becomes
        /// visible again after showCam hid it.
        /// </summary>
        private void displayCam(BitmapFrame _bmFrame, long _threadSession) {
            try {
                if ((camImage != null) && (_bmFrame != null)) {
                    lock (camImage) {
                        if (threadSession == _threadSession) {
                            calcImage(_bmFrame.Width, _bmFrame.Height);
                            camImage.Source = _bmFrame;
                            if (camImage.Visibility != Visibility.Visible)
                                camImage.Visibility = Visibility.Visible;
                        }
                    }
                }
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Needs the timer and image that show creates. The image stays hidden until the new
        /// camera's first frame arrives. Each button is hidden and given the current camera's
        /// label, or null if that slot has no command. Example: the session is 3 and the user
        /// presses right, so it becomes 4. A download started under 3 then neither draws nor
        /// restarts the timer, and a 1 ms interval starts the new chain almost at once.
        /// </summary>
        public void showCam() {
            try {
                camTimer.Stop();
                lock (this) {
                    camImage.Visibility = Visibility.Hidden;
                    for (int n = 0; n < 6; n++) {
                        if (cmdBtnList[n] != null) {
                            cmdBtnList[n]._visible = false;
                            if ((camList[aktCamImage].myCmdList != null) && (camList[aktCamImage].myCmdList[n] != null)) {
                                cmdBtnList[n]._text = camList[aktCamImage].myCmdList[n]._text;
                            } else {
                                cmdBtnList[n]._text = null;
                            }
                        }
                    }

                    if (threadSession >= 0) {
                        threadSession += 1;
                        camTimer.Interval = 1;
                        camTimer.Start();
                    }
                }
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }

        public void onDataChanged(int _type, int _key) {
        }
    }
}
