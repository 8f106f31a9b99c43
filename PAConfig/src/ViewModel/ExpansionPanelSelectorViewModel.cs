/*
 * Runs a dialog that adds, removes or replaces 8-key expansion panels on a node's key
 * configuration. On construction it asks over the MvvmLight Messenger for the node's current keys,
 * and GetKeysCallback stores that XML and derives how many panels exist. The user sets PanelsCount
 * (1 to 4) and Replace. FinishCommand then closes the hosting RadWindow and rebuilds a full <keys>
 * string. It keeps the non-panel keys, adds or prunes panel keys, and sends the string paired with
 * the node under the token "addExpansionModule" or "replaceExpansionModule". The key callback must
 * have run before Finish, since every rebuild step parses _itemKeysConfig.
 */
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData.Devices;
using PAConfigModel.Models;
using PACommon;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Xml;
using Gurock.SmartInspect;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using System.Text;

namespace PAConfig.ViewModel
{
    public class ExpansionPanelSelectorViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Node being edited; its XPath forms the key request and the node itself is the key of
        /// every outgoing message pair.
        /// </summary>
        private NodeItem _item;

        private PaDevice _paDevice;

        /// <summary>
        /// Key XML received in GetKeysCallback; null until then, and ResetKeyConfig and RemoveKeys
        /// overwrite it with their pruned document.
        /// </summary>
        private string _itemKeysConfig;

        /// <summary>
        /// Count of existing key elements whose kid contains '-', the same selection the pruning
        /// steps use.
        /// </summary>
        private int _itemPanelKeysCount;
        private int _panelsCount;
        private int _totalKeysCount;
        private bool _replace;

        private RelayCommand<UserControl> _finishCommand;
        private RelayCommand<UserControl> _cancelCommand;


        /// <summary>
        /// Starts at one panel, so TotalKeysCount is 1 * 8 = 8 before any keys arrive.
        /// </summary>
        public ExpansionPanelSelectorViewModel()
        {
            _panelsCount = 1;
            _totalKeysCount = _panelsCount * 8;
        }

        public ExpansionPanelSelectorViewModel(NodeItem item, PaDevice paDevice) : this()
        {
            _item = item;

            // Keeps the object returned by Clone rather than the passed instance; AddKeys reads
            // its ConfigData as the template for each new panel.
            _paDevice = (PaDevice)paDevice.Clone();

            // The request text is "GetKeys;" followed by the node's keys path, and the receiver
            // answers by invoking GetKeysCallback with the keys XML.
            var msgAction = new NotificationMessageAction<string>("GetKeys;" + _item.XPath + "/keys", GetKeysCallback);
            SiAuto.Main.LogDebug("Requesting Existing keys");
            Messenger.Default.Send(msgAction);
        }

        public int PanelsCount
        {
            get => _panelsCount;
            set
            {
                // Values outside 1..4 are dropped without any change notification, so a bound
                // editor keeps showing the last accepted count.
                if (value < 1 || value > 4)
                    return;

                _panelsCount = value;
                TotalKeysCount = _panelsCount * 8;
                RaisePropertyChanged(nameof(PanelsCount));
            }
        }

        public int TotalKeysCount
        {
            get => _totalKeysCount;
            set
            {
                _totalKeysCount = value;
                RaisePropertyChanged(nameof(TotalKeysCount));
            }
        }

        public bool Replace
        {
            get => _replace;
            set
            {
                _replace = value;
                RaisePropertyChanged(nameof(Replace));
                // PanelsCount is raised again so the binding re-queries the IDataErrorInfo
                // indexer, whose rule depends on Replace.
                RaisePropertyChanged(nameof(PanelsCount));
            }
        }

        public int ExistingPanelsCount
        {
            // Integer division: 16 panel keys give 2 panels, 12 give 1, fewer than 8 give 0.
            get { return _itemPanelKeysCount / 8; }
        }

        public string Error
        {
            get { return ""; }
        }

