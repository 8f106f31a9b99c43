using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using PAConfigData.Enums;

namespace PAConfigData
{
    /// <summary>
    /// The queries of the configuration database: lists of list entries and leaves, the
    /// directory lists the editors choose from (directory entries by their feature), next free
    /// directory numbers and device ids, and the leaf-list edits.
    /// </summary>
    public partial class ZapRepository
    {
        /// <summary>
        /// The line ids of a device's audio inputs; the other lines of the directory are outputs.
        /// </summary>
        private static readonly string[] InputLineIds = { "ln1", "ln2", "ln_in", "mic" };

        /// <summary>
        /// Every entry that the path selects as "leaf:value|leaf:value…" (its leaf children in
        /// document order, booleans as True/False); empty when the path selects none.
        /// </summary>
        public List<string> GetListData(string path)
        {
            return Root.XPathSelectElements(ToXPath(path))
                .Select(e => string.Join("|", e.Elements().Where(c => !c.HasElements).Select(c => c.Name.LocalName + ":" + LeafText(c))))
                .ToList();
        }

        /// <summary>
        /// Every leaf below the entries that the path selects, as (leaf name, "value:leaf path").
        /// </summary>
        public List<KeyValuePair<string, string>> GetListDataWithPaths(string path)
        {
            return Root.XPathSelectElements(ToXPath(path)).SelectMany(e => e.DescendantsAndSelf()).Where(e => !e.HasElements)
                .Select(e => new KeyValuePair<string, string>(e.Name.LocalName, e.Value + ":" + PathOf(e))).ToList();
        }

        /// <summary>
        /// The comments kept under an endpoint (path is the endpoint's path), as (path, text).
        /// </summary>
        public List<Tuple<string, string>> GetEndpointComments(string path)
        {
            return Root.XPathSelectElements(ToXPath(path + "/comments/comment"))
                .Select(c => Tuple.Create((string)c.Element("path"), (string)c.Element("text"))).ToList();
        }

        public List<KeyValuePair<string, string>> GetDirectoryEndpoints()
        {
            var flowires = Flowires();
            return DirectoryList(d => Feature(d) == "endpoint" && !flowires.Contains((string)d.Element("username")));
        }

        public List<KeyValuePair<string, string>> GetConfigEndpoints()
        {
            return Endpoints().Select(e => new KeyValuePair<string, string>((string)e.Element("username"), (string)e.Element("config")?.Element("model") ?? (string)e.Element("device_type"))).ToList();
        }

        public List<KeyValuePair<string, string>> GetFlowires()
        {
            var flowires = Flowires();
            return DirectoryList(d => flowires.Contains((string)d.Element("username")));
        }

        public List<KeyValuePair<string, string>> GetExternalDevices() => DirectoryList(d => Feature(d) == "external_device");
        public List<KeyValuePair<string, string>> GetExternalSources() => DirectoryList(d => Feature(d) == "external_source");
        public List<KeyValuePair<string, string>> GetAlarmSignals() => DirectoryList(d => Feature(d) == "alarmsignal");
        public List<KeyValuePair<string, string>> GetAudioMessages() => DirectoryList(d => Feature(d) == "audio_message" || Feature(d) == "chime" || Feature(d) == "tick_tone");
        public List<KeyValuePair<string, string>> GetAudioPrograms() => DirectoryList(d => Feature(d) == "audio_program");
        public List<KeyValuePair<string, string>> GetCallEvents() => DirectoryList(d => Feature(d) == "call_event");
        public List<KeyValuePair<string, string>> GetActionCalls() => DirectoryList(d => Feature(d) == "action");
        public List<KeyValuePair<string, string>> GetAudioInLines() => DirectoryList(d => Feature(d) == "line" && InputLineIds.Contains((string)d.Element("line_id")));
        public List<KeyValuePair<string, string>> GetAudioFeedbackLines() => DirectoryList(d => Feature(d) == "line" && !InputLineIds.Contains((string)d.Element("line_id")));

        /// <summary>
        /// The output lines of the amplifiers (device type digit 2), which report line faults.
        /// </summary>
        public List<KeyValuePair<string, string>> GetFaultIndicationOutputLines()
        {
            return DirectoryList(d => Feature(d) == "line" && !InputLineIds.Contains((string)d.Element("line_id")) && Regex.IsMatch((string)d.Element("endpoint") ?? "", @"^\d{2}2\d+0$"));
        }

        /// <summary>
        /// The system message types held in the domain configuration, as (name, description,
        /// priority, label).
        /// </summary>
        public List<Tuple<string, string, string, string>> GetSystemMessageTypes()
        {
            return Root.XPathSelectElements("./domain/config/system_messages/system_message")
                .Select(m => Tuple.Create((string)m.Element("name"), (string)m.Element("description"), (string)m.Element("priority"), (string)m.Element("label"))).ToList();
        }

