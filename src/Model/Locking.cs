/*
 * Implements application locks stored as rows in the AppLocks table, so that users of a shared
 * database do not run conflicting operations such as billing, posting, template deletion or
 * invoice editing at the same time. Callers go through DbLock.GetLock, which picks the SQL Server
 * or SQL Server CE subclass from the RBDBType setting. The subclass builds an instance and runs
 * the base GetLock, which opens a context, starts a serializable transaction, checks the rules in
 * GetConflictingLocks and, if nothing conflicts, calls the subclass's InsertLockRow. A held lock
 * keeps its context, connection and transaction until Release or Dispose deletes its row and frees
 * them, and ShowUserMessage or GetUserMessage explain a failed attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using NLog;
using SOLVOVIO.Properties;
using Xceed.Wpf.Toolkit;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using SqlParameter=System.Data.SqlClient.SqlParameter;


namespace SOLVOVIO.Model
{
    /// <summary>
    /// Holds one lock request's identity (entity, id, action, user) and its state, plus the
    /// database objects kept open while the lock is held. LockState moves from Unlocked to Locked
    /// or Failed, and FailReason says whether a failure was a conflict or an error.
    /// </summary>
    public class DbLock
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected DbLock(LockEntity lockEntity, int entityId, EntityAction action)
        {
            LockEntity = lockEntity;
            EntityId = entityId;
            EntityAction = action;
            // The user name is read once here and written into the lock row by InsertLockRow.
            User = Sdo.Instance.UserName;

            // Every instance starts Unlocked; only a successful InsertLockRow sets Locked.
            LockState = LockState.Unlocked;
        }

        protected LockEntity LockEntity { get; private set; }

        private string LockEntityText { get { return LockEntity.ToString(); } }

        protected int EntityId { get; private set; }
        protected EntityAction EntityAction { get; private set; }
        private string EntityActionText { get { return EntityAction.ToString(); } }

        protected string User { get; private set; }
        public ulong LockStamp { get; protected set; }
        public LockState LockState { get; protected set; }
        protected LockFail FailReason { get; set; }

        /// <summary>
        /// Context, Objctx and Tran are created in GetLock and stay open while the lock is held;
        /// FreeResources disposes them and sets them to null.
        /// </summary>
        protected RepeatBillingDB Context;
        protected string ErrorMessage;
        private ObjectContext Objctx;
        private IDbTransaction Tran;
        /// <summary>
        /// Filled by GetConflictingLocks so that GetLockDetailText can list who holds the blocking
        /// locks.
        /// </summary>
        private AppLock[] ConflictingLocks;

        #region Lock Rules

        /// <summary>
        /// Entity names as text, matching the LockEntity column values that the Where filters in
        /// GetConflictingLocks compare against.
        /// </summary>
        private static readonly string LE_Billing=LockEntity.Billing.ToString();
        private static readonly string LE_Invoice=LockEntity.Invoice.ToString();
        private static readonly string LE_InvoiceList = LockEntity.InvoiceList.ToString();
        private static readonly string LE_Posting=LockEntity.Posting.ToString();
        private static readonly string LE_PriceUpdate=LockEntity.PriceUpdate.ToString();
        private static readonly string LE_Report=LockEntity.Report.ToString();
        private static readonly string LE_Template=LockEntity.Template.ToString();
        private static readonly string LE_Utility = LockEntity.Utility.ToString();
        private static readonly string LE_TemplateImport = LockEntity.TemplateImport.ToString();
        private static readonly string LE_AuditTrail = LockEntity.AuditTrail.ToString();
        private static readonly string LE_PriceUpdatePercentage = LockEntity.PriceUpdatePercentage.ToString();
        private static readonly string LE_Module = LockEntity.Module.ToString();

        /// <summary>
        /// Action names as text, matching the LockPurpose column.
        /// </summary>
        private static readonly string EA_Delete=EntityAction.Delete.ToString();
        private static readonly string EA_Edit=EntityAction.Edit.ToString();
        private static readonly string EA_New=EntityAction.New.ToString();
        private static readonly string EA_Print=EntityAction.Print.ToString();
        private static readonly string EA_Run=EntityAction.Run.ToString();

        #endregion

        #region Statics

        /// <summary>
        /// RBDBType equal to "SqlExpress" selects SQL Server, and any other value selects SQL
        /// Server CE. The returned lock may have failed, so callers must check LockState before
        /// going on.
        /// </summary>
        public static IDbLock GetLock(LockEntity lockEntity, int entityId, EntityAction action)
        {
            return Settings.Default.RBDBType == "SqlExpress" ? SqlServerDbLock.GetLock(lockEntity, entityId, action) : SqlServerCeDbLock.GetLock(lockEntity, entityId, action);
        }
        #endregion

        /// <summary>
        /// Applies the lock compatibility rules for this entity and action and returns the existing
        /// AppLocks rows that block the request; an empty result means the lock may be taken.
        /// Branches are tried in order, some pairs run two or three queries, and the method returns
        /// as soon as a step is final. Inside each Where, &amp;&amp; binds tighter than ||, so
        /// "LE_PriceUpdate &amp;&amp; EA_Run" forms one term.
        /// </summary>
        private IEnumerable<AppLock> GetConflictingLocks()
        {
            // Exclusive operations: any existing lock of any kind blocks them, and they in turn
            // appear in most of the conflict lists below.
            if (LockEntity == LockEntity.Billing || (LockEntity == LockEntity.PriceUpdate && EntityAction == EntityAction.Run) || LockEntity == LockEntity.Posting || LockEntity == LockEntity.Utility) //single user access
            {
                // conflict with any lock
                Context.AppLocks.Load();
                ConflictingLocks = Context.AppLocks.ToArray();
                return ConflictingLocks;
            }
            else if (LockEntity == LockEntity.Report) //allow multiple user access - block only on selected other lock types
            {
                // conflict with Billing, PriceUpdate.Run, Utility, Posting, Template, Invoice, InvoiceList
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al =>
                            al.LockEntity == LE_Billing || al.LockEntity == LE_PriceUpdate && al.LockPurpose==EA_Run || al.LockEntity == LE_Utility ||
                            al.LockEntity == LE_Posting ||al.LockEntity==LE_Template || al.LockEntity==LE_Invoice ||al.LockEntity==LE_InvoiceList).ToArray();
                // Report is not in its own list, so several users can run reports at the same
                // time.
                return ConflictingLocks;
            }
            else if (LockEntity == LockEntity.Template && (EntityAction == EntityAction.Edit || EntityAction == EntityAction.Delete)) // template - allow multiple user access - block only on selected other lock types
            {
                // conflict with an Edit or Delete lock on same object
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al =>
                            al.LockEntity == LockEntityText && al.EntityID == EntityId && (al.LockPurpose == EA_Edit || al.LockPurpose == EA_Delete)).ToArray();
                // Example: one user holds Template Edit on template 7, so a Template Delete
                // request for template 7 returns here with that row. For a different template id
                // this query finds nothing and the checks go on.
                if (ConflictingLocks.Any())
                {
                    return ConflictingLocks;
                }
            }

            if (LockEntity == LockEntity.Template && (EntityAction == EntityAction.Edit || EntityAction == EntityAction.Delete)) // template - allow multiple user access - block only on selected other lock types
            {
                // conflict with Billing, PriceUpdate.Run, Utility, Posting, Report
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al =>
                            al.LockEntity == LE_Billing || al.LockEntity == LE_PriceUpdate && al.LockPurpose==EA_Run || al.LockEntity == LE_Utility ||
                            al.LockEntity == LE_Posting || al.LockEntity==LE_Report).ToArray();
                // An Edit request is settled here whether or not conflicts were found. Only Delete
                // continues, and the next check also blocks it while Invoice, InvoiceList or
                // PriceUpdate Print locks exist.
                if (ConflictingLocks.Any() || EntityAction == EntityAction.Edit)
                {
                    return ConflictingLocks;
                }
            }
            if (LockEntity == LockEntity.Template && EntityAction == EntityAction.Delete) // template - allow multiple user access - block only on selected other lock types
            {
                // conflict with Invoice, PriceUpdate.Print, InvoiceList
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al =>
                            al.LockEntity == LE_Invoice || al.LockEntity == LE_PriceUpdate && al.LockPurpose==EA_Print ||
                             al.LockEntity==LE_InvoiceList).ToArray();
                return ConflictingLocks;
            }
            if (LockEntity == LockEntity.Template && EntityAction == EntityAction.New) // template - allow multiple user access - block only on selected other lock types
            {
                // conflict with Billing, PriceUpdate.Run, Utility, Posting, Report
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al =>
                            al.LockEntity == LE_Billing || al.LockEntity == LE_PriceUpdate && al.LockPurpose==EA_Run || al.LockEntity == LE_Utility ||
                            al.LockEntity == LE_Posting || al.LockEntity==LE_Report).ToArray();
                return ConflictingLocks;
            }
            if (LockEntity == LockEntity.Invoice && EntityAction == EntityAction.Edit) //Invoice=Edit (single user access)
            {
                // conflict with the same LE and LP and EntityId
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al => al.LockEntity == LockEntityText && al.LockPurpose == EntityActionText && al.EntityID == EntityId).ToArray();
                // Two users may edit different invoices at once; only an Edit lock on the same
                // invoice id stops the request at this step.
                if (ConflictingLocks.Any())
                {
                    return ConflictingLocks;
                }
            }
            if (LockEntity == LockEntity.Invoice && EntityAction == EntityAction.Edit) //Invoice=Edit (single user access)
            {
                // conflict with Billing, PriceUpdate.Run, Template.Delete, Utility, Posting, Report, InvoiceList
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al =>
                            al.LockEntity == LE_Billing || al.LockEntity == LE_PriceUpdate && al.LockPurpose==EA_Run || 
                            al.LockEntity == LE_Template && al.LockPurpose == EA_Delete ||
                             al.LockEntity == LE_Utility ||
                            al.LockEntity == LE_Posting || al.LockEntity==LE_Report || al.LockEntity==LE_InvoiceList).ToArray();
                return ConflictingLocks;
            }

            // InvoiceList Edit also waits for any Invoice lock, and an existing InvoiceList lock
            // blocks it whatever the entity id.
            if (LockEntity == LockEntity.InvoiceList && EntityAction == EntityAction.Edit) //InvoiceList=Edit
            {
                // conflict with Billing, PriceUpdate.Run, Template.Delete, Utility, Posting, Report, Invoice(any), InvoiceList
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al =>
                            al.LockEntity == LE_Billing || al.LockEntity == LE_PriceUpdate && al.LockPurpose==EA_Run || 
                            al.LockEntity == LE_Template && al.LockPurpose == EA_Delete ||
                             al.LockEntity == LE_Utility ||
                            al.LockEntity == LE_Posting || al.LockEntity==LE_Report || al.LockEntity==LE_Invoice || al.LockEntity==LE_InvoiceList).ToArray();
                return ConflictingLocks;
            }

            if (LockEntity == LockEntity.PriceUpdate && EntityAction == EntityAction.Print) // Print PriceUpdates (Other than Run PriceUpdates)
            {
                // conflict with Billing, PriceUpdate.Run, Template.Delete, Utility, Posting
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al =>
                            al.LockEntity == LE_Billing || al.LockEntity == LE_PriceUpdate && al.LockPurpose==EA_Run || al.LockEntity == LE_Template && al.LockPurpose==EA_Delete || 
                            al.LockEntity == LE_Utility || al.LockEntity == LE_Posting).ToArray();
                return ConflictingLocks;
            }
            // Customer edits clash only with another edit of the same customer; locks such as
            // Billing or Posting do not block them.
            if (LockEntity == LockEntity.Customer && EntityAction == EntityAction.Edit) // conflict with the same LE and LP and EntityId
            {
                ConflictingLocks =
                    Context.AppLocks.Where(
                        al => al.LockEntity == LockEntityText && al.LockPurpose == EntityActionText && al.EntityID == EntityId).ToArray();
                return ConflictingLocks;
            }
            // Only the Debug.Assert below depends on this condition, so it fires in debug builds
            // for these pairs, and execution always continues to the fallback query.
            if ((LockEntity == LockEntity.Billing && EntityAction != EntityAction.Run)
                || (LockEntity == LockEntity.Utility && EntityAction != EntityAction.Run)
                || (LockEntity == LockEntity.Posting && EntityAction != EntityAction.Run)
                || (LockEntity == LockEntity.Report && EntityAction != EntityAction.Run)
                || (LockEntity == LockEntity.Template && EntityAction == EntityAction.Run)
                || (LockEntity == LockEntity.PriceUpdate && (EntityAction == EntityAction.New || EntityAction == EntityAction.Delete || EntityAction == EntityAction.Edit))
                || (LockEntity == LockEntity.InvoiceList && EntityAction != EntityAction.Edit)) // InvoiceList always edit
                Debug.Assert(false);
                

            // Fallback for any pair not handled above: every existing lock conflicts, which is the
            // most restrictive outcome.
            ConflictingLocks = Context.AppLocks.ToArray();
            return ConflictingLocks;
        }

        /// <summary>
        /// Shows the stored exception text for an Error failure, or the holders of the conflicting
        /// locks for a LockConflict failure. Called on a Locked or Unlocked instance, it shows
        /// "Invalid Lock State".
        /// </summary>
        public void ShowUserMessage()
        {
            if (LockState == LockState.Failed && FailReason == LockFail.Error)
                MessageBox.Show(ErrorMessage);
            else if (LockState == LockState.Failed && FailReason == LockFail.LockConflict)
            {
                string lockDetail = GetLockDetailText();
                string message;
                // When the conflict came from the database insert rather than from the rule check,
                // ConflictingLocks is empty, so the generic "locked by another user" text is used.
                if (string.IsNullOrEmpty(lockDetail))
                    message = LockEntity + " is locked by another user. Please wait a few moments";
                else
                    message = "Please allow the following user actions to finish before you continue: \r\n" + lockDetail;
                MessageBox.Show(message, LockEntity + " Locked", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            else
                MessageBox.Show("Invalid Lock State", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Builds the same text as ShowUserMessage but returns it instead of showing a message box.
        /// </summary>
        public string GetUserMessage()
        {
            string message;
            if (LockState == LockState.Failed && FailReason == LockFail.Error)
                message = ErrorMessage;
            else if (LockState == LockState.Failed && FailReason == LockFail.LockConflict)
            {
                string lockDetail = GetLockDetailText();
                if (string.IsNullOrEmpty(lockDetail))
                    message = LockEntity + " is locked by another user. Please wait a few moments";
                else
                    message = "Please allow the following user actions to finish before you continue: \r\n" + lockDetail;
            }
            else
                message = "Invalid Lock State";
            return message;
        }

        /// <summary>
        /// Produces one CRLF-prefixed line per conflicting lock. Edit and Delete locks include the
        /// entity id, so an Edit lock on Invoice 12 gives "&lt;LockUser&gt; Edit Invoice 12", while
        /// other purposes omit it, as in "&lt;LockUser&gt; Run Billing". Stored values are trimmed
        /// before comparison and display.
        /// </summary>
        private string GetLockDetailText()
        {
            string lockDetail = string.Empty;
            foreach (AppLock appLock in ConflictingLocks)
            {
                //What
                if (appLock.LockPurpose.Trim() == "Edit" || appLock.LockPurpose.Trim() == "Delete")
                    //Whom          editing or deleting the entity with its id
                    lockDetail += "\r\n" + appLock.LockUser.Trim() + " " + appLock.LockPurpose.Trim() + " " + appLock.LockEntity.Trim() + " " + appLock.EntityID;
                else
                    //Whom          running pricing update          or       Invoicing     or       Printing template
                    lockDetail += "\r\n" + appLock.LockUser.Trim() + " " + appLock.LockPurpose.Trim() + " " + appLock.LockEntity.Trim();
            }
            return lockDetail;
        }

        /// <summary>
        /// Disposes the transaction, then closes and disposes the ObjectContext connection, then
        /// the DbContext. Each is set to null so that repeated calls, from Release and again from
        /// Dispose, do nothing. A failure is logged and kept in ErrorMessage instead of being
        /// thrown, and the objects after the failing step are not disposed.
        /// </summary>
        protected void FreeResources()
        {
            try
            {
                if (Tran != null)
                {
                    Tran.Dispose();
                    Tran = null;
                }
                if (Objctx != null)
                {
                    Objctx.Connection.Close();
                    Objctx.Dispose();
                    Objctx = null;
                }
                if (Context != null)
                {
                    Context.Dispose();
                    Context = null;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Logger.ErrorException("Unexpected exception whilst freeing DB lock resources" + LockEntity, ex);
            }
        }

        /// <summary>
        /// Deletes this lock's AppLocks row through a separate short-lived context, then frees the
        /// held resources and marks the instance Unlocked. It returns at once unless the state is
        /// Locked, so it can be called on failed or already released locks.
        /// </summary>
        public void Release()
        {
            if (LockState != LockState.Locked)
                return;
            try
            {
                using (RepeatBillingDB context = DbHelper.GetDb())
                {
                    //Row that represents the lock is in AppLocks
                    AppLock al = context.AppLocks.Find(LockEntityText, EntityId);
                    context.AppLocks.Remove(al);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Logger.ErrorException("Unexpected exception whilst releasing DB lock:" + LockEntity, ex);
            }
            // The state becomes Unlocked even if the delete failed; that error is only logged and
            // kept in ErrorMessage.
            FreeResources();
            LockState = LockState.Unlocked;
        }

        /// <summary>
        /// Deletes every row in AppLocks, whoever holds it, with one SaveChanges. It does not
        /// change the LockState of any DbLock instance in memory.
        /// </summary>
        public static void ClearAllLocks()
        {
            try //Just in case there is a problem connecting to DB - clear prior lock if possible
            {
                using (RepeatBillingDB context = DbHelper.GetDb())
                {
                    AppLock[] locks = context.AppLocks.ToArray();
                    foreach (AppLock al in locks)
                    {
                        context.AppLocks.Remove(al);
                    }
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error attempting to clear locks:" + ex.Message);
                Logger.ErrorException("Unexpected exception whilst clearing DB locks", ex);
            }
        }

        /// <summary>
        /// Opens the context's connection explicitly and begins a serializable transaction on it
        /// before the conflict check and the insert. The transaction is committed only if
        /// InsertLockRow set Locked, and it is rolled back on a conflict or a failed insert.
        /// </summary>
        protected bool GetLock()
        {
            if (LockState == LockState.Locked)  //Whichever derived lock is called, this function always attempts to apply the lock
                return true;        //so return whether lock already exists

            try
            {
                Context = DbHelper.GetDb();
                //Force check for lock by either attempting to insert or reading the row from the database
                Objctx = ((IObjectContextAdapter)Context).ObjectContext;
                // An explicitly opened connection stays open across the queries below instead of
                // being opened and closed for each one.
                Objctx.Connection.Open();
                Tran = Objctx.Connection.BeginTransaction(IsolationLevel.Serializable);
                //now check all data and if not locked apply the lock
                if (GetConflictingLocks().Any())
                {
                    LockState = LockState.Failed;
                    FailReason = LockFail.LockConflict;
                }
                else //no locks - so apply the lock using derived row insert function
                    InsertLockRow();

                if (LockState != LockState.Locked)
                    Tran.Rollback();
                if (LockState == LockState.Locked)
                    Tran.Commit();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                MessageBox.Show("Unexpected problem whilst attempting to lock database for access\r\n" + ex.Message);
                Logger.ErrorException("Unexpected exception whilst obtaining DB lock:" + LockEntity, ex);
                LockState = LockState.Failed;
                FailReason = LockFail.Error;
            }

            // On success the context, connection and transaction stay referenced until Release; on
            // any failure they are freed at once.
            if (LockState != LockState.Locked)
                FreeResources();
            return (LockState == LockState.Locked);
        }

        /// <summary>
        /// Subclasses must set LockState to Locked on success, or to Failed with a FailReason
        /// otherwise, because the base GetLock reads LockState straight after this call.
        /// </summary>
        protected virtual void InsertLockRow()
        {
            Debug.Assert(false); //This is intended to be overridden by the derived class
        }
        
    }

    /// <summary>
    /// SQL Server variant. Instances come only from the static GetLock, which returns the instance
    /// even when locking failed.
    /// </summary>
    public class SqlServerDbLock : DbLock, IDbLock, IDisposable
    {
        private SqlServerDbLock(LockEntity lockEntity, int entityId, EntityAction action) : base(lockEntity, entityId, action)
        {
        }

        /// <summary>
        /// Release frees resources only for a Locked instance, so the FreeResources call here
        /// covers every other state.
        /// </summary>
        public void Dispose()
        {
            Release();
            FreeResources();
        }

        public static IDbLock GetLock(LockEntity lockEntity, int entityId, EntityAction action)
        {
            SqlServerDbLock dblock = new SqlServerDbLock(lockEntity, entityId, action);
            dblock.GetLock();
            return dblock;
        }

        protected override void InsertLockRow()
        {
            // The VALUES are positional (user, current server time, entity, id, action, a null
            // column, state "Locked") and must follow the AppLocks column order. NOWAIT makes SQL
            // Server fail at once with error 1222 instead of waiting when another transaction
            // holds a conflicting lock.
            try
            {
                //The transaction will be rolled back if unable to succesfully insert the lock row
                Context.Database.ExecuteSqlCommand("INSERT INTO AppLocks WITH (ROWLOCK, UPDLOCK, NOWAIT) VALUES(@userParam, GetDate(), @entityParam, @idParam, @actionParam, null, @stateParam)",
                    new SqlParameter("userParam", User),
                    new SqlParameter("entityParam", LockEntity.ToString()),
                    new SqlParameter("idParam", EntityId),
                    new SqlParameter("actionParam", EntityAction.ToString()),
                    new SqlParameter("stateParam", LockState.Locked.ToString()));

                LockState = LockState.Locked;
            }
            catch (Exception e) when (e is EntityCommandExecutionException || e.GetBaseException() is SqlException)
            {
                // Only a SQL Server lock timeout (error 1222) counts as a lock conflict. Any other
                // command failure is reported as an Error.
                SqlException sqlException = e.GetBaseException() as SqlException;
                if (sqlException != null && sqlException.Number == 1222)
                {
                    LockState = LockState.Failed;   //Record will not be locked by us
                    FailReason = LockFail.LockConflict;
                }
                else //some other DB problem occurs - log it and return failed.
                {
                    Logger.ErrorException("Unexpected exception whilst obtaining DB lock:" + LockEntity, e);
                    LockState = LockState.Failed;
                    FailReason = LockFail.Error;
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the filter are shown in a message box here as well as logged,
                // and their text is kept for GetUserMessage.
                ErrorMessage = ex.Message;
                MessageBox.Show("Unexpected problem whilst attempting to lock database for access\r\n" + ex.Message);
                Logger.ErrorException("Unexpected exception whilst obtaining DB lock:" + LockEntity, ex);
                LockState = LockState.Failed;
                FailReason = LockFail.Error;
            }

        }
    }

    /// <summary>
    /// SQL Server CE variant with the same protocol, differing only in the insert statement, the
    /// parameter type and how a lock timeout is recognised.
    /// </summary>
    public class SqlServerCeDbLock : DbLock, IDbLock, IDisposable
    {
        private SqlServerCeDbLock(LockEntity lockEntity, int entityId, EntityAction action) : base(lockEntity, entityId, action)
        {
        }

        public void Dispose()
        {
            Release();
            FreeResources();
        }

        public static IDbLock GetLock(LockEntity lockEntity, int entityId, EntityAction action)
        {
            SqlServerCeDbLock dblock = new SqlServerCeDbLock(lockEntity, entityId, action);
            dblock.GetLock();
            return dblock;
        }

        protected override void InsertLockRow()
        {
            // This statement has no NOWAIT hint; the catch below treats SqlCeLockTimeoutException
            // as the conflict signal.
            try
            {
                //The transaction will be rolled back if unable to succesfully insert the lock row
                Context.Database.ExecuteSqlCommand("INSERT INTO AppLocks WITH (ROWLOCK, UPDLOCK) VALUES(@userParam, GetDate(), @entityParam, @idParam, @actionParam, null, @stateParam)",
                    new SqlCeParameter("userParam", User),
                    new SqlCeParameter("entityParam", LockEntity.ToString()),
                    new SqlCeParameter("idParam", EntityId),
                    new SqlCeParameter("actionParam", EntityAction.ToString()),
                    new SqlCeParameter("stateParam", LockState.Locked.ToString()));

                LockState = LockState.Locked;
            }
            catch (Exception e) when (e is EntityCommandExecutionException || e.GetBaseException() is SqlCeException)
            {
                // The exact type of the innermost exception is compared, so only
                // SqlCeLockTimeoutException itself counts as a conflict, and any other SQL CE
                // error is reported as Error.
                if (e.GetBaseException().GetType() == typeof(SqlCeLockTimeoutException))
                {
                    LockState = LockState.Failed;   //Record will not be locked by us
                    FailReason = LockFail.LockConflict;
                }
                else //some other DB problem occurs - log it and return failed.
                {
                    Logger.ErrorException("Unexpected exception whilst obtaining DB lock:" + LockEntity, e);
                    LockState = LockState.Failed;
                    FailReason = LockFail.Error;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                MessageBox.Show("Unexpected problem whilst attempting to lock database for access\r\n" + ex.Message);
                Logger.ErrorException("Unexpected exception whilst obtaining DB lock:" + LockEntity, ex);
                LockState = LockState.Failed;
                FailReason = LockFail.Error;
            }
        }
    }
}
