using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// The recorder settings of an audio line: the gain, and (from the node's device leaf)
    /// whether it records the line input. The values start from the node's stored leaves.
    /// </summary>
    public class RecorderItem : LeafSettingsItem
    {
        private short _gain;

        public RecorderItem(NodeItem parent) : base(parent) { }

        public RecorderItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        public short Gain
        {
            get { Load(); return _gain; }
            set { Load(); _gain = value; RaisePropertyChanged("Gain"); }
        }

        /// <summary>
        /// True when the recorder records the line input (device line_input).
        /// </summary>
        public bool IsLineInAudioLine => "line_input".Equals(DeviceProperty("device") as string);

        protected override void LoadValues()
        {
            _gain = Convert.ToInt16(DeviceProperty("gain") ?? 0);
        }

        public override bool Equals(NodeItem other)
        {
            var recorder = other as RecorderItem;
            return recorder != null && XPath == recorder.XPath && Gain == recorder.Gain;
        }

        /// <summary>
        /// The recorder node with its gain.
        /// </summary>
        public string GetConfigString()
        {
            return $"<recorder><gain>{Gain}</gain></recorder>";
        }
    }
}
