using System.Text;

namespace PAConfigData
{
    /// <summary> Zap notify object will have the notify type and a byte payload </summary>
    public class ZapNotify
    {
        private Encoding _encoder;

        /// <summary>
        /// The raw bytes are kept. The string form is decoded as UTF-8 on every access to
        /// MessageString.
        /// </summary>
        internal ZapNotify(byte[] data)
        {
            Data = data;
            _encoder = Encoding.UTF8;
        }

        public byte[] Data { get; private set; }

        /// <summary>
        /// Data must not be null, or this throws.
        /// </summary>
        public string MessageString { get { return _encoder.GetString(Data, 0, Data.Length); } }
    }
}
