// Stand-in for the hs_client host: a WPF Button on a canvas that calls back with its key when clicked.
using System;
using System.Windows;
using System.Windows.Controls;

namespace hs_client_framework {
    public class CButton {
        public delegate void DelegateOnClickKey(int _key);

        private Button myButton = new Button();
        private Canvas myCanvas = null;
        private DelegateOnClickKey myOnClick = null;
        private int myKey = 0;

        public static CButton create(CButtonData _data, Canvas _canvas, DelegateOnClickKey _onClick, int _key) {
            CButton btn = new CButton();
            btn.myCanvas = _canvas;
            btn.myOnClick = _onClick;
            btn.myKey = _key;
            btn.myButton.Width = _data.myWidth;
            btn.myButton.Height = _data.myHeight;
            btn.myButton.SetValue(Canvas.LeftProperty, _data.myX);
            btn.myButton.SetValue(Canvas.TopProperty, _data.myY);
            btn.myButton.Click += btn.onClick;
            _canvas.Children.Add(btn.myButton);
            return btn;
        }

        public bool _visible {
            get { return myButton.Visibility == Visibility.Visible; }
            set { myButton.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public String _text {
            get { return myButton.Content as String; }
            set { myButton.Content = value; }
        }

        private void onClick(object sender, RoutedEventArgs e) {
            myOnClick(myKey);
        }

        public void clear() {
            myButton.Click -= onClick;
            myCanvas.Children.Remove(myButton);
        }
    }
}
