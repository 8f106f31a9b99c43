using System;
using PAConfigData.Enums;

namespace PAConfigData
{
    /// <summary>
    /// Builds request payloads and wraps them in frames. Values are inserted verbatim without XML
    /// escaping, so '&lt;' or '&amp;' in a path or ref breaks the XML.
    /// </summary>
    public static class ZapFrameBuilder
    {
        /// <summary>
        /// Every frame ends with this terminator. ZapClient.Read uses it to detect the end of a
        /// reply.
        /// </summary>
        public const string FrameEnd = "\f\n";

        /// <summary>
        /// Cerates a Zap edit payload frame with headers, footers and end frame prefixes
        /// </summary>
        /// <param name="payload">string xml data payload</param>
        /// <param name="refString">Reference from xcover config or adrml config</param>
        /// <param name="path">path of the edited node</param>
        /// <param name="operation">edit operation</param>
        /// <returns>Data string with correct zap frame information</returns>
        public static string BuildZapEditMessage(string payload, string refString, string path, RpcEditOperator operation)
        {
            // Returns null instead of throwing when any required part is empty. Callers must
            // null-check before framing.
            if (string.IsNullOrEmpty(payload) ||
                    string.IsNullOrEmpty(refString) ||
                    string.IsNullOrEmpty(path))
            { return null; }

            string str = "<request>\n" +
                         "\t<ref>"+ refString + "</ref>\n\t<rpc>\n\t\t" +
                         "<edit>\n" +
                         "\t\t\t<op>"+ operation.ToString().ToLower() +"</op>\n" +
                         "\t\t\t<path>" + path.ToString() + "</path>\n" +
                         "\t\t\t<data>\n" +
                         "\t\t\t\t" + payload + "\n" +
                         "\t\t\t</data>\n" +
                         "\t\t</edit>\n" +
                         "\t</rpc>\n" +
                         "</request>\n";

            return str;
        }

        /// <summary>
        /// Cerates a Zap get payload frame with headers, footers and end frame prefixes
        /// </summary>
        /// <param name="refString">Reference from xcover config or adrml config</param>
        /// <param name="path">path of the requested node</param>
        /// <returns>Data string with correct zap frame information</returns>
        public static string BuildZapGetMessage(string refString, string path)
        {
            if (string.IsNullOrEmpty(refString) ||
                    string.IsNullOrEmpty(path))
            { return null; }

            string str = "<request>\n" +
                         "\t<ref>"+ refString + "</ref>\n\t<rpc>\n\t\t" +
                         "<get>\n" +
                         "\t\t\t<path>" + path + "</path>\n" +
                         "\t\t</get>\n" +
                         "\t</rpc>\n" +
                         "</request>\n";

            return str;
        }

        /// <summary>
        /// Cerates a Zap mget payload frame with headers, footers and end frame prefixes
        /// </summary>
        /// <param name="refString">Reference from xcover config or adrml config</param>
        /// <param name="path">path of the requested nodes</param>
        /// <returns>Data string with correct zap frame information</returns>
        public static string BuildZapMgetMessage(string refString, string path)
        {
            if (string.IsNullOrEmpty(refString) ||
                    string.IsNullOrEmpty(path))
            { return null; }

            string str = "<request>\n" +
                         "\t<ref>"+ refString + "</ref>\n\t<rpc>\n\t\t" +
                         "<mget>\n" +
                         "\t\t\t<path>" + path + "</path>\n" +
                         "\t\t</mget>\n" +
                         "\t</rpc>\n" +
                         "</request>\n";

            return str;
        }

        /// <summary>
        /// Cerates a Lua encoded Zap get payload
        /// </summary>
        /// <param name="path">path of the requested node</param>
        /// <returns>Data string with correct zap frame information</returns>
        public static string BuildLuaZapGetMessage(string path)
        {
            if (string.IsNullOrEmpty(path))
            { return null; }

            // Lua table form of a get request. The path is placed in double quotes unescaped, so a
            // path containing '"' breaks the table syntax.
            string str =
                "{ rpc = {\n" +
                "\tget = { \n" +
                "\t\tpath = \""+ path + "\"\n" +
                "\t\t}\n" +
                "\t}\n" +
                "}";

            return str;
        }

        /// <summary>
        /// Cerates a Zap delete payload frame with headers, footers and end frame prefixes
        /// </summary>
        /// <param name="refString">Reference from xcover config or adrml config</param>
        /// <param name="path">path of the node to delete</param>
        /// <returns>Data string with correct zap frame information</returns>
        public static string BuildZapDeleteMessage(string refString, string path)
        {
            if (string.IsNullOrEmpty(refString) ||
                    string.IsNullOrEmpty(path))
            { return null; }

            string str = "<request>\n" +
                         "\t<ref>"+ refString + "</ref>\n" +
                         "\t<rpc>\n" +
                         "\t\t<edit>\n" +
                         "\t\t\t<op>delete</op>\n" +
                         "\t\t\t<path>" + path.ToString() + "</path>\n" +
                         "\t\t</edit>\n" +
                         "\t</rpc>\n" +
                         "</request>\n";

            return str;
        }

        public static string BuildConfigSessionInfoMessage()
        {
            // Session info carries no ref, so ZapParser.ValidResponse cannot match its reply
            // against a reference.
            string str = "<request>\n" +
                         "\t<rpc>\n" +
                         "\t\t<session_info>\n" +
                         "\t\t\t<debug_info>EMT_CONFIG</debug_info>\n" +
                         "\t\t</session_info>\n" +
                         "\t</rpc>\n" +
                         "</request>\n";
            return str;
        }

