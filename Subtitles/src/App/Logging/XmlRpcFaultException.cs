/*
 * Exception type raised by the XML-RPC client when a response value has an element type it cannot
 * decode.
 */
using Subtitles2;

namespace App.Logging
{
    public class XmlRpcFaultException : SubtitleException
    {
        public XmlRpcFaultException()
        { }

        public XmlRpcFaultException(string message) : base(message)
        { }

        public XmlRpcFaultException(string message, SubtitleException inner) : base(message, inner)
        { }
    }
}