        /// <summary>
        /// The amplifiers of the system (endpoints whose device type digit is 2), as (username,
        /// display, is backup amplifier, registration system (A/B), amplifier subtype (model)).
        /// </summary>
        public List<Tuple<string, string, bool, string, string>> GetAmplifiersList(int systemId)
        {
            return Endpoints().Where(e => Regex.IsMatch((string)e.Element("username"), @"^\d{2}2\d+0$"))
                .Select(e =>
                {
                    var username = (string)e.Element("username");
                    var config = e.Element("config");
                    return Tuple.Create(username, Display(username) ?? username, config?.Element("backup_amplifier") != null,
                        (string)config?.Element("ab_system"), (string)config?.Element("model"));
                }).ToList();
        }

        /// <summary>
        /// [0] the id after the highest id in use for the device type in the system, [1] the lowest
        /// free id (lower than [0] when there are holes), [2] the usernames of the free ids below
        /// [0]. Usernames are system id (2 digits), device type digit, id and a trailing 0.
        /// </summary>
        public object[] GetDeviceId(string deviceType, string systemId, string deviceName = null)
        {
            var pattern = new Regex("^" + Regex.Escape(systemId + deviceType) + @"(\d+)0$");
            var used = new HashSet<int>(Endpoints().Select(e => pattern.Match((string)e.Element("username") ?? ""))
                .Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)));
            var next = used.Count == 0 ? 1 : used.Max() + 1;
            var free = Enumerable.Range(1, next - 1).Where(id => !used.Contains(id)).ToList();
            return new object[] { next, free.Count > 0 ? free[0] : next, free.Select(id => $"{systemId}{deviceType}{id:00}0").ToList() };
        }

        /// <summary>
        /// The lowest directory number of the feature that no directory entry or group uses, or
        /// null when the feature's range is full or unknown. dirnoIndex is the project's range
        /// digit of the numbered features.
        /// </summary>
        public string GetNextDirno(string feature, int dirnoIndex)
        {
            string format;
            int last = 99;
            switch (feature)
            {
                case "group": format = "90{0:00}"; break;
                case "chime": format = "93" + dirnoIndex + "{0:00}"; break;
                case "audio_message": format = "94" + dirnoIndex + "{0:00}"; break;
                case "audio_program": format = "95" + dirnoIndex + "{0:00}"; break;
                case "alarmsignal": format = "96" + dirnoIndex + "{0:00}"; break;
                case "call_event": format = "97" + dirnoIndex + "{0:00}"; break;
                case "tick_tone": format = "ticktone{0}"; break;
                case "external_device": format = "extdev{0}"; break;
                case "flowire": format = "flow{0:000}"; last = 999; break;
                case "sequence": format = "sequence_{0}"; break;
                default: return null;
            }
            var used = new HashSet<string>(Root.XPathSelectElements("./domain/config/directory/dir/username | ./domain/config/groups/group/username").Select(u => u.Value));
            for (var i = 1; i <= last; i++)
            {
                var dirno = string.Format(CultureInfo.InvariantCulture, format, i);
                if (!used.Contains(dirno)) return dirno;
            }
            return null;
        }

        /// <summary>
        /// The number after the highest file number of the feature's message files (the first
        /// digits of the file name, as the editors read them: #7 or message07.wav gives 8), or null
        /// when the feature has none yet. Chimes are the entries numbered 93…, which the chime
        /// editor stores as audio messages.
        /// </summary>
        public uint? GetNextFilenameIndex(string feature)
        {
            Func<XElement, bool> chime = d => Feature(d) == "chime" || ((string)d.Element("username") ?? "").StartsWith("93");
            var numbers = DirEntries().Where(d => feature == "chime" ? chime(d) : Feature(d) == feature && !chime(d))
                .Select(d => Regex.Match((string)d.Element("message_params")?.Element("filename") ?? "", @"\d+"))
                .Where(m => m.Success).Select(m => uint.Parse(m.Value)).ToList();
            return numbers.Count == 0 ? (uint?)null : numbers.Max() + 1;
        }

        /// <summary>
        /// Puts the entries of data (an entry, or the list node holding entries) at position pos
        /// of their list below path; a stored entry with the same key (or the same value, in a
        /// leaf-list) is moved there. A delete is made as EditData makes it.
        /// </summary>
        public object EditData(string path, ZapOperation operation, string data, int pos)
        {
            if (Canonical(operation) == ZapOperation.Delete || string.IsNullOrEmpty(data))
            {
                return EditData(path, operation, data, false);
            }
            var node = Ensure(path);
            var element = XElement.Parse(data);
            foreach (var entry in element.Name == node.Name ? element.Elements().ToList() : new List<XElement> { element })
            {
                var key = entry.Elements().FirstOrDefault(e => !e.HasElements && ListKeys.Contains(e.Name.LocalName));
                node.Elements(entry.Name).Where(e => key != null ? (string)e.Element(key.Name) == key.Value : !entry.HasElements && e.Value == entry.Value).Remove();
                var siblings = node.Elements(entry.Name).ToList();
                if (pos >= 0 && pos < siblings.Count) siblings[pos].AddBeforeSelf(new XElement(entry));
                else if (siblings.Count > 0) siblings.Last().AddAfterSelf(new XElement(entry));
                else node.Add(new XElement(entry));
                pos++;
            }
            Save();
            return true;
        }

        /// <summary>
        /// The operation of the five this repository makes that an operation name of the callers
        /// stands for (they name them in several spellings): delete/remove deletes,
        /// replace/put, update and the xpath offset edit (the editors' whole settings) put the
        /// data in the node's place, modify puts each setting the data holds in place of the
        /// stored one of its name, null data empties the node, and all others (add, create,
        /// append, insert, post, set, patch, merge, edit, run ...) merge the data into the node.
        /// </summary>
        private static ZapOperation Canonical(ZapOperation operation)
        {
            var name = operation.ToString().ToLowerInvariant();
            if (name.Contains("delete") || name.Contains("remove")) return ZapOperation.Delete;
            if (name == "replace" || name == "put" || name == "replaceatdata" || name == "replacespecific" || name == "update" || name.EndsWith("offset")) return ZapOperation.ReplaceAtData;
            if (name == "modify") return ZapOperation.Modify;
            if (name == "nulldata") return ZapOperation.NullData;
            return ZapOperation.SetData;
        }

        /// <summary>
        /// Puts the id at position count of every leaf-list named listName that lists all the
        /// zones (such as a destination of every zone), unless it is there already.
        /// </summary>
        public object AddToLeafList(string listName, string id, int count)
        {
            var zones = ((IEnumerable<PAConfigModel.Models.Zone>)LoadGroups()).Select(z => z.UserName).ToList();
            var lists = Root.Descendants(listName).Where(e => !e.HasElements).GroupBy(e => e.Parent)
                .Where(g => zones.Count > 0 && new HashSet<string>(g.Select(e => e.Value)).SetEquals(zones) && g.All(e => e.Value != id)).ToList();
            foreach (var list in lists)
            {
                var entries = list.ToList();
                var entry = new XElement(listName, id);
                if (count < entries.Count) entries[Math.Max(count, 0)].AddBeforeSelf(entry);
                else entries.Last().AddAfterSelf(entry);
            }
            Save();
            return lists.Count > 0;
        }

        /// <summary>
        /// Removes the id from every leaf-list named listName.
        /// </summary>
        public object DeleteFromLeafList(string listName, string id)
        {
            var entries = Root.Descendants(listName).Where(e => !e.HasElements && e.Value == id).ToList();
            entries.Remove();
            Save();
            return entries.Count > 0;
        }

        /// <summary>
        /// Takes the amplifier out of every active_amp entry that names it, as active or as backup
        /// amplifier; the entries keep their kid.
        /// </summary>
        public object DeleteFromActiveAmpList(string username)
        {
            var names = Root.Descendants("active_amp").Elements()
                .Where(e => (e.Name == "username" || e.Name == "backup_amp_username") && e.Value == username).ToList();
            foreach (var name in names)
            {
                var active = name.Parent;
                if (name.Name == "username") active.Elements().Where(e => e.Name != "kid").Remove();
                else active.Elements().Where(e => e.Name == "backup_amp_username" || e.Name == "backup_amp_gpo").Remove();
            }
            Save();
            return names.Count > 0;
        }

        /// <summary>Writes the edits to the auto-save file, or with force to the database file when there is none.</summary>
        private void Save(bool force = false)
        {
            if (force || _autoSaveFile != null)
            {
                Root.Document.Save(_autoSaveFile ?? _dataBaseFile);
            }
        }

        private IEnumerable<XElement> Endpoints()
        {
            return Root.Element("config_endpoints")?.Element("endpoints")?.Elements("endpoint") ?? Enumerable.Empty<XElement>();
        }

        private HashSet<string> Flowires()
        {
            return new HashSet<string>(Endpoints().Where(e => (string)e.Element("device_type") == "Flowire").Select(e => (string)e.Element("username")));
        }

        private IEnumerable<XElement> DirEntries()
        {
            return Root.XPathSelectElements("./domain/config/directory/dir");
        }

        private List<KeyValuePair<string, string>> DirectoryList(Func<XElement, bool> filter)
        {
            return DirEntries().Where(filter).Select(d => new KeyValuePair<string, string>((string)d.Element("username"), (string)d.Element("display"))).ToList();
        }

        private string Display(string username)
        {
            return (string)DirEntries().FirstOrDefault(d => (string)d.Element("username") == username)?.Element("display");
        }

        private static string Feature(XElement dir) => (string)dir.Element("feature");

        private static string LeafText(XElement leaf)
        {
            return leaf.Value == "true" ? "True" : leaf.Value == "false" ? "False" : leaf.Value;
        }

        /// <summary>
        /// The SOP path of a node: list entries carry their key as predicate, so
        /// endpoint[username='013010'] and line[kid='ln1'].
        /// </summary>
        private static string PathOf(XElement node)
        {
            var steps = new List<string>();
            for (var n = node; n.Parent != null; n = n.Parent)
            {
                var key = n.Name.LocalName == "config" ? null : ListKeys.Select(k => n.Element(k)).FirstOrDefault(k => k != null && !k.HasElements);
                steps.Insert(0, key == null ? n.Name.LocalName : $"{n.Name.LocalName}[{key.Name.LocalName}='{key.Value}']");
            }
            return "/" + string.Join("/", steps);
        }
    }
}