        public string this[string name]
        {
            get
            {
                string result = null;

                // limit number of selectable panel modules to 4 only when add new selected
                if (!Replace && (name == "PanelsCount") && PanelsCount > 4)
                {
                    result = "Max 4 Expansion Panels is allowed";
                }

                return result;
            }
        }

        public RelayCommand<UserControl> FinishCommand
        {
            get { return _finishCommand ?? (_finishCommand = new RelayCommand<UserControl>(OnFinishCmd, CanFinish)); }
        }

        public RelayCommand<UserControl> CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand<UserControl>(OnCancelCmd)); }
        }

        /// <summary>
        /// With the count unchanged, Finish is only possible as a replace; any other count passes
        /// because the setter already keeps PanelsCount within 1..4.
        /// </summary>
        private bool CanFinish(UserControl arg)
        {
            if (PanelsCount == ExistingPanelsCount)
            {
                return Replace;
            }

            return PanelsCount <= 4;
        }

        private void OnFinishCmd(UserControl control)
        {
            // The window closes before the messages go out, and closing does nothing unless the
            // control sits directly in a RadWindow.
            CloseWindow(control);

            KeyValuePair<NodeItem, string> dataPair;
            if (Replace)
            {
                // Replace first strips every panel key, then rebuilds from 0, so all PanelsCount
                // panels are created fresh with numbers 1..PanelsCount.
                ResetKeyConfig();
                dataPair = CreateMessageData(0);
                Messenger.Default.Send(dataPair, "replaceExpansionModule");
                return;
            }

            // Add mode starts from the existing count: with 1 existing panel and PanelsCount 3 it
            // appends panels 2 and 3; with 3 existing and PanelsCount 2 it prunes panel 3.
            dataPair = CreateMessageData(ExistingPanelsCount);
            Messenger.Default.Send(dataPair, "addExpansionModule");
        }

        private void ResetKeyConfig()
        {
            //Remove all extra modules
            var itemKeysCfgDoc = new XmlDocument();
            itemKeysCfgDoc.LoadXml(_itemKeysConfig);

            var root = itemKeysCfgDoc.DocumentElement;

            // RemoveChild on root needs each selected key to be a direct child of the document
            // element.
            var keyPanels = root.SelectNodes("//key[contains(kid,'-')]");
            foreach (XmlNode keyPanel in keyPanels.Cast<XmlNode>().ToList())
            {
                root.RemoveChild(keyPanel);
            }

            using (var stringWriter = new StringWriter())
            {
                itemKeysCfgDoc.Save(stringWriter);
                var config = stringWriter.ToString();
                _itemKeysConfig = config.Trim();
            }
        }

        private KeyValuePair<NodeItem, string> CreateMessageData(int existingPanelsCount)
        {
            var keyContentString= FormatKeysContainerString(existingPanelsCount);
            return new KeyValuePair<NodeItem, string>(_item, keyContentString);
        }

        private string FormatKeysContainerString(int startValue)
        {
            var sb = new StringBuilder();

            sb.Append("<keys>");

            var panelKeys = GetKeyDataString(startValue);
            sb.Append(panelKeys);

            sb.Append("</keys>");

            return sb.ToString();
        }

        private string GetKeyDataString(int startValue)
        {
            var sb = new StringBuilder();

            // PanelsCount above the start count means panels are appended; an equal or smaller
            // count goes to pruning with removeCount = startValue - PanelsCount.
            if (PanelsCount > startValue)
            {
                AddKeys(startValue, sb);
            }
            else
            {
                int count = startValue - PanelsCount;
                RemoveKeys(startValue, count, sb);
            }

            return sb.ToString();
        }


        private void RemoveKeys(int startCount, int removeCount, StringBuilder sb)
        {
            //Remove all extra modules
            var itemKeysCfgDoc = new XmlDocument();
            itemKeysCfgDoc.LoadXml(_itemKeysConfig);

            var root = itemKeysCfgDoc.DocumentElement;

            var keyPanels = root.SelectNodes("//key[contains(kid,'-')]");
            foreach (XmlNode keyPanel in keyPanels.Cast<XmlNode>().ToList())
            {
                var innerText = keyPanel.InnerText;
                // startCount - removeCount equals PanelsCount, so with PanelsCount 2 the pattern
                // is e[1-2]-p and any panel key whose text lacks e1-p or e2-p is removed.
                var pattern = $@"e[1-{startCount - removeCount}]-p";
                var match = Regex.IsMatch(innerText, pattern);
                if (!match)
                {
                    root.RemoveChild(keyPanel);
                }
            }

            using (var stringWriter = new StringWriter())
            {
                itemKeysCfgDoc.Save(stringWriter);
                var config = stringWriter.ToString();
                _itemKeysConfig = config.Trim();

                using (StringReader tr = new StringReader(_itemKeysConfig))
                {
                    string tempStr = CommonFunctions.FormatEndpointConfigString(tr, 0, 0).Item1;

                    // FormatEndpointConfigString's text must start with the six characters of
                    // "<keys>" and contain "</keys>"; the wrapper is stripped so
                    // FormatKeysContainerString can add a single one around all keys.
                    tempStr = tempStr.Remove(0, "<keys>".Length);

                    var indexOf = tempStr.IndexOf("</keys>");
                    tempStr = tempStr.Remove(indexOf);
                    sb.Append(tempStr);
                    return;
                }
            }
        }

        private void AddKeys(int startValue, StringBuilder sb)
        {
            //Append new modules
            var currentIndex = startValue + 1;
            // Range(startValue + 1, PanelsCount - startValue): with start 0 and PanelsCount 2 this
            // yields ids 1 and 2.
            var countAdd = PanelsCount - startValue;

            using (StringReader tr = new StringReader(_itemKeysConfig))
            {
                var tempStr = CommonFunctions.FormatEndpointConfigString(tr, 0, 0).Item1;
                tempStr = tempStr.Remove(0, "<keys>".Length);

                var indexOf = tempStr.IndexOf("</keys>");
                tempStr = tempStr.Remove(indexOf);
                sb.Append(tempStr);

                foreach (var id in Enumerable.Range(currentIndex, countAdd))
                {
                    // Each new panel is built from the device's config template, with its panel
                    // number passed as the second argument of FormatEndpointConfigString.
                    using (StringReader str = new StringReader(CommonFunctions.PrettyPrintXmlString(_paDevice.ConfigData.InnerXml)))
                    {
                        var resultTuple = CommonFunctions.FormatEndpointConfigString(str, id, 0);
                        var keyString = resultTuple.Item1;

                        keyString = keyString.Remove(0, "<keys>".Length);

                        indexOf = keyString.IndexOf("</keys>");
                        keyString = keyString.Remove(indexOf);
                        sb.Append(keyString);
                    }
                }
            }
        }

        private static void OnCancelCmd(UserControl control)
        {
            CloseWindow(control);
        }

        private static void CloseWindow(UserControl control)
        {
            if (control.Parent is RadWindow window)
            {
                window.Close();
            }
        }

        private void GetKeysCallback(string value)
        {
            SiAuto.Main.LogDebug("Received existing keys: {0}", value);

            var itemKeysCfgDoc = new XmlDocument();
            // LoadXml throws on text that is not well-formed XML, and the counts below are then
            // left as they were.
            itemKeysCfgDoc.LoadXml(value);

            var keyPanels = itemKeysCfgDoc.DocumentElement.SelectNodes("//key[contains(kid,'-')]");
            if (keyPanels != null) _itemPanelKeysCount = keyPanels.Count;

            // Assigned through the setter, so 0 existing panels leaves PanelsCount at 1, and more
            // than 4 leaves the previous value.
            PanelsCount = ExistingPanelsCount;

            _itemKeysConfig = itemKeysCfgDoc.InnerXml;
        }
    }
}
