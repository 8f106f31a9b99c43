using GalaSoft.MvvmLight;
using Gurock.SmartInspect;

namespace PAConfigModel.Models
{
    /// <summary>
    /// This class represent "action" nodes/items for the tree view.
    /// This class own/house unique properties and methods
    /// </summary>
    public class ActionItem : NodeItem
    {
        #region Fields

        /// <summary>
        /// Parent node/item field
        /// </summary>
        private readonly NodeItem _parent;

        /// <summary>
        /// Header field
        /// </summary>
        private string _header;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Xpath property
        /// </summary>
        public string XPath { get; set; }

        /// <summary>
        /// Header property. Raises property changed
        /// </summary>
        public string Header
        {
            get { return _header; }
            set
            {
                // Skipping equal values avoids redundant logging and change notifications.
                if (_header == value) return;
                _header = value;
                SiAuto.Main.LogString(Level.Verbose, "Header", _header);
                RaisePropertyChanged(HeaderPropertyName);
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Empty default constructor (made available because class inherits from NodeItem)
        /// </summary>
        public ActionItem()
        {
        }

        /// <summary>
        /// Finely tuned constructor, created for this class to call the base class.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="header"></param>
        /// <param name="xPath"></param>
        public ActionItem(NodeItem parent, string header, string xPath) : this()
        {
            // Assigns the fields directly, so construction neither logs nor raises Header change
            // notifications.
            _parent = parent;
            _header = header;
            XPath = xPath;
        }

        #endregion Constructor

        #region RaisePropertyChanged

        /// <summary>The <see cref="Header" /> property's name.</summary>
        public const string HeaderPropertyName = "Header";

        #endregion RaisePropertyChanged
    }
}