        public static string BuildDashboardSessionInfoMessage()
        {
            string str = "<request>\n" +
                         "\t<rpc>\n" +
                         "\t\t<session_info>\n" +
                         "\t\t\t<debug_info>EMT_DASHBOARD</debug_info>\n" +
                         "\t\t</session_info>\n" +
                         "\t</rpc>\n" +
                         "</request>\n";
            return str;
        }

        public static string BuildOperationsSessionInfoMessage()
        {
            string str = "<request>\n" +
                         "\t<rpc>\n" +
                         "\t\t<session_info>\n" +
                         "\t\t\t<debug_info>EMT_OPERATIONS</debug_info>\n" +
                         "\t\t</session_info>\n" +
                         "\t</rpc>\n" +
                         "</request>\n";
            return str;
        }

        /// <summary>
        /// builds a subscribe message
        /// </summary>
        /// <param name="refString">message reference</param>
        /// <param name="path">path to subscribe to</param>
        /// <returns>subscribe request</returns>
        public static string BuildSubscribeMessage(string refString, string path)
        {
            // Unlike the other builders, no empty check is made: null arguments format as empty
            // elements. send_now asks for the current value immediately.
            string str = string.Format("<request>\n" +
                                       "\t<ref>{0}</ref>\n" +
                                       "\t<rpc>\n" +
                                       "\t\t<subscribe>\n" +
                                       "\t\t\t<change>\n" +
                                       "\t\t\t\t<path>{1}</path>\n" +
                                       "\t\t\t\t<send_now>true</send_now>\n" +
                                       "\t\t\t</change>\n" +
                                       "\t\t</subscribe>\n" +
                                       "\t</rpc>\n" +
                                       "</request>\n",refString, path);
            return str;
        }
        
        public static string BuildAcknowledgeAllMessage(string refString)
        {
            // The $ prefixes have no placeholders. The ref is added by concatenation, and a null
            // refString gives an empty ref element.
            string str =           $"<request>\n" +
                                   $"\t<ref>" + refString + "</ref>\n" +
                                   $"\t<rpc>\n" +
                                   $"\t\t<alert_operate>\n" +
                                   $"\t\t\t<operation>acknowledge</operation>\n" +
                                   $"\t\t\t<all>true</all>\n" +
                                   $"\t\t</alert_operate>\n" +
                                   $"\t</rpc>\n" +
                                   $"</request>\n";
            return str;
        }
        public static string BuildAcknowledgeMessage(string refString, string id )
        {
            // Acknowledges one alert by its id. Clear below uses the same shape with a different
            // operation.
            string str =            $"<request>\n"+
                                    $"\t<ref>"+ refString + "</ref>\n" +
                                    $"\t<rpc>\n"+
                                    $"\t\t<alert_operate>\n"+
                                    $"\t\t\t<operation>acknowledge</operation>\n" +
                                    $"\t\t\t<aid>"+ id + "</aid>\n" +
                                    $"\t\t</alert_operate>\n" +
                                    $"\t</rpc>\n" +
                                    $"</request>\n";
            return str;
        }

        public static string BuildClearMessage(string refString, string id)
        {
            string str =            $"<request>\n" +
                                    $"\t<ref>" + refString + "</ref>\n" +
                                    $"\t<rpc>\n" +
                                    $"\t\t<alert_operate>\n" +
                                    $"\t\t\t<operation>clear</operation>\n" +
                                    $"\t\t\t<aid>" + id + "</aid>\n" +
                                    $"\t\t</alert_operate>\n" +
                                    $"\t</rpc>\n" +
                                    $"</request>\n";
            return str;
        }

        /// <summary>
        /// Adds correct header and footer to zap message sent over 
        /// </summary>
        /// <param name="payload">XML data request frame</param>
        /// <returns>Data frame for sending</returns>
        public static string BuildZapFrame(string payload)
        {
            if (string.IsNullOrEmpty(payload)) { return null; }

            // Frame layout: encoding header line, a blank line, the payload, then a newline and
            // "\f\n". For a payload "<r/>" this gives "encode:xml\n\n<r/>\n\f\n".
            return "encode:xml\n\n" + payload + "\n\f\n";
        }

        /// <summary>
        /// Adds correct header and footer to zap message sent over 
        /// </summary>
        /// <param name="payload">data request frame</param>
        /// <param name="encoding">encoding of the payload</param>
        /// <returns>Data frame for sending</returns>
        public static string BuildZapFrame(string payload, ZapFrameEncoding encoding)
        {
            if (string.IsNullOrEmpty(payload)) { return null; }
            string frame = string.Empty;

            // Unknown enum values fall back to xml, the same header the single-argument overload
            // always uses.
            switch (encoding)
            {
                case ZapFrameEncoding.Sox:
                    frame = "encode:sox";
                    break;
                case ZapFrameEncoding.Xml:
                    frame = "encode:xml";
                    break;
                case ZapFrameEncoding.Lua:
                    frame = "encode:lua";
                    break;
                case ZapFrameEncoding.Json:
                    frame = "encode:json";
                    break;
                default:
                    frame = "encode:xml";
                    break;
            }

            return frame + "\n\n" + payload + "\n\f\n";
        }
    }
}
