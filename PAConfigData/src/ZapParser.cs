/*
 * Cuts the XML part out of a raw ZAP reply and reads it with a forward-only XmlReader that expects
 * reply, then ref, then out. ValidResponse checks that the ref text matches and that an edit reply
 * holds ok, get or an error message. The two parse methods return the data or nodes element of a
 * get or mget reply, re-indented, or null. The methods share no state and can be called in any
 * order.
 */
using System.Xml;
using System.Xml.Linq;

using static Gurock.SmartInspect.SiAuto;

namespace PAConfigData
{
    /// <summary>
    /// Helper class for parsing responses and notifications
    /// </summary>
    public static class ZapParser
    {
        /// <summary>
        /// Verify is the zap reposne is valid
        /// </summary>
        /// <param name="message">Zap message response</param>
        /// <param name="refString">message ref number</param>
        /// <param name="errorMessage">error reported by the server or parser</param>
        /// <returns>true if the server replied ok</returns>
        public static bool ValidResponse(string message, string refString, out string errorMessage)
        {
            errorMessage = string.Empty;

            // For "encode:xml\n\n<reply>...</reply>\n\f\n", start is the index of the '<' of reply
            // and end is one past the last '>', so the substring drops the header and the frame
            // end.
            int start = message.IndexOf('<');
            int end = message.LastIndexOf('>') + 1;

            // Without any '<' the reply is rejected with an empty errorMessage. If there is a '<'
            // but no '>', end is 0 and Substring throws ArgumentOutOfRangeException to the caller.
            if (start == -1) { return false; }

            var records = message.Substring(start, end - start);
            System.IO.StringReader reader = null;
            try
            {
                reader = new System.IO.StringReader(records);

                using (XmlReader xmlReader = XmlReader.Create(reader))
                {
                    // From here on the finally block no longer disposes the StringReader; it does
                    // so only when XmlReader.Create itself throws.
                    reader = null;

                    // parse the possible header
                    try
                    {
                        // Each ReadStartElement throws XmlException if the next element has
                        // another name, for example an out holding get instead of edit; the catch
                        // below turns that into errorMessage.
                        xmlReader.ReadStartElement("reply");
                        xmlReader.ReadStartElement("ref");
                        // The text of ref is compared exactly, by ordinal match; a null refString
                        // never matches.
                        if (!xmlReader.ReadString().Equals(refString))
                        {
                            errorMessage = "Unmatched reference!";
                            return false;
                        }
                        xmlReader.ReadEndElement();
                        xmlReader.ReadStartElement("out");
                        xmlReader.ReadStartElement("edit");

                        // Scans the elements inside edit: path elements are skipped, and the first
                        // ok or get makes the reply valid.
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                if (xmlReader.Name == "path")
                                { continue; }
                                else if (xmlReader.Name == "ok")
                                { return true; }
                                else if (xmlReader.Name == "get")
                                { return true; }
                                else if (xmlReader.Name == "error")
                                {
                                    // Looks for the next element named message anywhere after
                                    // error, and its text becomes errorMessage.
                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.Element &&
                                           xmlReader.Name == "message")
                                        {
                                            errorMessage = xmlReader.ReadString();
                                            return false;
                                        }
                                    }
                                }
                                // Any other element name stops the scan without a result.
                                break; // Reply was something else then ok nor error
                            }
                        }

