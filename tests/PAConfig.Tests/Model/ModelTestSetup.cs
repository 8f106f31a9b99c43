using System;
using System.IO;
using PACommon;

namespace PAConfig.Tests.Model
{
    /// <summary>
    /// Installs the templates that PAConfigModel ships (its Templates folder, copied beside the
    /// test binaries) where the program reads them, as its installer does, and makes the temp
    /// projects folders the tests work in.
    /// </summary>
    internal static class ModelTestSetup
    {
        private static readonly object Gate = new object();
        private static bool _installed;

        public static void InstallTemplates()
        {
            lock (Gate)
            {
                if (_installed) return;
                var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
                var target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion());
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    var dest = Path.Combine(target, file.Substring(source.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    File.Copy(file, dest, true);
                }
                _installed = true;
            }
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "pacfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A project folder as the program keeps it: config.xml and the database file.
        /// </summary>
        public static string WriteProject(string root, string name, string database = "<data><config/></data>")
        {
            var folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "config.xml"),
                "<Project><ProjectName>" + name + "</ProjectName><Comment/><Systems><System><Name>Configuration</Name>" +
                "<DataFile>config.data.zdb</DataFile><Comment/></System></Systems></Project>");
            File.WriteAllText(Path.Combine(folder, "config.data.zdb"), database);
            return folder;
        }
    }
}
