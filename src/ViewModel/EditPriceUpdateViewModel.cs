/*
 * Edits one price update record and writes it back to the database, prompting the user about
 * conflicts and unsaved changes. The constructor attaches the record to the context and snapshots
 * its values. SaveCmd and Close both use SaveCheck and Save, and RejectChanges restores the
 * snapshot. SavePriceCompleted marks the update as applied and saves it through SaveWithRetry,
 * which settles concurrency conflicts without asking by taking the store's values.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NLog;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Validation;
using Xceed.Wpf.Toolkit;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
  class EditPriceUpdateViewModel : WorkspaceViewModel
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly PriceUpdate _priceUpdate;
    private readonly PriceUpdate _oldPriceUpdate;
    /// <summary>
    /// Context from DbHelper.GetDb(). The record is attached to it in the constructor, so change
    /// tracking, SaveCheck's state test and the conflict refreshes all work on this instance.
    /// </summary>
    private readonly RepeatBillingDB _context;

    public EditPriceUpdateViewModel(PriceUpdate update)
    {
      _priceUpdate = update;
      _context = DbHelper.GetDb();
      _context.PriceUpdates.Attach(_priceUpdate);
      // Snapshot of the values as attached, taken before any edit. RejectChanges copies it back.
      _oldPriceUpdate = _context.Entry(_priceUpdate).CurrentValues.ToObject() as PriceUpdate;
    }

    public bool Pending
    {
      get { return !_priceUpdate.status; }
    }

    public PriceUpdate PriceUpdate
    {
      get { return _priceUpdate; }
    }

    /// <summary>
    /// Binds to the Updating fields rather than the stored updateeffectivedate. RejectChanges
    /// resets them from the snapshot.
    /// </summary>
    public DateTime? EffectiveDate
    {
      get
      {
        return PriceUpdate.UpdatingUpdateEffectiveDate;
      }
      set
      {
        PriceUpdate.UpdatingUpdateEffectiveDate = value;
      }
    }

    public double? NewPrice
    {
      get
      {
        return PriceUpdate.UpdatingNewPrice;
      }
      set
      {
        PriceUpdate.UpdatingNewPrice = value;
      }
    }

    RelayCommand _saveCmd;
    public ICommand SaveCmd
    {
      get
      {
        if (_saveCmd == null)
          _saveCmd = new RelayCommand(param => this.SaveCmdExecuted(param), param => SaveCmdCanExecute(param));
        return _saveCmd;
      }
    }

    /// <summary>
    /// Called when save button is clicked.
    /// </summary>
    public void SaveCmdExecuted(object param)
    {
      // Save appends one line per reason to this text, so the message box shows it as a heading
      // above the reasons. The view closes only after a successful save.
      string validationErrors = "Price update not saved";
      if (!this.Save(ref validationErrors))
        Xceed.Wpf.Toolkit.MessageBox.Show(validationErrors, "Cannot save Price Update");
      else
        base.OnRequestClose();
    }

    /// <summary>
    /// Marks the update as applied today and saves it without prompting. The values are set again
    /// before the second attempt because a concurrency failure in SaveWithRetry refreshes the
    /// entity from the store, which overwrites them.
    /// </summary>
    public void SavePriceCompleted()
    {
      this._priceUpdate.DateApplied = DateTime.Today;
      this._priceUpdate.updateappliedtotemplate = true;
      this._priceUpdate.status = true;
      if (!SaveWithRetry())
      {
        // Try again
        this._priceUpdate.DateApplied = DateTime.Today;
        this._priceUpdate.updateappliedtotemplate = true;
        this._priceUpdate.status = true;
        if (!SaveWithRetry())
        {
          Xceed.Wpf.Toolkit.MessageBox.Show("Problem saving price update");
          Logger.Error("Unexpected problem saving price update");
        }
      }
    }

    /// <summary>
    /// Puts the snapshot back as the current values, then copies the stored date and price into the
    /// Updating properties that the editor binds to.
    /// </summary>
    internal void RejectChanges()
    {
      _context.Entry(_priceUpdate).CurrentValues.SetValues(_oldPriceUpdate);
      _priceUpdate.UpdatingUpdateEffectiveDate = _oldPriceUpdate.updateeffectivedate;
      _priceUpdate.UpdatingNewPrice = _oldPriceUpdate.newprice;
    }

    /// <summary>
    /// Returns true only when SaveChanges succeeds. Otherwise validationErrors gains lines such as
    /// "\r\n Field:message", one for each validation error.
    /// </summary>
    public bool Save(ref string validationErrors)
    {
      bool success = false;
      try
      {
        _context.SaveChanges();
        success = true;
      }
      catch (DbUpdateConcurrencyException dbUpdateException)
      {
        if (Xceed.Wpf.Toolkit.MessageBox.Show("A colleague may have modified or deleted this record. Would you like to refresh from the database?",
                                "Save Record", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                                == MessageBoxResult.Yes)
        {

          ObjectContext ctx = ((IObjectContextAdapter)_context).ObjectContext;
          foreach (var entry in dbUpdateException.Entries)
          {
            ctx.Refresh(RefreshMode.StoreWins, entry.Entity);
          }
          // Update the UI
          OnAllPropertyChanged();
          // The StoreWins refresh leaves the entity matching the store, so marking it Modified
          // keeps SaveCheck true and lets the user save again over the refreshed values.
          _context.Entry(_priceUpdate).State = EntityState.Modified;
          validationErrors = validationErrors + "\r\nPlease review changes and try again";
        }
        else
        {
          validationErrors = validationErrors + "\r\nA more up to date record exists";
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.ToString(), ex);
        // Get the validation errors
        var errors = _context.GetValidationErrors();
        // These errors need to be shown to the user.
        foreach (DbEntityValidationResult entityErr in errors)
        {
          foreach (DbValidationError error in entityErr.ValidationErrors)
          {
            validationErrors = validationErrors + "\r\n " + error.PropertyName + ":" + error.ErrorMessage;
          }
        }
        Logger.Error(validationErrors);
      }
      return success;
    }

    /// <summary>
    /// The same save without any prompt. A conflict loads store values into the conflicting entries
    /// and returns false, so the caller must reapply its changes before retrying.
    /// </summary>
    public bool SaveWithRetry()
    {
      bool success = false;
      try
      {
        _context.SaveChanges();
        success = true;
      }
      catch (DbUpdateConcurrencyException dbUpdateException)
      {
        success = false;
        ObjectContext ctx = ((IObjectContextAdapter)_context).ObjectContext;
        foreach (var entry in dbUpdateException.Entries)
        {
          ctx.Refresh(RefreshMode.StoreWins, entry.Entity);
        }
      }
      catch (Exception ex)
      {
        success = false;
        Xceed.Wpf.Toolkit.MessageBox.Show("Unexpected problem saving price update");
        Logger.ErrorException("Unexpected problem price update", ex);
      }
      return success;
    }

    private bool SaveCmdCanExecute(object param)
    {
      return SaveCheck();
    }

    private bool SaveCheck()
    {
      // Saving is offered only for pending updates (status false) whose entry the context reports
      // as Modified.
      return (!_priceUpdate.status && _context.Entry(PriceUpdate).State == EntityState.Modified);
    }

    /// <summary>
    /// Returns true when closing should be cancelled. The user is asked only when SaveCheck finds
    /// pending edits. Answering No discards them through RejectChanges.
    /// </summary>
    public bool Close()
    {
      bool cancel = false;
      if (SaveCheck())
      {
        switch (Xceed.Wpf.Toolkit.MessageBox.Show("Do you want to save changes?", "Price Update", MessageBoxButton.YesNoCancel))
        {

          case MessageBoxResult.Yes:
            // The window is already closing, so the save raises no RequestClose. A failed save
            // shows why and cancels closing so the user's edits are not lost.
            string validationErrors = "Price update not saved";
            if (!Save(ref validationErrors))
            {
              Xceed.Wpf.Toolkit.MessageBox.Show(validationErrors, "Cannot save Price Update");
              cancel = true;
            }
            break;
          case MessageBoxResult.No:
            RejectChanges();
            break;
          case MessageBoxResult.Cancel:
            cancel = true;
            break;
        }
      }
      return cancel;

    }

  }

}