                        // These run only after the scan stops without returning. After the break
                        // the reader still sits on a start element, so ReadEndElement throws and
                        // the XmlException message ends up in errorMessage.
                        xmlReader.ReadEndElement(); // edit
                        xmlReader.ReadEndElement(); // out
                        xmlReader.ReadEndElement(); // reply
                    }
                    catch (XmlException e)
                    {
                        // Covers malformed XML and any unexpected element order; exceptions of
                        // other types are not caught.
                        errorMessage = e.Message;
                        Main.LogException(e);
                    }
                }
            }
            finally
            {
                reader?.Dispose();
            }
           
            // Every path that does not find ok or get ends here with false.
            return false;
        }

        /// <summary>
        /// Converts the message from ZAP to a well defined XML.
        /// Null if it fails to convert
        /// </summary>
        /// <param name="message">Zap message requested</param>
        /// <returns>a well defined xml message</returns>
        public static string ParseZapGetMessage(string message)
        {
            int start = message.IndexOf('<');
            int end = message.LastIndexOf('>') + 1;

            if (start == -1) { return null; }

            var records = message.Substring(start, end - start);
            System.IO.StringReader reader = null;
            try
            {
                reader = new System.IO.StringReader(records);

                using (XmlReader xmlReader = XmlReader.Create(reader))
                {
                    reader = null;

                    try
                    {
                        // parse the possible header
                        xmlReader.ReadStartElement("reply");
                        xmlReader.ReadStartElement("ref");
                        // The ref text is read and thrown away; unlike ValidResponse, nothing is
                        // compared.
                        xmlReader.ReadString();
                        xmlReader.ReadEndElement();
                        xmlReader.ReadStartElement("out");

                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                // Only the first element inside out is checked; anything but get
                                // leads to null.
                                if (xmlReader.Name != "get")
                                { break; }
                                // ReadToFollowing moves to the next data element anywhere later in
                                // the input. If there is none, the reader reaches the end,
                                // ReadOuterXml gives an empty string and XDocument.Parse throws
                                // XmlException, which is caught below and gives null.
                                xmlReader.ReadToFollowing("data");
                                var output = xmlReader.ReadOuterXml();
                                var node = XDocument.Parse(output);
                                // XDocument.ToString returns the element indented, without an XML
                                // declaration.
                                output = node.ToString();
                                return output;
                            }
                        }
                        // No path past the loop returns the output, so the method returns null
                        // from here.
                        xmlReader.ReadEndElement(); // out
                        xmlReader.ReadEndElement(); // reply
                    }
                    catch (XmlException e)
                    {
                        Main.LogException(e);
                    }
                    catch (System.Exception e)
                    {
                        // Any other failure is also only logged, and the caller gets null.
                        Main.LogException(e);
                    }
                }
            }
            finally
            {
                reader?.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Converts the message from ZAP to a well defined XML.
        /// Null if it fails to convert
        /// </summary>
        /// <param name="message">Zap message requested</param>
        /// <returns>a well defined xml message</returns>
        public static string ParseZapMGetMessage(string message)
        {
            // Follows the same steps as ParseZapGetMessage, with mget in place of get and nodes in
            // place of data.
            int start = message.IndexOf('<');
            int end = message.LastIndexOf('>') + 1;

            if (start == -1) { return null; }

            var records = message.Substring(start, end - start);
            System.IO.StringReader reader = null;
            try
            {
                reader = new System.IO.StringReader(records);

                using (XmlReader xmlReader = XmlReader.Create(reader))
                {
                    reader = null;

                    try
                    {
                        // parse the possible header
                        xmlReader.ReadStartElement("reply");
                        xmlReader.ReadStartElement("ref");
                        // The ref text is not checked here either.
                        xmlReader.ReadString();
                        xmlReader.ReadEndElement();
                        xmlReader.ReadStartElement("out");

                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                // A first child other than mget gives null.
                                if (xmlReader.Name != "mget")
                                { break; }
                                // The next nodes element anywhere later is taken whole. If it is
                                // missing, parsing the empty result throws XmlException and the
                                // method returns null.
                                xmlReader.ReadToFollowing("nodes");                               
                                var output = xmlReader.ReadOuterXml();
                                var node = XDocument.Parse(output);
                                output = node.ToString();
                                return output;
                            }
                        }
                        xmlReader.ReadEndElement(); // out
                        xmlReader.ReadEndElement(); // reply
                    }
                    catch (XmlException e)
                    {
                        Main.LogException(e);
                    }
                    catch (System.Exception e)
                    {
                        Main.LogException(e);
                    }
                }
            }
            finally
            {
                // Disposes the StringReader only when the XmlReader was never created.
                reader?.Dispose();
            }
            return null;
        }
    }
}
