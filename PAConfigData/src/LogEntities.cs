/*
 * Defines two entity classes, a call row and a fault row, each keyed by an integer Id and
 * otherwise holding strings and optional times.
 */
using System.ComponentModel.DataAnnotations;

// Rows of the log database (LogDbModel.cs), with the fields DashboardViewModel writes and reads.
// Times are unix seconds.
namespace PAConfigData.LogEntities
{
    public class CallLog
    {
        /// <summary>
        /// With [Key] on an int, EF treats Id as the primary key and by its conventions has the
        /// database generate it.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public string SystemId { get; set; }
        public string CallId { get; set; }
        public string Initiator { get; set; }
        public string Source { get; set; }
        public int Priority { get; set; }
        public string CallType { get; set; }
        public string CallState { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Nullable, so a call can be stored without a start time.
        /// </summary>
        public long? StartTime { get; set; }
        public string DestinationList { get; set; }
    }

    public class FaultLog
    {
        [Key]
        public int Id { get; set; }
        public string SystemId { get; set; }
        public string FaultId { get; set; }
        public string ErrorType { get; set; }
        public string AffectedList { get; set; }
        public string Message { get; set; }
        public string SourceEndpoint { get; set; }
        public string SourceState { get; set; }
        public string Level { get; set; }
        public string CustomText { get; set; }
        public string AckState { get; set; }
        /// <summary>
        /// Both times are nullable, so a fault row can lack either one.
        /// </summary>
        public long? TimeStamp { get; set; }
        public long? AckTimeStamp { get; set; }
    }
}
