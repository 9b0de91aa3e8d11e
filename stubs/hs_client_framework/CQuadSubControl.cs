// Stand-in for the hs_client host: a "previous" and a "next" button with a text between them.
using System;
using System.Windows;
using System.Windows.Controls;

namespace hs_client_framework {
    public class CQuadSubControl : StackPanel {
        private Button myLeftButton = new Button();
        private Button myRightButton = new Button();
        private TextBlock myTextBlock = new TextBlock();
        private RoutedEventHandler myOnLeft = null;
        private RoutedEventHandler myOnRight = null;

        public CQuadSubControl() {
            Orientation = Orientation.Horizontal;
            myLeftButton.Content = "<";
            myRightButton.Content = ">";
            myTextBlock.Margin = new Thickness(8, 0, 8, 0);
            Children.Add(myLeftButton);
            Children.Add(myTextBlock);
            Children.Add(myRightButton);
        }

        public bool _leftActive {
            get { return myLeftButton.IsEnabled; }
            set { myLeftButton.IsEnabled = value; }
        }

        public bool _rightActive {
            get { return myRightButton.IsEnabled; }
            set { myRightButton.IsEnabled = value; }
        }

        public String _text {
            get { return myTextBlock.Text; }
            set { myTextBlock.Text = value; }
        }

        public void run(Action _onLeft, Action _onRight) {
            myOnLeft = delegate { _onLeft(); };
            myOnRight = delegate { _onRight(); };
            myLeftButton.Click += myOnLeft;
            myRightButton.Click += myOnRight;
        }

        public void clear() {
            myLeftButton.Click -= myOnLeft;
            myRightButton.Click -= myOnRight;
        }
    }
}
