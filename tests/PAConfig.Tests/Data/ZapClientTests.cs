/*
 * Drives ZapClient against a ZapStandIn on the loopback address. It sends frames built by
 * ZapFrameBuilder and reads the replies with ZapParser. A get, an accepted edit and a refused edit
 * show how ValidResponse matches the reply's reference and passes out the error message. The other
 * tests check a refused connection and the framing and parsing rules without a network.
 */
using System.Net;
using System.Net.Sockets;
using PAConfigData;
using PAConfigData.Enums;
using Xunit;

namespace PAConfig.Tests.Data
{
    [Collection(ZapStandIn.Collection)]
    public class ZapClientTests
    {
        [Fact]
        public void GetEditAndEditErrorThroughAStandIn()
        {
            using (var device = new ZapStandIn())
            using (var client = new ZapClient("127.0.0.1", device.Port))
            {
                Assert.True(client.SimpleConnect(1000));

                var reply = client.SendDataWithReply(ZapFrameBuilder.BuildZapFrame(
                    ZapFrameBuilder.BuildZapGetMessage("abcdefgh123", "/domain/config/name"), ZapFrameEncoding.Xml));
                Assert.Contains("<name>stand-in</name>", ZapParser.ParseZapGetMessage(reply));

                reply = client.SendDataWithReply(ZapFrameBuilder.BuildZapFrame(ZapFrameBuilder.BuildZapEditMessage(
                    "<name>new</name>", "abcdefgh124", "/domain/config/name", RpcEditOperator.Replace)));
                // ValidResponse compares the reply's ref with the expected one. The same reply
                // checked against another reference gives false and "Unmatched reference!".
                Assert.True(ZapParser.ValidResponse(reply, "abcdefgh124", out var error), error);
                Assert.False(ZapParser.ValidResponse(reply, "otherref", out error));
                Assert.Equal("Unmatched reference!", error);

                reply = client.SendDataWithReply(ZapFrameBuilder.BuildZapFrame(ZapFrameBuilder.BuildZapEditMessage(
                    "<x/>", "abcdefgh125", "/domain/invalid", RpcEditOperator.Add)));
                Assert.False(ZapParser.ValidResponse(reply, "abcdefgh125", out error));
                Assert.Equal("no such node", error);

                client.Disconnect();
                Assert.False(client.IsConnected());
            }
        }

        [Fact]
        public void ConnectToAClosedPortFails()
        {
            // The listener takes a free port on port 0 and is then stopped, leaving a port nothing
            // listens on. The connect therefore fails within its 500 ms.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var client = new ZapClient("127.0.0.1", port))
                Assert.False(client.SimpleConnect(500));
        }

        [Fact]
        public void ParserAndFrameRules()
        {
            // A frame is the encoding header, a blank line, the body, then a line holding a form
            // feed. An empty body or empty edit data gives null instead of a frame.
            Assert.Equal("encode:lua\n\n{}\n\f\n", ZapFrameBuilder.BuildZapFrame("{}", ZapFrameEncoding.Lua));
            Assert.Null(ZapFrameBuilder.BuildZapFrame(""));
            Assert.Null(ZapFrameBuilder.BuildZapEditMessage("", "r", "/p", RpcEditOperator.Add));

            // A text without markup (an error text from a read) is no valid reply.
            Assert.False(ZapParser.ValidResponse("Connection timed out", "r", out _));
            Assert.Null(ZapParser.ParseZapGetMessage("Connection timed out"));
            // A get reply is no edit reply, and an edit reply no get reply.
            const string get = "<reply>\n\t<ref>r</ref>\n\t<out>\n\t\t<get>\n\t\t\t<data>1</data>\n\t\t</get>\n\t</out>\n</reply>";
            // A reply whose out element holds a get is not taken as an edit reply: ValidResponse
            // fails with a non-empty error. ParseZapGetMessage likewise gives null for an edit
            // reply.
            Assert.False(ZapParser.ValidResponse(get, "r", out var error));
            Assert.NotEmpty(error);
            Assert.Null(ZapParser.ParseZapGetMessage(get.Replace("get>", "edit>")));
            Assert.Contains("<node>", ZapParser.ParseZapMGetMessage(
                "<reply>\n\t<ref>r</ref>\n\t<out>\n\t\t<mget>\n\t\t\t<nodes><node>1</node></nodes>\n\t\t</mget>\n\t</out>\n</reply>"));
        }
    }
}
