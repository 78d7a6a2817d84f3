/*
 * Workspace view model around one TemplateAuditTrail record, built only through static factories.
 * Edit loads a tracked copy through the database context, while View keeps the given object
 * without touching the database. One CreateNew overload adopts an external context. Otherwise the
 * context is created lazily from DbHelper.GetDb. DiscardCmd is enabled only while the context
 * tracks the record as Modified or Added; for a Modified record it switches to a fresh context and
 * reloads the record.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Windows.Input;
using NLog;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    internal class AuditTrailViewModel : WorkspaceViewModel
    {
        //structors
        private AuditTrailViewModel()
        {

        }
        // Creating a new item(s) 
        private AuditTrailViewModel(TemplateMst master, DateTime date, int postingNo)
        {
        }

        // Creating a new item(s) with external context 
        private AuditTrailViewModel(TemplateMst master, DateTime date, int postingNo, RepeatBillingDB context)
        {
            // The supplied context is stored directly, so the lazy Context getter will not create
            // a second one.
            _context = context;
        }

        // Existing item
        private AuditTrailViewModel(TemplateAuditTrail auditTrail, bool edit)
        {
            if (edit)
            {
                // Find through the context returns a tracked entity, which is what
                // DiscardCmdCanExecute later inspects for its state.
                _templateAuditTrail = Context.TemplateAuditTrails.Find(auditTrail.Id);
            }
            else //just view no need for database 
            {
                // This object is kept as given, and no context is created for it.
                _templateAuditTrail = auditTrail;
            }
        }

        //discard
        public void Edit()
        {

            // Reloads by Id through the current Context and raises notifications for all
            // properties. DiscardCmdExecuted calls this after swapping in a new context, so the
            // record is reloaded through that context rather than the one holding the changes.
            _templateAuditTrail = Context.TemplateAuditTrails.Find(_templateAuditTrail.Id);
            OnAllPropertyChanged();
        }


        // Create new objects
        public static AuditTrailViewModel CreateNew( TemplateMst master, DateTime date, int postingNo)
        {

            return new AuditTrailViewModel( master,  date,  postingNo);
        }

        // Create new objects with external context
        public static AuditTrailViewModel CreateNew(TemplateMst master, DateTime date, int postingNo, RepeatBillingDB context)
        {

            return new AuditTrailViewModel(master, date, postingNo,context);
        }

        // edit existing 
        public static AuditTrailViewModel Edit(TemplateAuditTrail auditTrail)
        {
            return new AuditTrailViewModel(auditTrail, true);
        }
        // view existing
        public static AuditTrailViewModel View(TemplateAuditTrail auditTrail)
        {
            return new AuditTrailViewModel(auditTrail, false);
        }





        private RepeatBillingDB Context
        {
            // Obtained on first access; the CreateNew overload that takes a context presets
            // _context, so that context is used instead.
            get { return _context ?? (_context = DbHelper.GetDb()); }
        }
        public bool Modified { get; private set; }


        private TemplateAuditTrail _templateAuditTrail;
        public TemplateAuditTrail templateAuditTrail
        {
            get { return _templateAuditTrail; }

        }





        private readonly Dictionary<string, TaxAnalysis> _taxAnalyses = new Dictionary<string, TaxAnalysis>(5);
        private SdoSalesRecord _salesRecord;


        public bool Close()
        {
            bool canClose = true;
            return canClose;

        }


        #region DiscardCmd

        public ICommand DiscardCmd
        {
            get
            {
                return _discardCmd ?? (_discardCmd =
                    new RelayCommand(DiscardCmdExecuted, DiscardCmdCanExecute));
            }
        }

        private bool DiscardCmdCanExecute(object obj)
        {
            // Checks _context rather than Context, so the command stays disabled until a context
            // has been created or supplied.
            if (_templateAuditTrail == null || _context == null)
                return false;
            return (_context.Entry(_templateAuditTrail).State == EntityState.Modified || _context.Entry(_templateAuditTrail).State == EntityState.Added);
        }

        private void DiscardCmdExecuted(object obj)
        {
            string accountRef = _templateAuditTrail.CUSTOMER_ACCOUNT;
            int id = _templateAuditTrail.Id;
            // Only a Modified record is reloaded; an Added record passes the can-execute test but
            // stays in the old context, and only the notifications are raised.
            if (_context.Entry(_templateAuditTrail).State == EntityState.Modified)
            {
                _context = DbHelper.GetDb();
                Edit();
            }
            OnAllPropertyChanged();
        }
        #endregion
        #region private members

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private RepeatBillingDB _context;
        #endregion

        private RelayCommand _discardCmd;

        protected override void OnDispose()
        {
            base.OnDispose();
            // Drops the references to the record and sales record after the base cleanup has run.
            _templateAuditTrail = null;
            _salesRecord = null;
        }

        

       
    }
}
