/*
 * EF6 context over the task tables. Its static constructor registers migration to the latest
 * schema, which runs when a context first initializes its database. The context connects through
 * the WCCDbContext connection name or a connection the caller supplies.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Common;
using TTTaskStore.Migrations;

namespace TTTaskStore.Models
{
    //===========================================
    //EF context object
    //===========================================
    public class TTTaskDbContext : DbContext
    {
        static TTTaskDbContext()
        {
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<TTTaskDbContext, Migrations.Configuration>());
        }

        public DbSet<TTTask> TaskSet{get;set;}

        public DbSet<TTTaskItem> TaskItemSet {get;set;}

        public DbSet<TTTaskReport> TaskReportSet {get;set;}

        public DbSet<TTTaskSummary> TaskSummarySet {get;set;}

        public DbSet<TTTaskExecuteResult> TaskResultSet {get;set;}

        public TTTaskDbContext() : base("WCCDbContext")
        {
        }

        /// <summary>
        /// The context owns this connection, so disposing the context also disposes the connection.
        /// </summary>
        public TTTaskDbContext(DbConnection dbConn) : base(dbConn, contextOwnsConnection: true)
        {
        }
    }
}
