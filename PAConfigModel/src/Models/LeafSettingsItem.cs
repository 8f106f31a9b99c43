using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A settings node whose values start from the node's stored leaves: Load reads them
    /// (LoadValues) once, on first use, and a clone is taken with them read.
    /// </summary>
    public abstract class LeafSettingsItem : NodeItem, ICloneable
    {
        private bool _loaded;

        protected LeafSettingsItem(NodeItem parent) : base(parent) { }

        protected LeafSettingsItem(NodeItem parent, string header) : base(parent, header) { }

        protected LeafSettingsItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        protected abstract void LoadValues();

        protected void Load()
        {
            if (_loaded) return;
            _loaded = true;
            LoadValues();
        }

        public object Clone()
        {
            Load();
            return MemberwiseClone();
        }
    }
}
