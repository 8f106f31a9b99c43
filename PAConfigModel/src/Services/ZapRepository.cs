using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Gurock.SmartInspect;
using PAConfigData.Enums;

namespace PAConfigData
{
    /// <summary>
    /// The system's configuration database, held in a project's .zdb file.
    /// The .zdb file is an XML document whose root element (&lt;data&gt;) holds the system's
    /// configuration trees as ZAP names them: config (the controller's own settings),
    /// config_endpoints (profile sets and endpoints), domain (directory, groups, SIP trunks) and
    /// comments. A SOP path such as "/config_endpoints/endpoints/endpoint[username='013010']/config"
    /// is an XPath below that root; a leading '/' is optional. EditData applies the operation to
    /// the XML tree and GetData returns the text of the selected nodes.
    /// Conventions the queries and the tree rest on: /domain/config/directory/dir entries name
    /// every directory number (username, display, feature: endpoint, line (endpoint, line_id),
    /// group, audio_message, chime, audio_program (endpoint), alarmsignal (alarm_params),
    /// call_event, action, external_device, external_source); groups/group holds a zone's line
    /// leaf-list; an endpoint username is system id (2 digits), device type digit, device id and
    /// 0, its ab_inherit names the endpoint it inherits from, and its comments (path
    /// relative to the endpoint, text) sit in the endpoint's own comments; the endpoints
    /// __config#A and __config#B hold the settings of controller A and B of an A/B system
    /// (their eth1 address is the controller's address, /config's eth1 that of the domain
    /// controller).
    /// The logic is written in C# here, in the part that sees the model types; the adaptor script
    /// named to the constructor is not loaded.
    /// </summary>
    public partial class ZapRepository : IZapRepository, IDisposable
    {
        /// <summary>
        /// Leaves that identify an entry of a list (endpoint, profile, dir, line ...), so that an
        /// added entry merges with the stored entry of the same key instead of doubling it.
        /// </summary>
        private static readonly string[] ListKeys = { "kid", "username", "ref", "creator", "name", "id", "port_id", "path", "hostname" };

        /// <summary>Leaf-lists (a group's member lines and groups, a profile's destinations): a value is added beside the ones held.</summary>
        private static readonly string[] LeafLists = { "line", "group", "destination" };

        /// <summary>
        /// Nodes that their callers always give whole (an action with its holder, an output's
        /// gpo_function, a panel's keys): given as data, they take the stored node's place.
        /// </summary>
        private static readonly string[] GivenWhole = { "action", "press_action", "release_action", "on_action", "off_action", "gpo_function", "keys" };

        private string _dataBaseFile;
        private string _autoSaveFile;
        private XDocument _document;

        public ZapRepository(string adaptorFile)
        {
        }

        private XElement Root => _document?.Root ?? throw new InvalidOperationException("No database loaded");

        public object SetSchemaPath(string path, string registryFile)
        {
            return Directory.Exists(path);
        }

        public object SetDbScriptPath(string path)
        {
            return Directory.Exists(path);
        }

        public object SetDataBasePath(string databasePath, string filename)
        {
            _dataBaseFile = Path.Combine(databasePath, filename);
            return _dataBaseFile;
        }

        /// <summary>
        /// Loads the database file; null when it is missing or not a configuration document.
        /// createMib2Profile and initiateProfiles make sure the emt profile set (and its _mib2
        /// profile) exist, for the profile edits that follow.
        /// </summary>
        public object[] LoadLocalDataBase(bool createMib2Profile = false, bool doNotRemoveInheritanceFromESC = false, bool initiateProfiles = false)
        {
            try
            {
                _document = XDocument.Load(_dataBaseFile);
                if (initiateProfiles || createMib2Profile)
                {
                    Ensure("/config_endpoints/profile_set[creator='emt']");
                }
                if (createMib2Profile)
                {
                    Ensure("/config_endpoints/profile_set[creator='emt']/profile[ref='_mib2']");
                }
                return new object[] { Root };
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException || e is ArgumentException || e is UnauthorizedAccessException)
            {
                SiAuto.Main.LogException("LoadLocalDataBase " + _dataBaseFile, e);
                _document = null;
                return null;
            }
        }

