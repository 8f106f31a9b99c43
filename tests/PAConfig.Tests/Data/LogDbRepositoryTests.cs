using System;
using System.IO;
using System.Linq;
using PAConfigData;
using PAConfigData.LogEntities;
using Xunit;

namespace PAConfig.Tests.Data
{
    public class LogDbRepositoryTests
    {
        [Fact]
        public void CallsAndFaultsAreKeptReadAndCleared()
        {
            // A fresh folder for each run, so databases from earlier runs never add to the counts
            // or the order checked below.
            var project = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(project);
            // Only the project folder is created here; the Log folder under it is not.
            var dir = project + "\\Log";
            try
            {
                using (var repository = new LogDbRepository(dir))
                {
                    repository.AddCallLog(new CallLog { SystemId = "A", CallId = "c1", Priority = 5, StartTime = 100, DestinationList = "z1,z2" });
                    repository.AddCallLog(new CallLog { SystemId = "A", CallId = "c2", StartTime = 200, DestinationList = "z1" });
                    repository.AddFaultLog(new FaultLog { SystemId = "B", FaultId = "f1", ErrorType = "Fault", TimeStamp = 300, AckTimeStamp = null });
                    Assert.True(repository.SaveAll());
                    // A second SaveAll with nothing new added returns false, so the result tells
                    // whether anything was written.
                    Assert.False(repository.SaveAll());
                }

                // A second repository on the same folder shows the entries reached storage and
                // were not only held in memory.
                using (var repository = new LogDbRepository(dir))
                {
                    var calls = repository.GetAllCallLogs();
                    // Calls come back latest start time first: c2 (200) before c1 (100).
                    Assert.Equal(new[] { "c2", "c1" }, calls.Select(c => c.CallId));
                    Assert.Equal(5, calls[1].Priority);
                    Assert.Equal("z1,z2", calls[1].DestinationList);
                    var fault = Assert.Single(repository.GetAllFaultLogs());
                    Assert.Equal(300, fault.TimeStamp);
                    Assert.Null(fault.AckTimeStamp);

                    // Each clear returns the number of rows it removed.
                    Assert.Equal(2, repository.ClearCallLog());
                    Assert.Empty(repository.GetAllCallLogs());
                    Assert.Equal(1, repository.ClearFaultLog());
                    Assert.Empty(repository.GetAllFaultLogs());
                }
            }
            finally
            {
                Directory.Delete(project, true);
            }
        }
    }
}
