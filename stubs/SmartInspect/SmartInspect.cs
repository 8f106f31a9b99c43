// Replacement for Gurock SmartInspect: the members PAConfig calls. Writes each entry as a text line
// to the file named by a text(filename="...", append=..., maxsize=<KB>, indent=...) connection;
// other connections (tcp) are ignored.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Gurock.SmartInspect
{
    /// <summary>
    /// SmartInspect's Level also has a Control value above Fatal, which this enum lacks.
    /// </summary>
    public enum Level { Debug, Verbose, Message, Warning, Error, Fatal }

    public static class SiAuto
    {
        public static readonly SmartInspect Si = new SmartInspect();
        /// <summary>
        /// This session has no name or level of its own, unlike SiAuto.Main in SmartInspect, which
        /// is a session named Main.
        /// </summary>
        public static readonly Session Main = new Session(Si);
    }

    public class SmartInspect
    {
        private string _file, _connections;
        private bool _append = true, _indent;
        private long _maxSize;
        public Level Level { get; set; } = Level.Debug;
        public bool Enabled { get; set; }

        public string Connections
        {
            get => _connections;
            set
            {
                _connections = value;
                string Opt(string name) => Regex.Match(value ?? "", name + @"\s*=\s*""?([^"",)]*)").Groups[1].Value.Trim();
                var file = Opt(@"text\(\s*filename");
                _file = file == "" ? null : file.Replace('\\', Path.DirectorySeparatorChar);
                _append = Opt("append") != "false";
                _indent = Opt("indent") == "true";
                long.TryParse(Opt("maxsize"), out _maxSize);
            }
        }

        /// <summary>Reads key=value lines (connections, level, enabled); a missing file changes nothing.</summary>
        public void LoadConfiguration(string fileName)
        {
            if (!File.Exists(fileName)) return;
            foreach (var line in File.ReadAllLines(fileName))
            {
                var kv = line.Split(new[] { '=' }, 2);
                if (kv.Length < 2) continue;
                // Only these three keys are read; SmartInspect also takes others, such as appname
                // and defaultlevel, which are skipped here.
                var key = kv[0].Trim().ToLowerInvariant();
                if (key == "connections") Connections = kv[1].Trim();
                else if (key == "level" && Enum.TryParse(kv[1].Trim(), true, out Level l)) Level = l;
                else if (key == "enabled") Enabled = kv[1].Trim().ToLowerInvariant() == "true";
            }
        }

        internal void Write(Level level, int depth, string text)
        {
            if (!Enabled || level < Level || _file == null) return;
            lock (this)
            {
                // I/O and access failures are dropped silently here, where SmartInspect reports
                // such errors through its Error event.
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
                    var fi = new FileInfo(_file);
                    if (!_append || (_maxSize > 0 && fi.Exists && fi.Length > _maxSize * 1024))
                        File.Delete(_file);
                    _append = true;
                    File.AppendAllText(_file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {new string(' ', _indent ? depth * 2 : 0)}{text}{Environment.NewLine}");
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }

    public class Session
    {
        private readonly SmartInspect _si;
        [ThreadStatic] private static int _depth;
        internal Session(SmartInspect si) { _si = si; }

        private void Log(Level level, string text) => _si.Write(level, _depth, text);
        private static string Format(string fmt, object[] args) => args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
        private void Enter(Level level, string text) { Log(level, "Enter: " + text); _depth++; }
        private void Leave(Level level, string text) { if (_depth > 0) _depth--; Log(level, "Leave: " + text); }

        public void EnterMethod(string name) => Enter(Level.Debug, name);
        public void EnterMethod(object instance) => Enter(Level.Debug, instance?.GetType().Name);
        public void EnterMethod(Level level, string name) => Enter(level, name);
        public void EnterMethod(Level level, object instance, string name) => Enter(level, $"{instance?.GetType().Name}.{name}");
        public void EnterMethod(object instance, string name) => Enter(Level.Debug, $"{instance?.GetType().Name}.{name}");
        public void LeaveMethod(string name) => Leave(Level.Debug, name);
        public void LeaveMethod(object instance) => Leave(Level.Debug, instance?.GetType().Name);
        public void LeaveMethod(Level level, string name) => Leave(level, name);
        public void LeaveMethod(Level level, object instance, string name) => Leave(level, $"{instance?.GetType().Name}.{name}");
        public void LeaveMethod(object instance, string name) => Leave(Level.Debug, $"{instance?.GetType().Name}.{name}");
        public void EnterThread(string name) => Enter(Level.Debug, "Thread " + name);
        public void EnterThread(Level level, string name) => Enter(level, "Thread " + name);
        public void LeaveThread(string name) => Leave(Level.Debug, "Thread " + name);
        public void LeaveThread(Level level, string name) => Leave(level, "Thread " + name);
        public void EnterProcess(Level level, string name) => Enter(level, "Process " + name);
        public void LeaveProcess(Level level, string name) => Leave(level, "Process " + name);

        public void LogDebug(string fmt, params object[] args) => Log(Level.Debug, Format(fmt, args));
        public void LogVerbose(string fmt, params object[] args) => Log(Level.Verbose, Format(fmt, args));
        public void LogMessage(string fmt, params object[] args) => Log(Level.Message, Format(fmt, args));
        public void LogWarning(string fmt, params object[] args) => Log(Level.Warning, Format(fmt, args));
        public void LogError(string fmt, params object[] args) => Log(Level.Error, Format(fmt, args));
        public void LogException(Exception ex) => LogException(ex?.Message, ex);
        public void LogException(string title, Exception ex) => Log(Level.Error, $"{title}: {ex}");

        public void LogValue(string name, object value) => LogValue(Level.Debug, name, value);
        public void LogValue(Level level, string name, object value) => Log(level, $"{name} = {value}");
        public void LogBool(string name, bool value) => LogValue(Level.Debug, name, value);
        public void LogBool(Level level, string name, bool value) => LogValue(level, name, value);
        public void LogInt(string name, int value) => LogValue(Level.Debug, name, value);
        public void LogInt(Level level, string name, int value) => LogValue(level, name, value);
        public void LogDouble(string name, double value) => LogValue(Level.Debug, name, value);
        public void LogDouble(Level level, string name, double value) => LogValue(level, name, value);
        public void LogString(string name, string value) => LogValue(Level.Debug, name, value);
        public void LogString(Level level, string name, string value) => LogValue(level, name, value);
        public void LogText(string title, string text) => LogText(Level.Debug, title, text);
        public void LogText(Level level, string title, string text) => Log(level, title + Environment.NewLine + text);
        public void LogObject(string title, object instance) => LogObject(Level.Debug, title, instance);
        /// <summary>
        /// Only the object's ToString text is logged here, while SmartInspect's LogObject lists the
        /// instance's fields and properties.
        /// </summary>
        public void LogObject(Level level, string title, object instance) => LogValue(level, title, instance);
    }
}