        /// <summary>
        /// From now on every edit is written to the database file itself.
        /// </summary>
        public object SetAutoSave()
        {
            return SetAutoSave(_dataBaseFile);
        }

        /// <summary>
        /// From now on every edit is written to the given file (a temporary copy keeps the
        /// database file untouched until SaveDBfile); null stops auto-saving.
        /// </summary>
        public object SetAutoSave(string file)
        {
            _autoSaveFile = file;
            return file;
        }

        public bool SaveDBfile()
        {
            Root.Document.Save(_dataBaseFile);
            return true;
        }

        /// <summary>
        /// Applies the operation at the path. AddSiblingInto and SetData merge the data into the
        /// node (entries of a list by their key, single leaves replaced; a node given whole takes
        /// its place), Modify puts each child of the data in place of the node's children of its
        /// name, ReplaceAtData puts the data in the node's place, NullData empties the node,
        /// keeping its key, and Delete removes it. Missing nodes on the path are created. Returns
        /// false when there was nothing to delete.
        /// </summary>
        public object EditData(string path, ZapOperation operation, string data, bool forceSave = false)
        {
            var result = Edit(path, operation, data);
            Save(forceSave);
            return result;
        }

        /// <summary>
        /// EditData on every node that the path selects (each by its position); a path that
        /// selects none is made as EditData makes it. Delete takes every node anyway.
        /// </summary>
        public object MeditData(string path, ZapOperation operation, string data, bool forceSave = false)
        {
            var nodes = Root.XPathSelectElements(ToXPath(path)).ToList();
            if (nodes.Count < 2 || Canonical(operation) == ZapOperation.Delete)
            {
                return EditData(path, operation, data, forceSave);
            }
            var paths = nodes.Select(n => string.Join("/", n.AncestorsAndSelf().TakeWhile(a => a != Root).Reverse()
                .Select(a => $"{a.Name.LocalName}[{a.ElementsBeforeSelf(a.Name).Count() + 1}]"))).ToList();
            var result = paths.Aggregate(false, (done, each) => Edit(each, operation, data) | done);
            Save(forceSave);
            return result;
        }

        /// <summary>
        /// The text of every node that the path selects, or null when it selects none.
        /// </summary>
        public object[] GetData(string path)
        {
            var values = Root.XPathSelectElements(ToXPath(path)).Select(e => (object)(e.HasElements ? e.ToString(SaveOptions.DisableFormatting) : e.Value)).ToArray();
            return values.Length > 0 ? values : null;
        }

        /// <summary>
        /// The XML of the first node that the path selects, or null.
        /// </summary>
        public string GetXmlData(string path)
        {
            return Root.XPathSelectElement(ToXPath(path))?.ToString(SaveOptions.DisableFormatting);
        }

        public List<string> GetLeafListData(string path)
        {
            return Root.XPathSelectElements(ToXPath(path)).Select(e => e.Value).ToList();
        }

        private bool Edit(string path, ZapOperation operation, string data)
        {
            path = path.Trim(); // some callers' paths begin with a space
            switch (Canonical(operation))
            {
                case ZapOperation.AddSiblingInto:
                case ZapOperation.SetData:
                case ZapOperation.Modify:
                {
                    var node = Ensure(path);
                    var element = XElement.Parse(data);
                    if (element.Name == node.Name && GivenWhole.Contains(node.Name.LocalName))
                    {
                        node.ReplaceWith(element);
                    }
                    else if (element.Name == node.Name)
                    {
                        if (Canonical(operation) == ZapOperation.Modify)
                        {
                            node.Elements().Where(e => element.Element(e.Name) != null).Remove();
                        }
                        Merge(node, element);
                    }
                    else
                    {
                        MergeEntry(node, element, false);
                    }
                    return true;
                }
                case ZapOperation.ReplaceAtData:
                {
                    var node = Ensure(path);
                    node.ReplaceWith(XElement.Parse(data));
                    return true;
                }
                case ZapOperation.NullData:
                {
                    var node = Ensure(path);
                    var keys = Predicates(SplitSteps(path).Last()).Select(p => p.Key).ToList();
                    node.Nodes().Where(n => !(n is XElement e && keys.Contains(e.Name.LocalName))).Remove();
                    return true;
                }
                case ZapOperation.Delete:
                {
                    var nodes = Root.XPathSelectElements(ToXPath(path)).ToList();
                    nodes.Remove();
                    return nodes.Count > 0;
                }
                default:
                    throw new NotSupportedException("ZAP operation " + operation);
            }
        }

