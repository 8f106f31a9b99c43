/*
 * Stores call and fault log records in an SQLite database file through Entity Framework 6.
 * LogDbRepository creates a connection from the SQLite EF6 provider factory, hands it to
 * LogContext to own, and forces initialization so the tables exist before any query. Added records
 * are only staged in the context until SaveAll writes them. The clear methods run SQL DELETE
 * statements directly against the database instead of going through change tracking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Linq;
using PAConfigData.Enums;
using PAConfigData.LogEntities;
using PACommon;
using SQLite.CodeFirst;

namespace PAConfigData
{
    #region LogDB Context
    public class LogContext : DbContext
    {
        public LogContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
        }

        public DbSet<CallLog> CallLogs { get; set; }
        public DbSet<FaultLog> FaultLogs { get; set; }

        protected override void OnModelCreating(DbModelBuilder builder)
        {
            base.OnModelCreating(builder);
            // When the database file has no schema yet, this initializer builds the CallLogs and
            // FaultLogs tables from the model.
            var sqliteConnectionInitializer = new SqliteCreateDatabaseIfNotExists<LogContext >(builder);
            Database.SetInitializer(sqliteConnectionInitializer);
        }

    }

    #endregion LogDB Context

    public class LogDbRepository : IDisposable
    {
        private readonly LogContext _ctx;

        public LogDbRepository(string logDbPath)
        {
            // A new project has no Log folder yet: it is made here when missing.
            Directory.CreateDirectory(logDbPath);
            var connection = DbProviderFactories
                .GetFactory("System.Data.SQLite.EF6")
                .CreateConnection();
            // Only the folder comes from the caller and the file name is fixed, so every
            // repository opened on the same folder shares one database file.
            connection.ConnectionString = $"Data Source={logDbPath}\\emt.log.db";

            // Passing true gives ownership of the connection to the context, so disposing the
            // context also closes the connection.
            _ctx = new LogContext(connection, true);
            // Passing true runs the initializer now rather than on the first query, so a missing
            // schema is created when the repository is constructed.
            _ctx.Database.Initialize(true);
        }


        public void Dispose()
        {
            _ctx.Dispose();
            GC.SuppressFinalize(this);
        }


        public List<CallLog> GetAllCallLogs()
        {
            return _ctx.CallLogs.OrderByDescending(t => t.StartTime).ToList();
        }

        public List<FaultLog> GetAllFaultLogs()
        {
            return _ctx.FaultLogs.OrderByDescending(t => t.TimeStamp).ToList();
        }

        public void AddCallLog(CallLog newLog)
        {
            _ctx.CallLogs.Add(newLog);
        }

        public void AddFaultLog(FaultLog newLog)
        {
            _ctx.FaultLogs.Add(newLog);
        }

        public bool SaveAll()
        {
            var result = false;
            // SaveChanges returns the number of entries it wrote, so this returns false when
            // nothing was staged since the last save.
            if (_ctx.SaveChanges() > 0)
            {
                result = true;
            }

            return result;
        }

        public int ClearCallLog()
        {
            // Returns the number of rows deleted; entities the context has already loaded or
            // staged are not touched by this statement.
            return _ctx.Database.ExecuteSqlCommand("DELETE FROM CallLogs");
        }

        public int ClearFaultLog()
        {
            return _ctx.Database.ExecuteSqlCommand("DELETE FROM FaultLogs");
        }

    }
}
