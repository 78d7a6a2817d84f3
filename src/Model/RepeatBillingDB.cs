/*
 * Exposes the repeat-billing database to Entity Framework 6, with one DbSet per table covering
 * templates, posted invoices, price updates, reports, configuration and application locks. A
 * caller creates the context from either the configured connection string or one it supplies. The
 * model is taken from existing mapping metadata and is not built from the entity classes.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.ComponentModel.DataAnnotations.Schema;
using SOLVOVIO.Model;

namespace SOLVOVIO.Model
{
    public class RepeatBillingDB : DbContext
    {
        /// <summary>
        /// Resolves the connection string entry named RepeatBillingDB from the application
        /// configuration, and Entity Framework throws if that entry is absent.
        /// </summary>
        public RepeatBillingDB()
            : base("name=RepeatBillingDB")
        { }

        public RepeatBillingDB(string connectionString) : base(connectionString)
        { }

        /// <summary>
        /// The model must come from mapping metadata in the connection string. A plain connection
        /// string makes Entity Framework reach this override and fail, rather than inferring a
        /// schema from these classes.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder) { throw new UnintentionalCodeFirstException(); }

        public DbSet<Criterion> Criteria { get; set; }
        public DbSet<Frequency> Frequencies { get; set; }
        public DbSet<GroupTemp> GroupTemps { get; set; }
        public DbSet<HeldTxt> HeldTxts { get; set; }
        public DbSet<NoOfInv> NoOfInvs { get; set; }
        public DbSet<PaymentType> PaymentTypes { get; set; }
        public DbSet<PostedInvoiceDtl> PostedInvoiceDtls { get; set; }
        public DbSet<PostedInvoiceMst> PostedInvoiceMsts { get; set; }
        public DbSet<PriceUpdate> PriceUpdates { get; set; }
        public DbSet<PriceUpdateSelect> PriceUpdateSelects { get; set; }
        public DbSet<ReportDefCriteria> ReportDefCriterias { get; set; }
        public DbSet<Report> Reports { get; set; }
        public DbSet<ReportsOld> ReportsOlds { get; set; }
        public DbSet<RepSetup> RepSetups { get; set; }
        public DbSet<SysConfig> SysConfigs { get; set; }
        public DbSet<TemplateDtl> TemplateDtls { get; set; }
        public DbSet<TemplateMst> TemplateMsts { get; set; }
        public DbSet<Version> Versions { get; set; }
        public DbSet<AppLock> AppLocks { get; set; }
        public DbSet<TemplateAuditTrail> TemplateAuditTrails { get; set; }
        public DbSet<PriceUpdatePercentage> PriceUpdatePercentages { get; set; }
        public DbSet<PriceUpdatePercentageHistory> PriceUpdatePercentageHistorys { get; set; }
        public DbSet<CustomerPriceUpdateType> CustomerPriceUpdateTypes { get; set; }
        public DbSet<TemplateImport> TemplateImports { get; set; }
        public DbSet<Module> Modules { get; set; }
    }
}
