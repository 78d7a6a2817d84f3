/*
 * Builds Entity Framework connection strings for either a SQL Server Compact file or a SQL Server
 * Express instance from application settings, opens contexts with them, and probes connectivity,
 * schema version, lock timestamps and server time. GetServerType picks the backend,
 * GetConnectionString turns it into an entity connection string, and GetDb wraps that in a new
 * RepeatBillingDB, so every other method reaches the database through a fresh context built from
 * the current settings. CreateDb creates or recreates the schema, then seeds version, frequency,
 * held-reason, payment type and report rows and adds an index, with each seeding step on its own
 * context. Failures are mostly logged through NLog and shown in a message box rather than thrown,
 * and false, zero or the local time is returned instead.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using NLog;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace SOLVOVIO.Model
{
    // ReSharper disable once InconsistentNaming
    internal class DbHelper
    {
        /// <summary>
        /// Shared class logger. Several methods instead fetch a local logger with
        /// GetCurrentClassLogger, which yields a logger for the same class name.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Schema version pair. InsertVersion writes it into the single Versions row and
        /// CheckDbVersion compares against it, so changing either constant makes every database
        /// created under the old pair fail the version check until its row is updated.
        /// </summary>
        public const short DbVersionMajor = 1;
        public const short DbVersionMinor = 0;

        /// <summary>
        /// Ensures the specified length is not exceeded.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="commentLength">Length of the comment.</param>
        /// <returns></returns>
        public static string TrimComment(string comment, int commentLength = 60)
        {
            // Cuts an over-long comment to its first commentLength characters and returns null,
            // empty or short strings unchanged. For example, "Monthly rent" with a limit of 7
            // becomes "Monthly", while a 60-character string at the default limit stays whole. A
            // negative limit reaches Remove for any non-empty string and throws there.
            return (!String.IsNullOrEmpty(comment)) && comment.Length > commentLength 
                ? comment.Remove(commentLength) 
                : comment;
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <returns></returns>
        public static RepeatBillingDB GetDb()
        {
            // Builds a new context from the connection string derived from the current settings on
            // every call, so a settings change takes effect on the next call. The caller owns the
            // returned context and must dispose it.
            return new RepeatBillingDB(GetConnectionString());
        }

        /// <summary>
        /// Opens the connection of a throwaway context to prove the configured database is
        /// reachable, and returns false when opening throws. The exception is always logged; silent
        /// suppresses only the message box.
        /// </summary>
        public static bool CheckDbConnection(bool silent = false)
        {
            // Starts true and is cleared only in the catch, so any open that does not throw
            // reports success.
            bool bResult = true;
            Logger moduleLogger = LogManager.GetCurrentClassLogger();
            int? cTimeout;
            
            using (RepeatBillingDB context = GetDb())
            {
                ObjectContext objectContext = ((IObjectContextAdapter) context).ObjectContext;
                // The previous timeout is saved so the finally block can put it back whatever the
                // outcome of the open.
                cTimeout = objectContext.CommandTimeout;
                objectContext.CommandTimeout = 5; //5sec timeout
                
                try
                {
                    // Opening explicitly makes connection failures surface here as an exception.
                    // The connection then stays open until the using block disposes the context.
                    context.Database.Connection.Open();
                }
                catch (Exception ex)
                {
                    moduleLogger.ErrorException(ex.Message, ex);
                    if (!silent)
                        MessageBox.Show(ex.Message, "Repeat Billing Database Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    bResult = false;
                }
                finally
                {
                    objectContext.CommandTimeout = cTimeout;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Returns true only when the Versions table holds exactly one row whose Major and Minor
        /// equal the constants above. A missing table, zero rows or more than one row make Single
        /// throw, which is logged and leaves the result false. For example, a row of 1.0 passes,
        /// while 1.1 or 2.0 returns false without any message.
        /// </summary>
        public static bool CheckDbVersion()
        {
            bool bResult = false;
            Logger moduleLogger = LogManager.GetCurrentClassLogger();
            
            using (RepeatBillingDB context = GetDb())
            {
                try
                {
                    Model.Version version = context.Versions.Single();
                    if (version == null)
                        return false;
                    if (version.Major == DbVersionMajor && version.Minor == DbVersionMinor)
                        bResult = true;
                }
                catch (Exception ex)
                {                    
                    moduleLogger.ErrorException(ex.Message, ex);
                }
            }
            return bResult;
        }
                
        /// <summary>
        /// Get the control time for the latest set max row based timestamp
        /// </summary>
        /// <returns></returns>
        public static ulong GetLatestControlTime()
        {
            // Asks for the largest Timestamp over all AppLocks rows and returns it as an unsigned
            // number. It returns 0 when there are no rows, or when the query fails, in which case
            // a warning box is shown and the error is logged.
            try
            {
                Debug.Assert(false, "Don't use this function");
                RepeatBillingDB context = GetDb();
                byte[] rowId = context.AppLocks.Max(appLock => appLock.Timestamp);
                // Timestamp bytes come most significant byte first, so they are reversed before
                // BitConverter reads them on a little-endian machine. For example, 00 00 00 00 00
                // 00 07 D1 becomes D1 07 00 00 00 00 00 00 and reads as 0x07D1, that is 2001.
                ulong latest = rowId == null ? 0 : BitConverter.ToUInt64(rowId.Reverse().ToArray(), 0);
                return latest;
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem contacting the database. \r\n" + ex.Message, "Database issue", MessageBoxButton.OK, MessageBoxImage.Warning);
                Logger.ErrorException("Problem in GetLatestControlTime", ex);
            }
            return 0;
        }

        /// <summary>
        /// Get the control time for the latest set max row based timestamp
        /// </summary>
        /// <returns></returns>
        public static ulong GetLatestLockTime(LockEntity lockEntity, int entityId)
        {
            // Returns the highest Timestamp among AppLocks rows for one entity, identified by the
            // enum's name plus its numeric id, as an unsigned number. A result of 0 means either
            // that no row matched or that the query failed after a warning box and log entry.
            try
            {
                RepeatBillingDB backingContext = GetDb();
                // The enum is matched through its name string because LockEntity is compared with
                // a string. Renaming an enum member stops it matching rows written under the old
                // name.
                var lockName = lockEntity.ToString();
                // Filtering comes before Max so the maximum is taken only over this entity's rows.
                // With no matching rows Max yields null, which the next line maps to 0.
                byte[] rowId = backingContext.AppLocks.Where(
                        appLock => (appLock.LockEntity == lockName) && (appLock.EntityID == entityId)
                    ).Max(appLock => appLock.Timestamp);
                // Uses the same conversion as GetLatestControlTime: reversing the big-endian bytes
                // lets BitConverter read the numeric value on a little-endian machine. An array
                // shorter than eight bytes throws and lands in the catch.
                ulong latest = rowId == null ? 0 : BitConverter.ToUInt64(rowId.Reverse().ToArray(), 0);
                return latest;
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem contacting the database. \r\n" + ex.Message, "Database issue", MessageBoxButton.OK, MessageBoxImage.Warning);
                Logger.ErrorException("Problem in GetLatestLockTime", ex);
            }
            return 0;
        }

        /// <summary>
        /// Reads the current date and time from the database server rather than the local clock,
        /// using the given context without disposing it. On any failure it shows a box, logs the
        /// error and returns the local DateTime.Now instead, so callers cannot tell which clock the
        /// value came from.
        /// </summary>
        public static DateTime GetDbServerTime(RepeatBillingDB context)
        {
            try
            {
                ObjectContext objectContext = ((IObjectContextAdapter)context).ObjectContext;
                // CurrentDateTime() is an Entity SQL canonical function evaluated by the store, so
                // the value reflects the server clock. Had the query returned no row,
                // FirstOrDefault would yield DateTime.MinValue.
                DateTime dateTime = objectContext.CreateQuery<DateTime>("CurrentDateTime() ").AsEnumerable().FirstOrDefault(); 
                return dateTime;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem getting time from database server");
                Logger.ErrorException("Problem getting time from database server", ex);
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Creates the database.
        /// </summary>
        /// <returns></returns>
        public static bool CreateDb()
        {
            // Creates the schema for the configured database and seeds its fixed rows, showing a
            // progress report throughout. An existing database is dropped and recreated only after
            // the user answers Yes; answering No closes the progress report and returns false at
            // once. Seeding runs only when schema creation succeeded, and any failure is logged,
            // shown and turned into a false result rather than thrown.
            bool bResult = true;
            var log = LogManager.GetCurrentClassLogger();
            log.Info("Create Database");
            // The progress report is closed both on the early return after a No answer and at the
            // normal end of the method, after both try blocks.
            var progress = ViewModel.ViewController.StartProgressReport("Repeat Billing Database Creation", "Create Schema");
            progress.Progress = 0;
            
            using (RepeatBillingDB context = GetDb())
            {
                try
                {
                    ObjectContext objectContext= ((IObjectContextAdapter) context).ObjectContext;
                    {
                        // ObjectContext.DatabaseExists chooses between a plain create and the
                        // confirm-then-recreate path.
                        if (!objectContext.DatabaseExists())
                            objectContext.CreateDatabase();
                        else
                        {
                            log.Info("Database already exists");
                            progress.ProgressText = "Database already exists";
                            progress.Progress = 50;
                            if (MessageBox.Show("The database already exists at this location. Do you wish to continue and destroy all data?",
                                "Repeat Billing Database Creation", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                // Delete followed by Create drops every table and row, so all
                                // previous data is lost. Both calls go through the DbContext API
                                // with the same connection string.
                                context.Database.Delete();
                                context.Database.Create();
                            }
                            else
                            {
                                // Answering No leaves the existing database untouched. The return
                                // inside the using block still disposes the context.
                                progress.Close();
                                return false;
                            }
                        }
                        log.Info("Create Database Success");
                        progress.ProgressText = "Database created";
                        progress.Progress = 50;
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorException(ex.Message, ex);
                    MessageBox.Show(ex.Message, "Repeat Billing Database Creation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    bResult = false;
                }

                // Seeding is skipped when schema creation failed, because the tables it writes to
                // would not exist.
                if (bResult)
                {
                    progress.ProgressText = "Insert base data";
                    try
                    {
                        // Each Insert method opens its own context and empties its table before
                        // adding rows. The first exception stops the remaining steps; tables
                        // already seeded stay filled and the method returns false. AddIndexes runs
                        // last, on a table that already exists by then.
                        InsertVersion();
                        InsertFrequencies();
                        InsertHeldText();
                        InsertPaymentTypes();
                        InsertReports();
                        AddIndexes();
                    }
                    catch (Exception ex)
                    {
                        log.ErrorException(ex.Message, ex);
                        MessageBox.Show(ex.Message, "Repeat Billing Database Creation Error whilst inserting data", MessageBoxButton.OK, MessageBoxImage.Error);
                        bResult = false;
                    }
                    // This log entry and progress text are reached even when seeding failed, so
                    // only the return value tells success from failure.
                    log.Info("Database setup complete");
                    progress.ProgressText = "Database setup complete";
                }
            }
            progress.Progress = 100;
            progress.Close();
            return bResult;
        }

        /// <summary>
        /// Adds an index on the POSTED column of PostedInvoiceMsts, the column the report queries
        /// filter on with posted = 0. The statement fails if an index with this name already
        /// exists; within this class it is called only from CreateDb, right after the schema is
        /// created.
        /// </summary>
        private static void AddIndexes()
        {
            using (RepeatBillingDB context = GetDb())
            {
                context.Database.ExecuteSqlCommand(@"CREATE INDEX [IX_PIM_POSTED] ON [PostedInvoiceMsts] ([POSTED] ASC)");
            }
        }

        /// <summary>
        /// Replaces the contents of Versions with a single row holding DbVersionMajor and
        /// DbVersionMinor, the exact shape CheckDbVersion expects. Deleting first keeps Single from
        /// seeing more than one row.
        /// </summary>
        private static void InsertVersion()
        {
            RepeatBillingDB context = GetDb();
            foreach (Version version in context.Versions)
                context.Versions.Remove(version);
            // Removals are committed in their own save, so the table is empty before the new row
            // is added. If the second save fails, the table is left empty.
            context.SaveChanges();
            var _version = new Version {Major = DbVersionMajor, Minor = DbVersionMinor};
            context.Versions.Add(_version);
            context.SaveChanges();
        }

        /// <summary>
        /// Empties Frequencies and inserts eight rows, numbered 1 to 8 from weekly up to three
        /// years, each with a display name and a short code. The numbers are assigned here
        /// explicitly.
        /// </summary>
        private static void InsertFrequencies()
        {
            RepeatBillingDB context = GetDb();
            foreach (Frequency frequency in context.Frequencies)
                context.Frequencies.Remove(frequency);
            // Deletions are committed first so the table is empty when the fixed numbers 1 to 8
            // are inserted in the next save.
            context.SaveChanges();

            // The codes are stored exactly as written and differ in length, from one character for
            // monthly and quarterly up to four for yearly.
            context.Frequencies.Add(new Frequency { FrequencyNo = 1, FrequencyName = "Weekly", FrequencyCode = "ww" });
            context.Frequencies.Add(new Frequency {FrequencyNo = 2, FrequencyName = "Fortnightly", FrequencyCode = "2w"});
            context.Frequencies.Add(new Frequency { FrequencyNo = 3, FrequencyName = "Monthly", FrequencyCode = "m" });
            context.Frequencies.Add(new Frequency {FrequencyNo = 4, FrequencyName = "Quarterly", FrequencyCode = "q"});
            context.Frequencies.Add(new Frequency {FrequencyNo = 5, FrequencyName = "Six Months", FrequencyCode = "6m"});
            context.Frequencies.Add(new Frequency {FrequencyNo = 6, FrequencyName = "Yearly", FrequencyCode = "yyyy"});
            context.Frequencies.Add(new Frequency {FrequencyNo = 7, FrequencyName = "Two Years", FrequencyCode = "2y"});
            context.Frequencies.Add(new Frequency {FrequencyNo = 8, FrequencyName = "Three Years", FrequencyCode = "3y"});
            context.SaveChanges();
        }

        /// <summary>
        /// Empties HeldTxts and inserts eight held-reason texts, setting only ReasonTxt on each
        /// row. As with the other seeding methods, the deletions are saved before the additions.
        /// </summary>
        private static void InsertHeldText()
        {
            var context = GetDb();
            foreach (HeldTxt heldTxt in context.HeldTxts)
                context.HeldTxts.Remove(heldTxt);
            context.SaveChanges();
            context.HeldTxts.Add(new HeldTxt { ReasonTxt = "Not Paid" });
            context.HeldTxts.Add(new HeldTxt { ReasonTxt = "Stock Not Available" });
            context.HeldTxts.Add(new HeldTxt { ReasonTxt = "Customer Defaulted" });
            context.HeldTxts.Add(new HeldTxt { ReasonTxt = "Cancellation" });
            context.HeldTxts.Add(new HeldTxt { ReasonTxt = "Replaced by a monthly invoice" });
            context.HeldTxts.Add(new HeldTxt { ReasonTxt = "Needs Account Management" });
            context.HeldTxts.Add(new HeldTxt { ReasonTxt = "PO Expired" });
            context.HeldTxts.Add(new HeldTxt {ReasonTxt = "Check PO"});
            context.SaveChanges();
        }

        /// <summary>
        /// Empties PaymentTypes and inserts seven codes, all with PostPayment false. Only STO, CC
        /// and DD receive a NominalCode and an Invoice_Description; the other four leave both
        /// properties at their defaults.
        /// </summary>
        private static void InsertPaymentTypes()
        {
            var context = GetDb();
            foreach (PaymentType paymentType in context.PaymentTypes)
                context.PaymentTypes.Remove(paymentType);
            context.SaveChanges();

            context.PaymentTypes.Add(new PaymentType { PaymentType1="STO", Description = "Bank Transfer/BACS", PostPayment = false, NominalCode="1210", Invoice_Description= "To be paid by Bank Transfer/BACS" });
            context.PaymentTypes.Add(new PaymentType { PaymentType1 = "CASH", Description = "Cash Payment", PostPayment = false });
            context.PaymentTypes.Add(new PaymentType { PaymentType1 = "CHQ", Description = "Cheque Payment", PostPayment = false });
            context.PaymentTypes.Add(new PaymentType { PaymentType1 = "CC", Description = "Credit Card", PostPayment = false, NominalCode = "1251", Invoice_Description = "The above invoice will be collected by credit card" });
            context.PaymentTypes.Add(new PaymentType { PaymentType1 = "DD", Description = "Direct Debit", PostPayment = false, NominalCode = "1290", Invoice_Description = "FOR INFORMATION ONLY- DIRECT DEBIT COLLECTION" });
            context.PaymentTypes.Add(new PaymentType { PaymentType1 = "MISC", Description = "Miscellaneous", PostPayment = false });
            context.PaymentTypes.Add(new PaymentType { PaymentType1 = "UNKN", Description = "Payment Type Unknown", PostPayment = false });

            context.SaveChanges();
        }

        /// <summary>
        /// Empties Reports and ReportsOlds, then inserts twenty Reports rows and nine ReportsOlds
        /// rows. It saves after each table's deletions and again after each table's inserts. Each
        /// row names an .rdlc file in dotted resource form, a Tables value, a NodeName shared by
        /// related reports and, for some rows, a SQL query; rows whose query or description is X
        /// store that literal text.
        /// </summary>
        private static void InsertReports()
        {
            RepeatBillingDB context = GetDb();
            foreach (Report report in context.Reports)
                context.Reports.Remove(report);
            context.SaveChanges();
            foreach (ReportsOld report in context.ReportsOlds)
                context.ReportsOlds.Remove(report);
            context.SaveChanges();

            // The detailed query returns one row per template detail line. The INNER JOIN on
            // TemplateDtls drops templates without lines, while the LEFT JOINs add per-template
            // counts of unposted PostedInvoiceMsts rows, split by the held flag, which come back
            // NULL when a template has none. NoOfInvRemaining is NoOfInv minus NoOfInvPosted, so
            // 12 planned and 5 posted gives 7.
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Template Detailed Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.TemplateDetailsReport.rdlc",
                Tables = "TemplateReport",
                SqlQuery = @"SELECT 
		                    [TemplateMsts].[TempNumber], [TemplateMsts].[DateCreated], [TemplateMsts].[AccountID], [TemplateMsts].[CONTACT_NAME], [TemplateMsts].[DEL_NAME],[TemplateMsts].[Frequency], [TemplateMsts].[FirstInvoiceDate], [TemplateMsts].[FinalInvoiceDate],  
		                    [TemplateMsts].[LastInvoiceDate], [TemplateMsts].[NoOfInv], [TemplateMsts].[NoOfInvPosted], [TemplateMsts].[NoOfInv]-[TemplateMsts].[NoOfInvPosted] AS NoOfInvRemaining, 
		                    [TemplateMsts].[Completed], [TemplateMsts].[Held], [TemplateMsts].[INVOICE_TYPE], [TemplateMsts].[NAME], [TemplateMsts].[INVOICE_NET], [TemplateMsts].[PAYMENT_REF], 
		                    [TemplateMsts].[PAYMENT_TYPE], [TemplateMsts].[AMOUNT_PREPAID], [TemplateMsts].[CURRENCY], [TemplateMsts].[INVOICE_TAX], [TemplateMsts].[INVOICE_GROSS], [TemplateDtls].[STOCK_CODE], 
		                    [TemplateDtls].[Nominal_code], [TemplateDtls].[dept_number],[TemplateDtls].[DESCRIPTION], [TemplateDtls].[QUANTITY], [TemplateDtls].[UNIT_PRICE], [TemplateDtls].[NET_AMOUNT], [TemplateDtls].[ITEM_NUMBER], 
		                    MinItemNumber, NoOfInvPending, NoOfInvHeld,
		                    CASE WHEN [TemplateDtls].[ITEM_NUMBER]= MinItemNumber THEN [TemplateMsts].[INVOICE_NET] ELSE 0 END as MstInvoiceNet
		                    FROM TemplateMsts 
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvPending from PostedInvoiceMsts where posted = 0 and held = 0 group by TempNumber) as PIM on PIM.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvHeld from PostedInvoiceMsts where posted = 0 and held = 1 group by TempNumber) as PIM1 on PIM1.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, min([ITEM_NUMBER]) as MinItemNumber from TemplateDtls group by TempNumber) as PID on PID.TempNumber = TemplateMsts.TempNumber
		                    INNER JOIN TemplateDtls ON [TemplateMsts].[TempNumber]=[TemplateDtls].[TempNumber]",
                NodeName = "Template Reports"
            });
            // The summary query leaves out TemplateDtls, so it yields one row per template with
            // the same pending and held counts and no per-line figures.
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Template Summary Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.TemplateSummaryReport.rdlc",
                Tables = "TemplateReport",
                SqlQuery = @"SELECT 
		                    [TemplateMsts].[TempNumber], [TemplateMsts].[DateCreated], [TemplateMsts].[AccountID],[TemplateMsts].[CONTACT_NAME],[TemplateMsts].[DEL_NAME], [TemplateMsts].[Frequency], [TemplateMsts].[FirstInvoiceDate], [TemplateMsts].[FinalInvoiceDate], 
		                    [TemplateMsts].[LastInvoiceDate], [TemplateMsts].[NoOfInv], [TemplateMsts].[NoOfInvPosted], [TemplateMsts].[NoOfInv]-[TemplateMsts].[NoOfInvPosted] AS NoOfInvRemaining, 
		                    [TemplateMsts].[Completed], [TemplateMsts].[Held], [TemplateMsts].[INVOICE_TYPE], [TemplateMsts].[NAME], [TemplateMsts].[INVOICE_NET], [TemplateMsts].[PAYMENT_REF], 
		                    [TemplateMsts].[PAYMENT_TYPE], [TemplateMsts].[AMOUNT_PREPAID], [TemplateMsts].[CURRENCY], [TemplateMsts].[INVOICE_TAX], [TemplateMsts].[INVOICE_GROSS]
		                    FROM TemplateMsts 
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvPending from PostedInvoiceMsts where posted = 0 and held = 0 group by TempNumber) as PIM on PIM.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvHeld from PostedInvoiceMsts where posted = 0 and held = 1 group by TempNumber) as PIM1 on PIM1.TempNumber = TemplateMsts.TempNumber",
                NodeName = "Template Reports"
            });
            // The PO query is the summary query plus the purchase order columns of TemplateMsts,
            // again one row per template.
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "PO Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.POReport.rdlc",
                Tables = "POReport",
                SqlQuery = @"SELECT 
		                    [TemplateMsts].[TempNumber], [TemplateMsts].[DateCreated], [TemplateMsts].[AccountID],[TemplateMsts].[CONTACT_NAME],[TemplateMsts].[DEL_NAME], [TemplateMsts].[Frequency], [TemplateMsts].[FirstInvoiceDate], [TemplateMsts].[FinalInvoiceDate], 
		                    [TemplateMsts].[LastInvoiceDate], [TemplateMsts].[NoOfInv], [TemplateMsts].[NoOfInvPosted], [TemplateMsts].[NoOfInv]-[TemplateMsts].[NoOfInvPosted] AS NoOfInvRemaining, 
		                    [TemplateMsts].[Completed], [TemplateMsts].[Held], [TemplateMsts].[INVOICE_TYPE], [TemplateMsts].[NAME], [TemplateMsts].[INVOICE_NET], [TemplateMsts].[PAYMENT_REF], 
		                    [TemplateMsts].[PAYMENT_TYPE], [TemplateMsts].[AMOUNT_PREPAID], [TemplateMsts].[CURRENCY], [TemplateMsts].[INVOICE_TAX], [TemplateMsts].[INVOICE_GROSS],
		                    [TemplateMsts].[PO_NO], [TemplateMsts].[PO_Required], [TemplateMsts].[PO_Received_Date], [TemplateMsts].[PO_START_DATE], [TemplateMsts].[PO_END_DATE]
		                    FROM TemplateMsts 
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvPending from PostedInvoiceMsts where posted = 0 and held = 0 group by TempNumber) as PIM on PIM.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvHeld from PostedInvoiceMsts where posted = 0 and held = 1 group by TempNumber) as PIM1 on PIM1.TempNumber = TemplateMsts.TempNumber",
                NodeName = "PO Reports"
            });
            // The audit trail query reads TemplateAuditTrails with no joins or filter, so every
            // audit row is returned.
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Audit Trail Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.AuditTrailReport.rdlc",
                Tables = "AuditTrailReport",
                SqlQuery = @"SELECT 
		                    [TemplateAuditTrails].[TEMPLATE_NUMBER], [TemplateAuditTrails].[DATE_CHANGE_MADE], [TemplateAuditTrails].[CUSTOMER_ACCOUNT], [TemplateAuditTrails].[DETAILS], [TemplateAuditTrails].[USER]
		                    FROM TemplateAuditTrails",
                NodeName = "Audit Trails Reports"
            });
            // Seven Reports rows share NodeName Forecast Reports and Tables InvoiceReport. Like
            // the comparison and deferred income rows below, they store X as SqlQuery.
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Forecast Values",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastValuesReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Forecast By Payment",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastByPaymentReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Forecast Detailed By PayType / Temp No.",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastDetailByPaymentandTemplateReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Forecast Detailed By PayType/ Frequency",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastDetailByPaymentandFrequencyReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Forecast By Frequency Wiith Bar Graph",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastByFrequencyReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Forecast By Frequency With Bar & Pie Graph",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastByFrequencyWithPieReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            // The four comparison rows share the ComparisonReport Tables value and differ only in
            // name and .rdlc file.
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "2 Year Billing Comparison By Value",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.YearByYearComparisonReportInvoiceValue.rdlc",
                Tables = "ComparisonReport",
                SqlQuery = "X",
                NodeName = "Comparison Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "2 Year Billing Comparison By Date",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.YearByYearComparisonReportInvoiceDate.rdlc",
                Tables = "ComparisonReport",
                SqlQuery = "X",
                NodeName = "Comparison Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "2 Year Exception Report By Value",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.YearByYearExceptionReportInvoiceValue.rdlc",
                Tables = "ComparisonReport",
                SqlQuery = "X",
                NodeName = "Comparison Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "2 Year Exception Report By Date",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.YearByYearExceptionReportInvoiceDate.rdlc",
                Tables = "ComparisonReport",
                SqlQuery = "X",
                NodeName = "Comparison Reports"
            });
            // The three deferred income rows share DeferredIncomeReport. The two summaries point
            // at separate .rdlc files for 12 and 24 months.
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Deferred Income Report - Detailed ",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.DeferredIncomeReport.rdlc",
                Tables = "DeferredIncomeReport",
                SqlQuery = "X",
                NodeName = "Deferred Income Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Deferred Income Report - Summary(12 months)",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.DeferredIncomeReportSummary.rdlc",
                Tables = "DeferredIncomeReport",
                SqlQuery = "X",
                NodeName = "Deferred Income Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Deferred Income Report - Summary(24 months)",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.DeferredIncomeReportSummary24Months.rdlc",
                Tables = "DeferredIncomeReport",
                SqlQuery = "X",
                NodeName = "Deferred Income Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Modules Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.TemplateModulesReport.rdlc",
                Tables = "KSReport",
                SqlQuery = @"SELECT 
		                    [TemplateMsts].[TempNumber], [TemplateMsts].[DateCreated], [TemplateMsts].[AccountID], [TemplateMsts].[CONTACT_NAME],[TemplateMsts].[Frequency], [TemplateMsts].[FirstInvoiceDate], [TemplateMsts].[FinalInvoiceDate],  
		                    [TemplateMsts].[LastInvoiceDate], [TemplateMsts].[NoOfInv], [TemplateMsts].[NoOfInvPosted], [TemplateMsts].[NoOfInv]-[TemplateMsts].[NoOfInvPosted] AS NoOfInvRemaining, 
		                    [TemplateMsts].[Completed], [TemplateMsts].[Held], [TemplateMsts].[INVOICE_TYPE], [TemplateMsts].[NAME], [TemplateMsts].[INVOICE_NET], [TemplateMsts].[PAYMENT_REF], 
		                    [TemplateMsts].[PAYMENT_TYPE], [TemplateMsts].[AMOUNT_PREPAID], [TemplateMsts].[CURRENCY], [TemplateMsts].[INVOICE_TAX], [TemplateMsts].[INVOICE_GROSS], [TemplateDtls].[STOCK_CODE], 
		                    [TemplateDtls].[Nominal_code], [TemplateDtls].[dept_number],[TemplateDtls].[DESCRIPTION], [TemplateDtls].[QUANTITY], [TemplateDtls].[UNIT_PRICE], [TemplateDtls].[NET_AMOUNT], [TemplateDtls].[ITEM_NUMBER], [TemplateDtls].[UNITS], [TemplateDtls].[MODULE],
		                    MinItemNumber, NoOfInvPending, NoOfInvHeld,
		                    CASE WHEN [TemplateDtls].[ITEM_NUMBER]= MinItemNumber THEN [TemplateMsts].[INVOICE_NET] ELSE 0 END as MstInvoiceNet
		                    FROM TemplateMsts 
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvPending from PostedInvoiceMsts where posted = 0 and held = 0 group by TempNumber) as PIM on PIM.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvHeld from PostedInvoiceMsts where posted = 0 and held = 1 group by TempNumber) as PIM1 on PIM1.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, min([ITEM_NUMBER]) as MinItemNumber from TemplateDtls group by TempNumber) as PID on PID.TempNumber = TemplateMsts.TempNumber
		                    INNER JOIN TemplateDtls ON [TemplateMsts].[TempNumber]=[TemplateDtls].[TempNumber]",
                NodeName = "KS Reports"
            });
            // Uses the same query and NodeName as the Modules Report; only the name and .rdlc file
            // differ.
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Units Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.TemplateUnitsReport.rdlc",
                Tables = "KSReport",
                SqlQuery = @"SELECT 
		                    [TemplateMsts].[TempNumber], [TemplateMsts].[DateCreated], [TemplateMsts].[AccountID], [TemplateMsts].[CONTACT_NAME],[TemplateMsts].[Frequency], [TemplateMsts].[FirstInvoiceDate], [TemplateMsts].[FinalInvoiceDate],  
		                    [TemplateMsts].[LastInvoiceDate], [TemplateMsts].[NoOfInv], [TemplateMsts].[NoOfInvPosted], [TemplateMsts].[NoOfInv]-[TemplateMsts].[NoOfInvPosted] AS NoOfInvRemaining, 
		                    [TemplateMsts].[Completed], [TemplateMsts].[Held], [TemplateMsts].[INVOICE_TYPE], [TemplateMsts].[NAME], [TemplateMsts].[INVOICE_NET], [TemplateMsts].[PAYMENT_REF], 
		                    [TemplateMsts].[PAYMENT_TYPE], [TemplateMsts].[AMOUNT_PREPAID], [TemplateMsts].[CURRENCY], [TemplateMsts].[INVOICE_TAX], [TemplateMsts].[INVOICE_GROSS], [TemplateDtls].[STOCK_CODE], 
		                    [TemplateDtls].[Nominal_code], [TemplateDtls].[dept_number],[TemplateDtls].[DESCRIPTION], [TemplateDtls].[QUANTITY], [TemplateDtls].[UNIT_PRICE], [TemplateDtls].[NET_AMOUNT], [TemplateDtls].[ITEM_NUMBER], [TemplateDtls].[UNITS], [TemplateDtls].[MODULE],
		                    MinItemNumber, NoOfInvPending, NoOfInvHeld,
		                    CASE WHEN [TemplateDtls].[ITEM_NUMBER]= MinItemNumber THEN [TemplateMsts].[INVOICE_NET] ELSE 0 END as MstInvoiceNet
		                    FROM TemplateMsts 
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvPending from PostedInvoiceMsts where posted = 0 and held = 0 group by TempNumber) as PIM on PIM.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvHeld from PostedInvoiceMsts where posted = 0 and held = 1 group by TempNumber) as PIM1 on PIM1.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, min([ITEM_NUMBER]) as MinItemNumber from TemplateDtls group by TempNumber) as PID on PID.TempNumber = TemplateMsts.TempNumber
		                    INNER JOIN TemplateDtls ON [TemplateMsts].[TempNumber]=[TemplateDtls].[TempNumber]",
                NodeName = "KS Reports"
            });
            context.Reports.Add(new Report
            {
                ReportFlag = 1,
                ReportName = "Forecast Detailed",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastDetailReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            // Reports rows are saved before ReportsOlds rows are added, so a failure in the later
            // save leaves Reports filled and ReportsOlds empty.
            context.SaveChanges();

            // ReportsOlds gets nine rows of the same shape. Unlike the matching Reports rows, its
            // two template queries select no DEL_NAME column, and two forecast rows carry longer
            // names.
            context.ReportsOlds.Add(new ReportsOld {
                ReportFlag = 1,
                ReportName = "Template Detailed Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.TemplateDetailsReport.rdlc",
                Tables = "TemplateReport",
                SqlQuery = @"SELECT 
		                                                [TemplateMsts].[TempNumber], [TemplateMsts].[DateCreated], [TemplateMsts].[AccountID], [TemplateMsts].[CONTACT_NAME],[TemplateMsts].[Frequency], [TemplateMsts].[FirstInvoiceDate], [TemplateMsts].[FinalInvoiceDate],  
		                                                [TemplateMsts].[LastInvoiceDate], [TemplateMsts].[NoOfInv], [TemplateMsts].[NoOfInvPosted], [TemplateMsts].[NoOfInv]-[TemplateMsts].[NoOfInvPosted] AS NoOfInvRemaining, 
		                                                [TemplateMsts].[Completed], [TemplateMsts].[Held], [TemplateMsts].[INVOICE_TYPE], [TemplateMsts].[NAME], [TemplateMsts].[INVOICE_NET], [TemplateMsts].[PAYMENT_REF], 
		                                                [TemplateMsts].[PAYMENT_TYPE], [TemplateMsts].[AMOUNT_PREPAID], [TemplateMsts].[CURRENCY], [TemplateMsts].[INVOICE_TAX], [TemplateMsts].[INVOICE_GROSS], [TemplateDtls].[STOCK_CODE], 
		                                                [TemplateDtls].[Nominal_code], [TemplateDtls].[dept_number],[TemplateDtls].[DESCRIPTION], [TemplateDtls].[QUANTITY], [TemplateDtls].[UNIT_PRICE], [TemplateDtls].[NET_AMOUNT], [TemplateDtls].[ITEM_NUMBER], 
		                                                MinItemNumber, NoOfInvPending, NoOfInvHeld,
		                                                CASE WHEN [TemplateDtls].[ITEM_NUMBER]= MinItemNumber THEN [TemplateMsts].[INVOICE_NET] ELSE 0 END as MstInvoiceNet
		                                                FROM TemplateMsts 
		                                                LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvPending from PostedInvoiceMsts where posted = 0 and held = 0 group by TempNumber) as PIM on PIM.TempNumber = TemplateMsts.TempNumber
		                                                LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvHeld from PostedInvoiceMsts where posted = 0 and held = 1 group by TempNumber) as PIM1 on PIM1.TempNumber = TemplateMsts.TempNumber
		                                                LEFT JOIN (select TempNumber, min([ITEM_NUMBER]) as MinItemNumber from TemplateDtls group by TempNumber) as PID on PID.TempNumber = TemplateMsts.TempNumber
		                                                INNER JOIN TemplateDtls ON [TemplateMsts].[TempNumber]=[TemplateDtls].[TempNumber]",
                NodeName = "Template Reports"
            });
            context.ReportsOlds.Add(new ReportsOld {
                ReportFlag = 1,
                ReportName = "Template Summary Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.TemplateSummaryReport.rdlc",
                Tables = "TemplateReport",
                SqlQuery = @"SELECT 
		                    [TemplateMsts].[TempNumber], [TemplateMsts].[DateCreated], [TemplateMsts].[AccountID], [TemplateMsts].[CONTACT_NAME], [TemplateMsts].[Frequency], [TemplateMsts].[FirstInvoiceDate], [TemplateMsts].[FinalInvoiceDate], 
		                    [TemplateMsts].[LastInvoiceDate], [TemplateMsts].[NoOfInv], [TemplateMsts].[NoOfInvPosted], [TemplateMsts].[NoOfInv]-[TemplateMsts].[NoOfInvPosted] AS NoOfInvRemaining, 
		                    [TemplateMsts].[Completed], [TemplateMsts].[Held], [TemplateMsts].[INVOICE_TYPE], [TemplateMsts].[NAME], [TemplateMsts].[INVOICE_NET], [TemplateMsts].[PAYMENT_REF], 
		                    [TemplateMsts].[PAYMENT_TYPE], [TemplateMsts].[AMOUNT_PREPAID], [TemplateMsts].[CURRENCY], [TemplateMsts].[INVOICE_TAX], [TemplateMsts].[INVOICE_GROSS]
		                    FROM TemplateMsts 
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvPending from PostedInvoiceMsts where posted = 0 and held = 0 group by TempNumber) as PIM on PIM.TempNumber = TemplateMsts.TempNumber
		                    LEFT JOIN (select TempNumber, count(TempNumber) as NoOfInvHeld from PostedInvoiceMsts where posted = 0 and held = 1 group by TempNumber) as PIM1 on PIM1.TempNumber = TemplateMsts.TempNumber",
                NodeName = "Template Reports"
            });
            context.ReportsOlds.Add(new ReportsOld
            {
                ReportFlag = 1,
                ReportName = "Forecast Values Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastValuesReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.ReportsOlds.Add(new ReportsOld
            {
                ReportFlag = 1,
                ReportName = "Forecast By Payment Type Report",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastByPaymentReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.ReportsOlds.Add(new ReportsOld
            {
                ReportFlag = 1,
                ReportName = "Forecast Detailed By PayType / Temp No.",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastDetailByPaymentandTemplateReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.ReportsOlds.Add(new ReportsOld
            {
                ReportFlag = 1,
                ReportName = "Forecast Detailed By PayType/ Frequency",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastDetailByPaymentandFrequencyReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.ReportsOlds.Add(new ReportsOld
            {
                ReportFlag = 1,
                ReportName = "Forecast By Frequency Wiith Bar Graph",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastByFrequencyReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.ReportsOlds.Add(new ReportsOld
            {
                ReportFlag = 1,
                ReportName = "Forecast By Frequency With Bar & Pie Graph",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastByFrequencyWithPieReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.ReportsOlds.Add(new ReportsOld
            {
                ReportFlag = 1,
                ReportName = "Forecast Detailed",
                ReportDesc = "X",
                FileName = "SOLVOVIO.Reports.ForecastDetailReport.rdlc",
                Tables = "InvoiceReport",
                SqlQuery = "X",
                NodeName = "Forecast Reports"
            });
            context.SaveChanges();
        }

        /// <summary>
        /// Creates the database file.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <exception cref="SqlCeException"></exception>
        public static void CreateDbFile(string connectionString)
        {
            // Creates an empty SQL Server Compact database file for the given connection string. A
            // file that already exists, recognised by native error 25114 as the inline comment
            // says, is only logged as information and raises no message box. Any other failure is
            // logged and shown in a box but not rethrown, so callers learn of it only through the
            // log and the user.
            var engine = new SqlCeEngine(connectionString);
            Logger moduleLogger = LogManager.GetCurrentClassLogger();
            try
            {
                moduleLogger.Info("Create SQLCe Database file");
                engine.CreateDatabase();
            }
            catch (SqlCeException exception)
            {
                if (exception.NativeError == 25114)
                    //file already exists
                    moduleLogger.Info(exception.Message);
                else
                {
                    moduleLogger.ErrorException(exception.Message, exception);
                    MessageBox.Show(exception.Message, "Create local Database file Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                moduleLogger.ErrorException(ex.Message, ex);
                MessageBox.Show(ex.Message, "Create local Database file Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Maps the configured server type to the matching entity connection string. SqlCompact and
        /// any value not named in the switch both produce the Compact string.
        /// </summary>
        public static string GetConnectionString()
        {
            var connType = GetServerType();
            switch (connType)
            {
                case ViewModel.SettingsViewModel.DbServerType.SqlCompact:
                    return GetSqlCompactConnectionString();
                case ViewModel.SettingsViewModel.DbServerType.SqlExpress:
                    return GetSqlExpressConnectionString();
                default:
                    return GetSqlCompactConnectionString();
            }
        }

        /// <summary>
        /// Gets the database server type.
        /// </summary>
        /// <returns></returns>
        public static ViewModel.SettingsViewModel.DbServerType GetServerType()
        {
            ViewModel.SettingsViewModel.DbServerType type;
            // Parses the RBDBType setting with Enum.TryParse, which is case-sensitive here and
            // also accepts numeric strings. "SqlExpress" selects Express, while "sqlexpress", an
            // empty value or unparseable text falls back to SqlCompact. A numeric string such as
            // 99 parses to an undefined value, which GetConnectionString then treats as Compact.
            return Enum.TryParse(SOLVOVIO.Properties.Settings.Default.RBDBType, out type) ? type : ViewModel.SettingsViewModel.DbServerType.SqlCompact;
        }

        /// <summary>
        /// Builds the Compact entity connection string. The provider part holds only the data file
        /// path and Persist Security Info, and the metadata part points at the shared conceptual
        /// and mapping resources plus the Compact storage schema.
        /// </summary>
        public static string GetSqlCompactConnectionString()
        {
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = SOLVOVIO.Properties.Settings.Default.RBDBSqlCompactFilePath,
                PersistSecurityInfo = true
            };
            string providerConnection = sqlConnectionStringBuilder.ToString();

            // The middle metadata resource selects the store schema for this backend. The csdl and
            // msl resources are the same ones the Express string uses, so both backends expose one
            // conceptual model.
            var entityConnectionStringBuilder = new EntityConnectionStringBuilder
            {
                Provider = "System.Data.SqlServerCe.4.0",
                ProviderConnectionString = providerConnection,
                Metadata = @"res://*/Model.DBModel.csdl|res://*/SOLVOVIO.Model.DBModelRepeatBillingSQLCompact.ssdl|res://*/Model.DBModel.msl"
            };
            return entityConnectionStringBuilder.ToString();
        }

        /// <summary>
        /// Builds the Express entity connection string from the server and database name settings,
        /// with Multiple Active Result Sets enabled so one connection can carry several open
        /// readers. It chooses SQL or Windows authentication from the RBDBSqlExpressSqlAuth flag
        /// and pairs the result with the SqlClient provider and the Express storage schema.
        /// </summary>
        public static string GetSqlExpressConnectionString()
        {
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = SOLVOVIO.Properties.Settings.Default.RBDBSqlExpressServerName,
                InitialCatalog = SOLVOVIO.Properties.Settings.Default.RBDBSqlExpressDBName,
                PersistSecurityInfo = true,
                MultipleActiveResultSets = true
            };
            // With SQL authentication, the stored user name is used and the stored password
            // setting is turned back into plain text through Encryption.DecryptString and
            // ToInsecureString before it is placed in the connection string. With Windows
            // authentication, neither setting is read.
            if (SOLVOVIO.Properties.Settings.Default.RBDBSqlExpressSqlAuth)
            {
                sqlConnectionStringBuilder.IntegratedSecurity = false;
                sqlConnectionStringBuilder.UserID = SOLVOVIO.Properties.Settings.Default.RBDBSqlExpressUserName;
                sqlConnectionStringBuilder.Password = Encryption.ToInsecureString(Encryption.DecryptString(SOLVOVIO.Properties.Settings.Default.RBDBSqlExpressPassword));
            }
            else
            {
                sqlConnectionStringBuilder.IntegratedSecurity = true;
            }
            string providerConnection = sqlConnectionStringBuilder.ToString();

            var entityConnectionStringBuilder = new EntityConnectionStringBuilder
            {
                Provider = "System.Data.SqlClient",
                ProviderConnectionString = providerConnection,
                Metadata = @"res://*/Model.DBModel.csdl|res://*/SOLVOVIO.Model.DBModelRepeatBillingSQLExpress.ssdl|res://*/Model.DBModel.msl"
            };
            return entityConnectionStringBuilder.ToString();
        }
    }
}
