/*
 * Checks that MeditData with MERGE_CONFIG changes every node that a path without a key predicate
 * selects, here the audio mode of two endpoints. With SetAutoSave set, the change reaches the
 * database file, as a fresh LoadLocalDataBase reads it back.
 */
using System.IO;
using PAConfigData;
using PAConfigData.Enums;
using Xunit;

namespace PAConfig.Tests.Model
{
    public class ZapRepositoryMultiEditTests
    {
        [Fact]
        public void MeditData_EditsEveryNodeThePathSelects_AndSaves()
        {
            var folder = ModelTestSetup.NewFolder();
            var endpoint = "<endpoint><username>{0}</username><config><audio><mode>Voice</mode></audio></config></endpoint>";
            File.WriteAllText(Path.Combine(folder, "config.data.zdb"),
                "<data><config_endpoints><endpoints>" + string.Format(endpoint, "013010") + string.Format(endpoint, "012010") + "</endpoints></config_endpoints></data>");
            var zap = new ZapRepository("zap_adaptor.lua");
            zap.SetDataBasePath(folder, "config.data.zdb");
            zap.LoadLocalDataBase();
            // SetAutoSave is called without a path here. The reload below shows the edits went to
            // config.data.zdb itself.
            zap.SetAutoSave();

            Assert.True((bool)zap.MeditData("/config_endpoints/endpoints/endpoint/config/audio/mode", ZapOperation.MERGE_CONFIG, "<mode>HD-Audio</mode>"));

            // Reloads from disk, so the read shows what was saved, not what is in memory.
            zap.LoadLocalDataBase();
            Assert.Equal(new object[] { "HD-Audio", "HD-Audio" }, zap.GetData("/config_endpoints/endpoints/endpoint/config/audio/mode"));
        }
    }
}
