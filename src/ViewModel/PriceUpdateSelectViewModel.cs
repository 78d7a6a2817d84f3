/*
 * Lets the user choose which staged price proposals become real price updates. Proposals are read
 * from a staging table and shown through an unfiltered view. Select-all, unselect-all and toggle
 * set each item's selected flag and then refresh the view. Confirm copies each selected proposal
 * into a new pending price update and saves them together. Confirm, cancel and Close all empty the
 * staging table, and confirm does so only after its save succeeds.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using NLog;
using SOLVOVIO.Model;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace SOLVOVIO.ViewModel
{   
    internal class PriceUpdateSelectViewModel : WorkspaceViewModel
    {
        private RelayCommand _selectAllCmd;
        private RelayCommand _unselectAllCmd;
        private RelayCommand _toggleLineCmd;
        private RelayCommand _cancelUpdateCmd;
        private RelayCommand _confirmUpdateCmd;
        /// <summary>
        /// Local collection of the context that loaded it; the view reads these rows, but save and
        /// delete use other contexts.
        /// </summary>
        private ObservableCollection<PriceUpdateSelect> _priceUpdateSelects;
        private ListCollectionView _priceUpdateSelectView;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public ObservableCollection<PriceUpdateSelect> PriceUpdateSelects
        {
            get
            {
                if (_priceUpdateSelects == null)
                {
                    var db = DbHelper.GetDb();
                    // Loaded sorted by update number, which fixes the order the rows appear in.
                    db.PriceUpdateSelects.OrderBy(pus => pus.updatenumber).Load();
                    _priceUpdateSelects = db.PriceUpdateSelects.Local;
                }
                return _priceUpdateSelects;
            }
        }

        public ListCollectionView PriceUpdateSelectsView
        {
            get
            {
                if (_priceUpdateSelectView == null)
                {
                    // No filter is set, so iterating the view visits every staged row.
                    _priceUpdateSelectView = new ListCollectionView(PriceUpdateSelects);
                }
                return _priceUpdateSelectView;
            }
        }

        public ICommand SelectAllCmd
        {
            get { return _selectAllCmd ?? (_selectAllCmd = new RelayCommand(SelectAllCmdExecuted, SelectAllCmdCanExecute)); }
        }

        private bool SelectAllCmdCanExecute(object obj)
        {
            return true;
        }

        private void SelectAllCmdExecuted(object obj)
        {
            foreach (PriceUpdateSelect item in PriceUpdateSelectsView)
                item.selected = true;
            // Refresh makes the view read the items again so changed selection shows in the grid.
            PriceUpdateSelectsView.Refresh();
        }

        public ICommand UnSelectAllCmd
        {
            get { return _unselectAllCmd ?? (_unselectAllCmd = new RelayCommand(UnSelectAllCmdExecuted, UnSelectAllCmdCanExecute)); }
        }

        private bool UnSelectAllCmdCanExecute(object obj)
        {
            return true;
        }

        private void UnSelectAllCmdExecuted(object obj)
        {
            foreach (PriceUpdateSelect item in PriceUpdateSelectsView)
                item.selected = false;
            PriceUpdateSelectsView.Refresh();
        }

        public ICommand ToggleLineCmd
        {
            get { return _toggleLineCmd ?? (_toggleLineCmd = new RelayCommand(ToggleLineCmdExecuted, ToggleLineCmdCanExecute)); }
        }

        private bool ToggleLineCmdCanExecute(object obj)
        {
            return PriceUpdateSelectsView.CurrentItem != null;
        }

        private void ToggleLineCmdExecuted(object obj)
        {
            var item = PriceUpdateSelectsView.CurrentItem as PriceUpdateSelect;
            // ToggleLineCmdCanExecute keeps CurrentItem non-null; the assert only checks debug
            // builds.
            System.Diagnostics.Debug.Assert(item != null, "item == null");
            item.selected = !item.selected;
            PriceUpdateSelectsView.Refresh();
        }

        public ICommand CancelUpdateCmd
        {
            get { return _cancelUpdateCmd ?? (_cancelUpdateCmd = new RelayCommand(CancelUpdateCmdExecuted, CancelUpdateCmdCanExecute)); }
        }

        private bool CancelUpdateCmdCanExecute(object obj)
        {
            return true;
        }

        private void CancelUpdateCmdExecuted(object obj)
        {
            // Every staged row is deleted, selected or not, before the workspace closes.
            RemoveAllUpdates();
            OnRequestClose();
        }

        public ICommand ConfirmUpdateCmd
        {
            get { return _confirmUpdateCmd ?? (_confirmUpdateCmd = new RelayCommand(ConfirmUpdateCmdExecuted, ConfirmUpdateCmdCanExecute)); }
        }

        /// <summary>
        /// Scans the rows and stops at the first selected one; an empty list disables confirm.
        /// </summary>
        private bool ConfirmUpdateCmdCanExecute(object obj)
        {
            foreach (PriceUpdateSelect item in PriceUpdateSelectsView)
            {
                if (item.selected) return true;
            }
            return false;
        }

        /// <summary>
        /// Unselected rows are not copied, but RemoveAllUpdates later deletes them with the rest.
        /// </summary>
        private void ConfirmUpdateCmdExecuted(object obj)
        {
            // A new context, so the new rows are saved without touching the tracked staging rows.
            var db = DbHelper.GetDb();
            foreach (PriceUpdateSelect item in PriceUpdateSelectsView)
            {
                if (item.selected)
                {
                    var pu = new SOLVOVIO.Model.PriceUpdate();
                    db.PriceUpdates.Add(pu);
                    pu.templatenumber = item.templatenumber;
                    pu.templatename = item.templatename;
                    pu.ItemNumber = item.ItemNumber;
                    pu.customername = item.customername;
                    pu.accountid = item.accountid;
                    pu.productcode = item.productcode;
                    pu.newprice = item.newprice;
                    pu.oldprice = item.oldprice;
                    pu.updateeffectivedate = item.updateeffectivedate;
                    // New updates start with status false, the state in which the list allows
                    // single deletes.
                    pu.status = false;
                }
            }
            try
            {
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error saving PriceUpdate records in ConfirmUpdateCmdExecuted", ex);
                MessageBox.Show("Error generating price update records", "Confirm Update",
                                 MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The staging table is cleared only once saving succeeds, so failed proposals are kept.
            // Both fields are reset so a reopened screen reloads them.
            RemoveAllUpdates();
            _priceUpdateSelectView = null;
            _priceUpdateSelects = null;
            OnRequestClose();
        }

        /// <summary>
        /// Deletes every staging row through a fresh context in one save. On failure it logs and
        /// shows a message but does not throw, so callers go on to close anyway.
        /// </summary>
        public void RemoveAllUpdates()
        {
            var db = DbHelper.GetDb();
            foreach (var item in db.PriceUpdateSelects)
                db.PriceUpdateSelects.Remove(item);
            try
            {
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error removing PriceUpdate records in RemoveUnselectedUpdates", ex);
                MessageBox.Show("Error removing unselected price update records", "Remove Unselected updates",
                     MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Always returns true, after the staging table has been emptied.
        /// </summary>
        public bool Close()
        {
            RemoveAllUpdates();
            return true;
        }
    }
}
