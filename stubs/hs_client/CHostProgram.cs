// Stand-in for the hs_client host: shows the camera plug-in in a window.
// Usage: hs_client <design.xml> <project.xml>
using hs_client_framework;
using hs_client_quad_cam;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace hs_client {
    public class CHostProgram {
        [STAThread]
        public static void Main(String[] _args) {
            try {
                Canvas display = new Canvas();
                display.Width = 640;
                display.Height = 480;
                display.Background = Brushes.Black;
                Window window = new Window();
                window.Title = "hs_client";
                window.SizeToContent = SizeToContent.WidthAndHeight;
                window.Content = display;

                CQuadEnvironment._item.scaleCamera = 2;
                IQuadContent content = new CQuadCamera();
                content.init(1, "Kamera");
                content.onDesignData(File.ReadAllBytes(_args[0]));
                content.onProjectData(File.ReadAllBytes(_args[1]));
                content.run(display);
                window.ContentRendered += delegate { content.show(0); };
                window.Closing += delegate {
                    content.onHaltPlugin();
                    content.clear();
                };
                new Application().Run(window);
            } catch (Exception e) {
                CLog.logError(e.ToString());
            }
        }
    }
}
