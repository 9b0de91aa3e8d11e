using hs_client_framework;
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace hs_client_quad_cam.Tests {
    public class CQuadCameraTests {
        private static XmlReader readElement(String _xml) {
            XmlReader xml = XmlReader.Create(new StringReader(_xml));
            xml.MoveToContent();
            return xml;
        }

        private static CQuadCameraItem readCam(String _xml) {
            CQuadCameraItem item = new CQuadCameraItem();
            item.onProjectData(readElement(_xml));
            return item;
        }

        [Fact]
        public void camReadsUrlCredentialRefreshAndCommands() {
            CQuadCameraItem item = readCam(
                "<cam titel='Hof' url='admin:geheim@localhost:8080/snap.jpg' refresh='250'>" +
                "<cmd pos='0' text='zero'/><cmd pos='1' text='one'/><cmd pos='6' text='six'/><cmd pos='7' text='seven'/>" +
                "</cam>");
            Assert.Equal("Hof", item.myTitel);
            Assert.Equal(new Uri("http://admin:geheim@localhost:8080/snap.jpg"), item.myUri);
            Assert.Equal("admin", item.myCredential.UserName);
            Assert.Equal("geheim", item.myCredential.Password);
            Assert.Equal(250, item.myRefresh);
            Assert.Equal(6, item.myCmdList.Length);
            Assert.Equal("one", item.myCmdList[0]._text);
            Assert.Equal("six", item.myCmdList[5]._text);
            Assert.Null(item.myCmdList[1]);
        }

        [Fact]
        public void camWithoutRefreshCredentialOrUrl() {
            CQuadCameraItem item = readCam("<cam titel='Hof' url='http://localhost/snap.jpg'/>");
            Assert.Equal(1000, item.myRefresh);
            Assert.Null(item.myCredential);
            Assert.Null(item.myCmdList);
            Assert.Null(readCam("<cam titel='Leer' url=''/>").myUri);
        }

        private static CQuadCameraCommand readCmd(String _xml) {
            return new CQuadCameraCommand(readElement(_xml));
        }

        [Fact]
        public void setWritesAndToggleSwitchesTheTag() {
            readCmd("<cmd tag='9001' op='set' value='42'/>").callCmd();
            Assert.Equal(42, CQuadEnvironment._item.readTagNum(9001));
            CQuadCameraCommand toggle = readCmd("<cmd tag='9002' op='TOGGLE' value='3'/>");
            toggle.callCmd();
            Assert.Equal(3, CQuadEnvironment._item.readTagNum(9002));
            toggle.callCmd();
            Assert.Equal(0, CQuadEnvironment._item.readTagNum(9002));
        }

        [Fact]
        public void commandWithoutTagOrKnownOpWritesNothing() {
            CQuadEnvironment._item.writeTagNum(9003, 7);
            readCmd("<cmd tag='9003' op='dim' value='1'/>").callCmd();
            readCmd("<cmd op='set' value='1'/>").callCmd();
            Assert.Equal(7, CQuadEnvironment._item.readTagNum(9003));
            Assert.Equal(0, CQuadEnvironment._item.readTagNum(0));
        }
    }
}
