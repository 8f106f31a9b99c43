/*
 * Runs the Lua scripts copied to the test output folder through the classes that load them: a
 * filter checker, an alarm sequence simulator and a licence parser. Each test calls TestSequence
 * or ParseLicense and checks both the boolean result and the text it hands back. The licence test
 * moves the working directory to the output folder for its run and restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using PAConfigData;
using Xunit;

namespace PAConfig.Tests.Data
{
    /// <summary>The Lua scripts shipped beside the binaries, through the classes that load them.</summary>
    public class LuaScriptTests
    {
        /// <summary>
        /// Resolves a script name against the application base directory, so finding the script
        /// doesn't depend on the current working directory.
        /// </summary>
        private static string Script(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        [Fact]
        public void FilterCheckAcceptsAFilterAndRejectsBrokenOnes()
        {
            using (var filter = new ZapFaultIndicationFilter(Script("fault_indication_script.lua")))
            {
                // When a filter compiles and runs, TestSequence returns true and puts the
                // evaluated result as text in output. Here the first filter comes out "false" and
                // the second "true".
                Assert.True(filter.TestSequence("(endpoint == '12' or endpoint:find('^flow%d+')) \n and (level == 'high') \n and (affected['Zone1'])", out var output));
                Assert.Equal("false", output);
                Assert.True(filter.TestSequence("msgdata.mains_fail or (ack_state == 'unacknowledged')", out output));
                Assert.Equal("true", output);

                // A syntax error and a call to a method the string doesn't have both make
                // TestSequence return false, with the Lua error text in output.
                Assert.False(filter.TestSequence("level == ", out output));
                Assert.Contains("unexpected symbol", output);
                Assert.False(filter.TestSequence("endpoint:nosuch()", out output));
                Assert.Contains("nosuch", output);
            }
        }

        [Fact]
        public void AlarmSequenceSimulationListsStepsOrGivesTheError()
        {
            using (var simulator = new ZapAlarmSeqSim(Script("alarm_seq_sim.lua")))
            {
                // The loop runs twice, giving two tones and two pauses: 4 steps and 2 × (500 +
                // 250) = 1500 ms. With the summary line, the output has 5 lines.
                Assert.True(simulator.TestSequence("for i = 1, 2 do tone(800, 500) pause(250) end", out var output));
                Assert.Equal(5, output.Split('\n').Length);
                Assert.EndsWith("total 1500 ms in 4 steps", output);

                // Each failing script has its output name the problem: a tone without a duration,
                // a frequency of 5, and an endless loop that the simulator stops as too long.
                Assert.False(simulator.TestSequence("tone(800)", out output));
                Assert.Contains("duration", output);
                Assert.False(simulator.TestSequence("tone(5, 100)", out output));
                Assert.Contains("frequency", output);
                Assert.False(simulator.TestSequence("while true do end", out output));
                Assert.Contains("too long", output);
            }
        }

        [Fact]
        public void LicenceParserSplitsJsonAndSignature()
        {
            // The 64 signature bytes come from i * 7, cut to a byte. The second licence line is
            // base64 of two ASCII letters, eight more bytes, then those 64 bytes.
            var signature = Enumerable.Range(0, 64).Select(i => (byte)(i * 7)).ToArray();
            var signatureLine = Convert.ToBase64String(new byte[] { (byte)'E', (byte)'d', 1, 2, 3, 4, 5, 6, 7, 8 }.Concat(signature).ToArray());
            const string json = "{\"version\":\"1\",\"feature\":{\"sip\":2}}\n";

            var cwd = Directory.GetCurrentDirectory();
            // ParseLicense runs with the output folder as the working directory. The finally block
            // restores the old one, so later tests see it unchanged.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                using (var parser = new VsLicenseParser())
                {
                    // tokens[0] is the JSON after the signature line. tokens[1] is the base64 of
                    // the 64 signature bytes alone, without the 10-byte prefix.
                    var tokens = parser.ParseLicense("untrusted comment: signed licence\n" + signatureLine + "\n" + json);
                    Assert.Equal(json, tokens[0]);
                    Assert.Equal(Convert.ToBase64String(signature), tokens[1]);

                    // A text with no comment line and no signature line gives a null first token.
                    tokens = parser.ParseLicense(json);
                    Assert.Null(tokens[0]);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }
    }
}
