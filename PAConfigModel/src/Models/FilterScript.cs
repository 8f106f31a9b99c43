/*
 * Converts between Lua filter expressions for alarms and states and a set of editable filter
 * lists. The constructor parses a given script into those lists with regular expressions, and
 * ConstructFilter goes the other way, building a script from them. Within a criterion group,
 * values are joined with "or"; non-empty groups are parenthesised and joined with "and". Setting
 * Script checks non-empty text by running it through a ZapFaultIndicationFilter. That filter is
 * created on first use and released in Dispose.
 */
namespace PAConfigModel.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using PAConfigData;

    /// <summary>
    /// Simplifies the process of creating filtering scripts for alarms and states.
    /// </summary>
    public class FilterScript : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The script if it is manually written without the GUI panel.
        /// </summary>
        private string script;
        /// <summary>
        /// Created on the first IsScriptValid call and reused by later calls; released and set to
        /// null in Dispose(bool).
        /// </summary>
        private ZapFaultIndicationFilter filterTest;
        /// <summary>
        /// Set once disposal has run, so repeated Dispose calls do nothing further.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterScript"/> class.
        /// </summary>
        /// <param name="script">The lua script if it is pre-written.</param>
        public FilterScript(string script)
        {
            // Assigns the backing field rather than the Script property, so construction neither
            // raises PropertyChanged nor validates the text.
            this.script = script;
            // For a null or empty script the filter lists and FilterState are left unassigned
            // (null), so ConstructFilter then treats every group as empty.
            this.SetPropertiesFromFilter();
        }

        /// <summary>
        /// Gets or sets the lua script.
        /// </summary>
        /// <exception cref="ValidationException">When the lua script cannot be executed. Not sending a request for empty string.</exception>
        public string Script
        {
            get
            {
                return this.script;
            }

            set
            {
                // The value is stored and PropertyChanged is raised before validation, so text
                // that fails the check remains in Script when the exception is thrown.
                this.script = value;
                this.OnPropertyChanged("Script");

                // An empty string clears the filter without running a test sequence.
                if (this.script.Length > 0)
                {
                    string error;

                    // The error text returned by the test is not passed on; the exception carries
                    // only a fixed message.
                    if (!this.IsScriptValid(out error))
                    {
                        throw new ValidationException("Invalid Filter Script");
                    }
                }
            }
        }

        public List<string> FilterZonesAndLines { get; set; }

        public List<string> FilterEndpoints { get; set; }

        public List<string> FilterLevels { get; set; }

        /// <summary>
        /// Holds one state name. ConstructFilter compares it with SrcState.Acked to choose between
        /// ack_state and src_state.
        /// </summary>
        public string FilterState { get; set; }

        public List<string> FilterSystemMessages { get; set; }

        /// <summary>
        /// Occurs when a property of FilterScript is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructs a filter automatically based on the current properties.
        /// </summary>
        public void ConstructFilter()
        {
            // Groups are appended in a fixed order: endpoints, zones and lines, levels, state,
            // then system messages. For example, FilterEndpoints {"12"} and FilterLevels
            // {"Fault","Warning"} give "(endpoint == '12') \n and (level == 'Fault' or level ==
            // 'Warning')".
            StringBuilder outputString = new StringBuilder();

            string endpoints = this.ConstructEndpoints();
            string affected = this.ConstructAffected();
            string levels = this.ConstructLevels();
            string systemMessages = this.ConstructMessages();

            if (!string.IsNullOrEmpty(endpoints))
            {
                outputString.Append("(" + endpoints + ")");
            }

            if (!string.IsNullOrEmpty(affected))
            {
                // The " \n and " separator is added only once something is already in the output,
                // so an empty first group leaves no leading "and".
                if (outputString.Length < 1)
                {
                    outputString.Append("(" + affected + ")");
                }
                else
                {
                    outputString.Append(" \n and (" + affected + ")");
                }
            }

            if (!string.IsNullOrEmpty(levels))
            {
                if (outputString.Length < 1)
                {
                    outputString.Append("(" + levels + ")");
                }
                else
                {
                    outputString.Append(" \n and (" + levels + ")");
                }
            }

            if (!string.IsNullOrEmpty(this.FilterState))
            {
                // The state term follows the same separator rule as the other groups, but it is
                // built inline because it is a single value.
                string andOption = outputString.Length > 0 ? " \n and " : string.Empty;
                string condition;

                // The comparison uses the enum name. Acked is written as an ack_state test and any
                // other name as a src_state test, which mirrors the lookup order in
                // SetPropertiesFromFilter.
                if (this.FilterState == PAConfigData.Enums.SrcState.Acked.ToString())
                {
                    condition = "ack_state";
                }
                else
                {
                    condition = "src_state";
                }

                outputString.Append(andOption + "(" + condition + " == '" + this.FilterState + "')");
            }

            if (!string.IsNullOrEmpty(systemMessages))
            {
                if (outputString.Length < 1)
                {
                    outputString.Append("(" + systemMessages + ")");
                }
                else
                {
                    outputString.Append(" \n and (" + systemMessages + ")");
                }
            }

            // Writes the field directly, so neither PropertyChanged nor validation happens here.
            // If every group is empty, the script becomes an empty string.
            this.script = outputString.ToString();
        }

        /// <summary>
        /// Triggers the change event after the property is set.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // Checks for null first, because invoking the event with no subscribers would throw.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string ConstructEndpoints()
        {
            // Both plain values and values starting with "^" go through ConstructGeneric, which
            // chooses between equality and pattern search.
            return FilterScript.ConstructGeneric(this.FilterEndpoints, "endpoint");
        }

        private string ConstructAffected()
        {
            StringBuilder outputString = new StringBuilder();

            // Zone and line names become affected['name'] table lookups joined with "or". Null or
            // empty entries are skipped, so {"Z1","","L2"} gives "affected['Z1'] or
            // affected['L2']".
            if (this.FilterZonesAndLines != null && this.FilterZonesAndLines.Count > 0)
            {
                if (this.FilterZonesAndLines.Count == 1 && !string.IsNullOrEmpty(this.FilterZonesAndLines[0]))
                {
                    outputString.Append("affected['" + this.FilterZonesAndLines[0] + "']");
                }
                else
                {
                    foreach (string entry in this.FilterZonesAndLines)
                    {
                        if (!string.IsNullOrEmpty(entry))
                        {
                            if (outputString.Length == 0)
                            {
                                outputString.Append("affected['" + entry + "']");
                            }
                            else
                            {
                                outputString.Append(" or affected['" + entry + "']");
                            }
                        }
                    }
                }
            }

            return outputString.ToString();
        }

        private string ConstructLevels()
        {
            return FilterScript.ConstructGeneric(this.FilterLevels, "level");
        }

        private string ConstructMessages()
        {
            StringBuilder outputString = new StringBuilder();

            // Each message name becomes a msgdata field test. For example, {"A","B"} gives
            // "msgdata.A or msgdata.B", and a null or empty list gives an empty string.
            if (this.FilterSystemMessages != null && this.FilterSystemMessages.Count > 0)
            {
                if (this.FilterSystemMessages.Count == 1 && !string.IsNullOrEmpty(this.FilterSystemMessages[0]))
                {
                    outputString.Append("msgdata." + this.FilterSystemMessages[0]);
                }
                else
                {
                    foreach (string entry in this.FilterSystemMessages)
                    {
                        if (!string.IsNullOrEmpty(entry))
                        {
                            if (outputString.Length == 0)
                            {
                                outputString.Append("msgdata." + entry);
                            }
                            else
                            {
                                outputString.Append(" or msgdata." + entry);
                            }
                        }
                    }
                }
            }

            return outputString.ToString();
        }

        /// <summary>
        /// Shared by the endpoint and level groups. A null or empty list returns an empty string,
        /// and empty entries are skipped. The first kept entry uses ConstructRegularCondition and
        /// later ones use ConstructOrCondition, so "or" only appears between terms. For example,
        /// {"", "^flow%d+", "7"} with "endpoint" gives "endpoint:find('^flow%d+') or endpoint ==
        /// '7'".
        /// </summary>
        private static string ConstructGeneric(List<string> list, string parameterName)
        {
            StringBuilder outputString = new StringBuilder();

            if (list != null && list.Count > 0)
            {
                if (list.Count == 1 && !string.IsNullOrEmpty(list[0]))
                {
                    outputString.Append(ConstructRegularCondition(parameterName, list[0]));
                }
                else
                {
                    foreach (string entry in list)
                    {
                        if (!string.IsNullOrEmpty(entry))
                        {
                            if (outputString.Length == 0)
                            {
                                outputString.Append(ConstructRegularCondition(parameterName, entry));
                            }
                            else
                            {
                                outputString.Append(ConstructOrCondition(parameterName, entry));
                            }
                        }
                    }
                }
            }

            return outputString.ToString();
        }

        /// <summary>
        /// Creates an equal condition as the first option to an or condition, or the only condition in the terms.
        /// </summary>
        /// <param name="parameter">The script parameter to attack the value to (endpoint, level).</param>
        /// <param name="username">The username string to use.</param>
        /// <returns>Returns the condition according to the syntax conventions.</returns>
        private static string ConstructRegularCondition(string parameter, string username)
        {
            // A leading "^" marks the value as a Lua pattern anchored at the start, so it is
            // tested with the string find method rather than by equality. The value is inserted as
            // is.
            if (username.StartsWith("^"))
            {
                return string.Format("{0}:find('{1}')", parameter, username);
            }
            else
            {
                return string.Format("{0} == '{1}'", parameter, username);
            }
        }

        /// <summary>
        /// Creates an equal condition as the second option to an or condition.
        /// </summary>
        /// <param name="parameter">The script parameter to attack the value to (endpoint, level).</param>
        /// <param name="username">The username string to use.</param>
        /// <returns>Returns the condition according to the syntax conventions.</returns>
        private static string ConstructOrCondition(string parameter, string username)
        {
            // Follows the same pattern-or-equality rule as ConstructRegularCondition, with a
            // leading " or " so the term can follow an earlier one.
            if (username.StartsWith("^"))
            {
                return string.Format(" or {0}:find('{1}')", parameter, username);
            }
            else
            {
                return string.Format(" or {0} == '{1}'", parameter, username);
            }
        }

        /// <summary>
        /// Reverses ConstructFilter, but only recognises terms in the exact shapes that method
        /// writes. For a null or empty script, no property is touched.
        /// </summary>
        private void SetPropertiesFromFilter()
        {
            if (!string.IsNullOrEmpty(this.script))
            {
                this.FilterEndpoints = new List<string>();
                // Equality terms are recovered only for values made of digits, or "extdev" or
                // "flow" followed by digits. Other endpoint values remain in the script but are
                // not listed.
                foreach (Match match in Regex.Matches(this.script, "endpoint == '(\\d+|extdev\\d+|flow\\d+)'"))
                {
                    this.FilterEndpoints.Add(match.Groups[1].Value);
                }

                // Only three literal find patterns are recovered. They are added after all
                // equality matches, so the order in FilterEndpoints can differ from the order in
                // the script.
                foreach (Match match in Regex.Matches(this.script, "endpoint:find\\('(\\^extdev%d\\+|\\^flow%d\\+|\\^0\\[1-2\\]\\d%d\\+)'\\)"))
                {
                    this.FilterEndpoints.Add(match.Groups[1].Value);
                }

                this.FilterZonesAndLines = new List<string>();
                // \w+ captures letters, digits and underscores only, so a name containing other
                // characters is not read back.
                foreach (Match match in Regex.Matches(this.script, "affected\\['(\\w+)'\\]"))
                {
                    this.FilterZonesAndLines.Add(match.Groups[1].Value);
                }

                this.FilterLevels = new List<string>();
                foreach (Match match in Regex.Matches(this.script, "level == '(\\w+)'"))
                {
                    this.FilterLevels.Add(match.Groups[1].Value);
                }

                this.FilterState = string.Empty;
                // Only the first match counts, and a src_state term takes precedence over an
                // ack_state term. If neither is present, FilterState stays an empty string rather
                // than null.
                Match matchSrcState = Regex.Match(this.script, "src_state == '(\\w+)'");

                if (matchSrcState.Success)
                {
                    this.FilterState = matchSrcState.Groups[1].Value;
                }
                else
                {
                    matchSrcState = Regex.Match(this.script, "ack_state == '(\\w+)'");

                    if (matchSrcState.Success)
                    {
                        this.FilterState = matchSrcState.Groups[1].Value;
                    }
                }

                this.FilterSystemMessages = new List<string>();
                // Matches msgdata.name anywhere in the script, including inside other terms.
                foreach (Match match in Regex.Matches(this.script, "msgdata\\.(\\w+)"))
                {
                    this.FilterSystemMessages.Add(match.Groups[1].Value);
                }
            }
        }

        /// <summary>
        /// Determines whether the lua script is valid or invalid by trying to execute a sample alarm.
        /// </summary>
        /// <param name="outputString">Returns a string in case of an error.</param>
        /// <returns>Returns true if the script was matched successfully, false otherwise.</returns>
        public bool IsScriptValid(out string outputString)
        {
            // The Lua file path is taken from the current working directory when the filter is
            // first created. Later changes to the working directory do not affect the cached
            // instance.
            if (this.filterTest == null)
            {
                string path = Path.Combine(Directory.GetCurrentDirectory(), "fault_indication_script.lua");
                this.filterTest = new ZapFaultIndicationFilter(path);
            }

            // Tests the stored script text. Both the result and the error text come straight from
            // TestSequence.
            return this.filterTest.TestSequence(this.Script, out outputString);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The managed resources have already been released by Dispose(true), so finalization
            // is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // The test filter is released only on the explicit Dispose path, where disposing
                // is true.
                if (this.filterTest != null)
                {
                    this.filterTest.Dispose();
                    this.filterTest = null;
                }
            }

            this.disposed = true;
        }
    }
}