        /// <summary>
        /// Merges the children of data into node: a leaf replaces the node's value.
        /// </summary>
        private static void Merge(XElement node, XElement data)
        {
            if (!data.HasElements)
            {
                node.Value = data.Value;
                return;
            }
            foreach (var child in data.Elements())
            {
                MergeEntry(node, child, data.Elements(child.Name).Count() > 1);
            }
        }

        /// <summary>
        /// Merges one child into node: a list entry with the stored entry of the same key, a
        /// leaf-list value (repeated, or named in LeafLists) with the same value, a single container or leaf with its namesake;
        /// anything else is added.
        /// </summary>
        private static void MergeEntry(XElement node, XElement child, bool repeated)
        {
            var stored = node.Elements(child.Name).ToList();
            var key = child.Elements().FirstOrDefault(e => !e.HasElements && ListKeys.Contains(e.Name.LocalName));
            XElement match;
            if (key != null)
            {
                match = stored.FirstOrDefault(e => (string)e.Element(key.Name) == key.Value);
            }
            else if (!child.HasElements && (repeated || stored.Count > 1 || LeafLists.Contains(child.Name.LocalName)))
            {
                match = stored.FirstOrDefault(e => !e.HasElements && e.Value == child.Value);
            }
            else
            {
                match = repeated ? null : stored.FirstOrDefault();
            }

            if (match == null)
            {
                node.Add(new XElement(child));
            }
            else
            {
                Merge(match, child);
            }
        }

        /// <summary>
        /// The node at the path, created with the keys its steps name where it is missing.
        /// </summary>
        private XElement Ensure(string path)
        {
            var node = Root;
            foreach (var step in SplitSteps(path))
            {
                var next = node.XPathSelectElement(step);
                if (next == null)
                {
                    var bracket = step.IndexOf('[');
                    next = new XElement(bracket < 0 ? step : step.Substring(0, bracket),
                        Predicates(step).Select(p => new XElement(p.Key, p.Value)));
                    node.Add(next);
                }
                node = next;
            }
            return node;
        }

        private static IEnumerable<KeyValuePair<string, string>> Predicates(string step)
        {
            return Regex.Matches(step, @"\[\s*([\w\-]+)\s*=\s*(['""])(.*?)\2\s*\]").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[3].Value));
        }

        /// <summary>
        /// The steps of a path, split at the '/' that are outside predicates and quotes.
        /// </summary>
        private static List<string> SplitSteps(string path)
        {
            var steps = new List<string>();
            var depth = 0;
            char quote = '\0';
            var start = 0;
            for (var i = 0; i <= path.Length; i++)
            {
                var c = i < path.Length ? path[i] : '/';
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == '/' && depth == 0)
                {
                    if (i > start) steps.Add(path.Substring(start, i - start));
                    start = i + 1;
                }
            }
            return steps;
        }

        private string ToXPath(string path)
        {
            // __SSC names the domain controller's own endpoint (its ESC1 that is not controller B).
            if (path.Contains("username='__SSC'"))
            {
                var controller = Root.Element("config_endpoints")?.Element("endpoints")?.Elements("endpoint")
                    .FirstOrDefault(e => (string)e.Element("device_type") == "ESC1" && (string)e.Element("config")?.Element("ab_system") != "B");
                path = path.Replace("username='__SSC'", $"username='{(string)controller?.Element("username")}'");
            }
            return path.StartsWith("/") ? "." + path : "./" + path;
        }

        public void Dispose()
        {
            _document = null;
        }
    }
}
