/*
 * Wraps one posted invoice line for editing and keeps its derived amounts consistent. The
 * constructors build a line that is empty, copied from a template line, a purchase-order message
 * line, or an existing record. Setting the product code pulls defaults from the stock cache.
 * Changes to quantity, price, discount or tax code run CalcValues, which recomputes discount, net
 * and VAT in the entity. EditCmd snapshots the line through Context before the editor opens, and
 * Close can restore that snapshot.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using NLog;
using SOLVOVIO.Model;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace SOLVOVIO.ViewModel
{
  class InvoiceItemDetailViewModel: WorkspaceViewModel, System.ComponentModel.IDataErrorInfo
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly PostedInvoiceDtl _invoiceDtl;
    /// <summary>
    /// Snapshot taken by EditCmdExecuted. Close(true) writes it back, so it must have been captured
    /// first.
    /// </summary>
    private PostedInvoiceDtl _oldValues;
    private SdoStockRecord _stockRecord;
    #region Constructor
    /// <summary>
    /// A new line starts at quantity 1 with zero amounts. Both override flags are off, so a chosen
    /// product fills in its nominal and tax codes.
    /// </summary>
    public InvoiceItemDetailViewModel() : this(new PostedInvoiceDtl())
    {
      _invoiceDtl.QUANTITY = 1.0;
      _invoiceDtl.TAX_AMOUNT = 0.0;
      _invoiceDtl.NET_AMOUNT = 0.0;
      _invoiceDtl.DISCOUNT_RATE = 0.0;
      _invoiceDtl.DISCOUNT_AMOUNT = 0.0;
      OverrideNomCode = false;
      OverrideTaxCode = false;
    }

    /// <summary>
    /// Copies each template field. Description and both comments pass through AutoText.Convert with
    /// the invoice date and the template's posted count, then are trimmed to 60 characters. TEXT is
    /// converted but not trimmed, and missing discounts become 0.0.
    /// </summary>
    public InvoiceItemDetailViewModel(TemplateDtl templateDtl, DateTime invoiceDate, TemplateMst templateMst)
    {
      var nopo = templateMst.NoOfInvPosted;
      _invoiceDtl = new PostedInvoiceDtl
      {
        TempNumber = templateDtl.TempNumber,
        ITEM_NUMBER = templateDtl.ITEM_NUMBER,
        SERVICE_FLAG = templateDtl.SERVICE_FLAG,
        STOCK_CODE = templateDtl.STOCK_CODE,
        UNIT_OF_SALE = templateDtl.UNIT_OF_SALE,
        DESCRIPTION = DbHelper.TrimComment(AutoText.Convert(templateDtl.DESCRIPTION, invoiceDate, nopo),60),
        TEXT = AutoText.Convert(templateDtl.TEXT, invoiceDate, nopo),
        COMMENT_1 = DbHelper.TrimComment(AutoText.Convert(templateDtl.COMMENT_1, invoiceDate, nopo),60),
        COMMENT_2 = DbHelper.TrimComment(AutoText.Convert(templateDtl.COMMENT_2,invoiceDate,nopo),60),
        QUANTITY = templateDtl.QUANTITY,
        UNIT_PRICE = templateDtl.UNIT_PRICE,
        DISCOUNT_RATE = templateDtl.DISCOUNT_RATE ?? 0.0,
        DISCOUNT_AMOUNT = templateDtl.DISCOUNT_AMOUNT ?? 0.0,
        NET_AMOUNT = templateDtl.NET_AMOUNT,
        TAX_CODE = templateDtl.TAX_CODE,
        TAX_RATE = templateDtl.TAX_RATE,
        TAX_AMOUNT = templateDtl.TAX_AMOUNT,
        NOMINAL_CODE = templateDtl.NOMINAL_CODE,
        DEPT_NUMBER = templateDtl.DEPT_NUMBER,
        DEPT_NAME = templateDtl.DEPT_NAME,
        JOB_NUMBER = templateDtl.JOB_NUMBER,
        FULL_NET_AMOUNT = templateDtl.FULL_NET_AMOUNT,
        GROSS_AMOUNT = templateDtl.GROSS_AMOUNT,
        DELIVERY_DATE = templateDtl.DELIVERY_DATE,
        ADD_DISC_RATE = templateDtl.ADD_DISC_RATE,
        DateCreated = templateDtl.DateCreated,
        Status = templateDtl.Status,
        RejectStatus = templateDtl.RejectStatus,
        ProjectID = templateDtl.ProjectID,
        JobReference = templateDtl.JobReference
      };
    }

    /// <summary>
    /// Builds a zero-valued line for the template's purchase order. Stock code "M" makes IsMessage
    /// true, so CalcValues leaves its amounts alone and ValidationPassed accepts it.
    /// </summary>
    public InvoiceItemDetailViewModel(String StrM, DateTime invoiceDate, TemplateMst templateMst)
    {
     _invoiceDtl = new PostedInvoiceDtl
      {
        TempNumber = templateMst.TempNumber,
        ITEM_NUMBER = 999,
        SERVICE_FLAG = 2,
        STOCK_CODE = "M",
        UNIT_OF_SALE = "",
        DESCRIPTION = "Purchase order " + templateMst.PO_NO + " From " + Convert.ToString(templateMst.PO_START_DATE)
                                + " to " + Convert.ToString(templateMst.PO_END_DATE),
        TEXT = "",
        COMMENT_1 = "",
        COMMENT_2 = "",
        QUANTITY = 0.0,
        UNIT_PRICE = 0.0,
        DISCOUNT_RATE = 0.0,
        DISCOUNT_AMOUNT = 0.0,
        NET_AMOUNT = 0.0,
        TAX_CODE = "",
        TAX_RATE = 0.0,
        TAX_AMOUNT = 0.0,
        NOMINAL_CODE ="",
        DEPT_NUMBER = 0,
        DEPT_NAME ="",
        JOB_NUMBER = "",
        FULL_NET_AMOUNT = 0.0,
        GROSS_AMOUNT = 0.0,
        DELIVERY_DATE = DateTime.Today,
        ADD_DISC_RATE = 0.0,

        DateCreated = DateTime.Today,
        Status = "",
        RejectStatus = "",
        ProjectID = 0,
        JobReference = ""
      };
    
    }

    public InvoiceItemDetailViewModel(PostedInvoiceDtl invoiceDtl)
    {
      _invoiceDtl = invoiceDtl;
    }
    #endregion

    /// <summary>
    /// Must be set before EditCmd runs or Close reverts, since both reach the entry through it.
    /// </summary>
    public RepeatBillingDB Context { get; set; }

    #region EditCmd
    RelayCommand _editCmd;

    public ICommand EditCmd
    {
      get
      {
        return _editCmd ?? (_editCmd = new RelayCommand(param => EditCmdExecuted(), param => EditCmdCanExecute()));
      }
    }

    private bool EditCmdCanExecute()
    {
      return !string.IsNullOrEmpty(_invoiceDtl.STOCK_CODE);
    }

    private void EditCmdExecuted()
    {
      _oldValues = Context.Entry(_invoiceDtl).CurrentValues.ToObject() as PostedInvoiceDtl;
      ViewController.EditInvoiceItemDetail(this);
    }
    #endregion

    public bool OverrideTaxCode { get; set; }

    public bool OverrideNomCode { get; set; }

    /// <summary>
    /// False when there is no stock code or the code is not in the stock cache. Otherwise true
    /// unless the record's ItemType is 2.
    /// </summary>
    public bool IsProduct
    {
      get {
        if (string.IsNullOrEmpty(InvoiceDtl.STOCK_CODE)) return false;
        SdoStockRecord stockRecord = Sdo.Instance.GetStockRecordFromCache(InvoiceDtl.STOCK_CODE);
        if (stockRecord == null) return false;
        return (stockRecord.ItemType != 2); 
                      }
    }

    public bool IsMessage
    {
      get { return (!string.IsNullOrEmpty(InvoiceDtl.STOCK_CODE)  && InvoiceDtl.STOCK_CODE == "M"); }
    }

    public int? TempNumber
    {
      get { return _invoiceDtl.TempNumber; }
      set
      {
        _invoiceDtl.TempNumber = value;
      }
    }

    public string ProductCode
    {
      get { return _invoiceDtl.STOCK_CODE; }
      set
      {
        // A code missing from the stock cache, or the same as the current code, leaves the line
        // unchanged.
        _stockRecord = Sdo.Instance.GetStockRecordFromCache(value);
        if (_stockRecord == null) return;
        if (_invoiceDtl.STOCK_CODE == value) return;
        Logger.Info("Setting Stock Code:" + value);
        string previousStockCode = _invoiceDtl.STOCK_CODE;
        _invoiceDtl.STOCK_CODE = value;
        // SERVICE_FLAG follows IsProduct, which already reads the new code: 0 for products,
        // otherwise 2.
        if (IsProduct)
          _invoiceDtl.SERVICE_FLAG = (short)0;
        else
          _invoiceDtl.SERVICE_FLAG = (short)2;
        OnPropertyChanged("ProductCode");
        OnPropertyChanged("IsMessage");
        OnPropertyChanged("IsProduct");
        if (IsMessage && previousStockCode != value)
        {
          // Queued at background priority so that the editor opens after this setter and the
          // current binding update have finished.
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(EditCmdExecuted));
        }
        else
        {


          Description = _stockRecord.Description;
          _invoiceDtl.UNIT_PRICE = (double?)_stockRecord.SalesPrice;
          UnitofSale = _stockRecord.UnitofSale;
          // Nominal code and department come from the stock record only when the record is not
          // New. The nominal code also respects OverrideNomCode.
          if (! OverrideNomCode && _stockRecord.ReadStatus !=  SdoReadStatus.New)
            NominalCode = _stockRecord.NominalCode;
          if (! OverrideTaxCode)
          {
            // The code is "T" plus the stock record's tax code, and the rate is looked up under
            // that combined code. An unknown code keeps the old rate.
            _invoiceDtl.TAX_CODE = "T" + _stockRecord.TaxCode;
            SdoTaxCode taxCodeRecord = Sdo.Instance.GetTaxCodeRecordFromCache(TaxCode);
            if (taxCodeRecord != null) TaxRate = taxCodeRecord.Rate;
            
          }
          if (_stockRecord.ReadStatus != SdoReadStatus.New)  DepartmentNumber = _stockRecord.DeptNumber;
          _invoiceDtl.QUANTITY = 1;
          _invoiceDtl.DISCOUNT_AMOUNT = 0;
          _invoiceDtl.DISCOUNT_RATE = 0;
          CalcValues();
          OnPropertyChanged("Price");
          OnPropertyChanged("TaxCode");
          OnPropertyChanged("Qty");
          OnPropertyChanged("DiscountAmount");
          OnPropertyChanged("DiscountRate");
          if (_stockRecord.ReadStatus == SdoReadStatus.New && previousStockCode != value)
          {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(EditCmdExecuted));
          }
        }
      }
    }

    /// <summary>
    /// Recomputes the discount, net and VAT from quantity, price, the stored discount percentage
    /// and the tax rate. Example: qty 3, price 10 and rate 10% give discount 3 and net 27. At tax
    /// rate 20 that net gives VAT 5.4.
    /// </summary>
    void CalcValues()
    {
      if (IsMessage) return;
      var netPrice = Qty * Price;
      // A NaN or infinite rate, which DiscountAmount produces when price times quantity is 0,
      // zeroes the net price so every amount below ends at 0.
      if(double.IsNaN(_invoiceDtl.DISCOUNT_RATE ?? 0.0)
          || double.IsInfinity(_invoiceDtl.DISCOUNT_RATE ?? 0.0))
        netPrice = 0.0;
      // DiscountRate is the stored percentage divided by 100, and a null rate gives a discount of
      // 0.
      _invoiceDtl.DISCOUNT_AMOUNT = Math.Round(netPrice * DiscountRate ?? 0,2);
      if (double.IsNaN(_invoiceDtl.DISCOUNT_AMOUNT ?? 0.0)
          || double.IsInfinity(_invoiceDtl.DISCOUNT_AMOUNT ?? 0.0))
        _invoiceDtl.DISCOUNT_AMOUNT = 0.0;
      // Example: net 20 at rate 150% gives 30, which is capped to 19.99, with rate 99.95 and net
      // 0.01. A net under 0.01, such as 0, makes the cap negative, so the discount and rate are
      // both zeroed.
      if (_invoiceDtl.DISCOUNT_AMOUNT > netPrice - 0.01)
      {
        // InvoicePro will not accept a discount amount over 99% of net price
        _invoiceDtl.DISCOUNT_AMOUNT = netPrice - 0.01;
        if (_invoiceDtl.DISCOUNT_AMOUNT < 0)
          {
            // Odd bug - do not apply discount
            _invoiceDtl.DISCOUNT_AMOUNT = 0;
            _invoiceDtl.DISCOUNT_RATE = 0;
          }
          else
          {
            _invoiceDtl.DISCOUNT_RATE = (_invoiceDtl.DISCOUNT_AMOUNT * 100) / (netPrice); // A bit odd
            _invoiceDtl.DISCOUNT_RATE = Math.Round((double) _invoiceDtl.DISCOUNT_RATE, 2);
          }
      }
      OnPropertyChanged("DiscountRate");
      OnPropertyChanged("DiscountAmount");
      Net = Math.Round(netPrice - DiscountAmount, 2);
      Vat = Math.Round(Net * (TaxRate / 100.0), 2);
      OnPropertyChanged("Net");
      OnPropertyChanged("Vat");

    }

    public void Refresh()
    {
      OnAllPropertyChanged();
    }

    #region Public properties
    public string Description
    {
      get { return _invoiceDtl.DESCRIPTION; }
      set
      {
        // Description and comments are trimmed to 60 characters by DbHelper.TrimComment.
        _invoiceDtl.DESCRIPTION = DbHelper.TrimComment(value,60);
        OnPropertyChanged("Description");
      }
    }

    public double Qty
    {
      get { return _invoiceDtl.QUANTITY ?? 0.0; }
      set
      {
        _invoiceDtl.QUANTITY = value;
        CalcValues();
        OnPropertyChanged("Qty");
      }
    }


    public int? ProjectID
    {
      get { return _invoiceDtl.ProjectID; }
      set
      {
        _invoiceDtl.ProjectID = value;
      }
    }

    public string JobReference
    {
      get { return _invoiceDtl.JobReference; }
      set
      {
        _invoiceDtl.JobReference = value;
      }
    }



    public double Price
    {
      get { return _invoiceDtl.UNIT_PRICE ?? 0.0; }
      set
      {
        _invoiceDtl.UNIT_PRICE = value;
        CalcValues();
        OnPropertyChanged("Price");
      }
    }


    public double Net
    {
      get { return _invoiceDtl.NET_AMOUNT ?? 0.0; }
      private set
      {
        _invoiceDtl.NET_AMOUNT = value;
        OnPropertyChanged("Net");
      }
    }

    public double Vat
    {
      get { return _invoiceDtl.TAX_AMOUNT ?? 0.0; }
      set
      {
        _invoiceDtl.TAX_AMOUNT = value;
        OnPropertyChanged("Vat");
      } 
    }
    public string Comment1
    {
      get { return _invoiceDtl.COMMENT_1; }
      set
      {
        _invoiceDtl.COMMENT_1 = DbHelper.TrimComment(value,60);
        OnPropertyChanged("Comment1");
      }
    }

    public string Comment2
    {
      get { return _invoiceDtl.COMMENT_2; }
      set
      {
        _invoiceDtl.COMMENT_2 = DbHelper.TrimComment(value,60);
        OnPropertyChanged("Comment2");
      }
    }

    public string UnitofSale
    {
      get { return _invoiceDtl.UNIT_OF_SALE; }
      set
      {
        _invoiceDtl.UNIT_OF_SALE = value;
        OnPropertyChanged("UnitofSale");
      }
    }

    public string NominalCode
    {
      get { return _invoiceDtl.NOMINAL_CODE; }
      set
      {
        _invoiceDtl.NOMINAL_CODE = value;
        OnPropertyChanged("NominalCode");
      }
    }

    public string TaxCode
    {
      get { return _invoiceDtl.TAX_CODE; }
      set
      {
        _invoiceDtl.TAX_CODE = value;
        // An unknown tax code is still stored, but the rate, the amounts and the notification stay
        // as they were.
        SdoTaxCode taxCode = Sdo.Instance.GetTaxCodeRecordFromCache(TaxCode);
        if (taxCode == null) return;
        TaxRate = taxCode.Rate;
        CalcValues();
        OnPropertyChanged("TaxCode");
      }
    }

    /// <summary>
    /// Setting the rate does not recalculate VAT. TaxCode calls CalcValues after setting it, and
    /// other callers must do the same for Vat to follow.
    /// </summary>
    public double TaxRate
    {
      get { return _invoiceDtl.TAX_RATE ?? 0.0; }
      set
      {
        _invoiceDtl.TAX_RATE = value;
        OnPropertyChanged("TaxRate");
      }
    }


    public short? DepartmentNumber
      {
        get { return _invoiceDtl.DEPT_NUMBER; }
        set
        {
          _invoiceDtl.DEPT_NUMBER = value;
          OnPropertyChanged("DepartmentNumber");
        }
      }


    public double DiscountAmount
    {
      get
      {
        return _invoiceDtl.DISCOUNT_AMOUNT ?? 0.0;
      }

      set
      {
        _invoiceDtl.DISCOUNT_AMOUNT = value ;
        // Turns the typed amount into a percentage of price times quantity, then CalcValues
        // recomputes the amount from that rounded percentage. Example: price 10, qty 3 and amount
        // 1 give rate 3.33 and amount 1.0. When price times quantity is 0, both end at 0.
        _invoiceDtl.DISCOUNT_RATE = (Math.Round(value*100/(Price*Qty),2));
        OnPropertyChanged("DiscountRate");
        CalcValues();
        OnPropertyChanged("DiscountAmount");
      }
    }


    /// <summary>
    /// Exposes the stored percentage as a fraction: stored 15 reads as 0.15, and setting 0.15
    /// stores 15.
    /// </summary>
    public double? DiscountRate
    {
      get
      {
        return _invoiceDtl.DISCOUNT_RATE/100.0;
      }
      set
      {
        _invoiceDtl.DISCOUNT_RATE = value * 100.0;
        CalcValues();
        OnPropertyChanged("DiscountRate");
      }
    }
    #endregion	// Public properties


    protected override void OnPropertyChanged(string propertyName)
    {
      // Every notification marks the line as needing a save, including those raised while
      // CalcValues or ProductCode update amounts.
      _saveNeeded = true;
      base.OnPropertyChanged(propertyName);
    }


    private bool _saveNeeded;
    protected bool SaveNeeded
    {
      get
      {
        return _saveNeeded;
      }
    }
    public PostedInvoiceDtl InvoiceDtl
    {
      get { return _invoiceDtl; }
    }

    /// <summary>
    /// Reverts only when dontsave is true and a notification has been raised since construction or
    /// the last revert. It writes the snapshot back into the entity and refreshes the bindings.
    /// </summary>
    public void Close(bool dontsave)
    {
      if (SaveNeeded && dontsave)
      {
        // Revert back..
        var dbEntity = Context.Entry(InvoiceDtl);
        dbEntity.CurrentValues.SetValues(_oldValues);
        OnAllPropertyChanged();
        _saveNeeded = false;
      }
    }

    #region IDataErrorInfo Members
    /// <summary>
    /// Returns a message for an empty nominal or tax code and for a price or quantity not above 0.
    /// Any other column, or a valid value, gives null.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        string result = null;
        if (columnName == "NominalCode")
        {
          if (string.IsNullOrEmpty(NominalCode))
            result = "Please enter Nominal code";
        }
        if (columnName == "TaxCode")
        {
          if (String.IsNullOrEmpty(TaxCode))
            result = "Please enter Tax code";
        }
        if (columnName == "Price")
        {
          if (Price <= 0)
            result = "Price must be more than 0";
        }
        if (columnName == "Qty")
        {
          if (Qty <= 0)
            result = "Qty must be more than 0";
        }

        return result;
      }
    }

    public string Error
    {
      get; private set;
    }
    #endregion

    internal bool ValidationPassed()
    {
      // Message lines need none of the four fields. Other lines pass only when the indexer gives
      // no message for each field.
      if (IsMessage) return true;
      string[] validationFields = {"NominalCode", "TaxCode", "Price", "Qty"};
      if (validationFields.All(validationField => string.IsNullOrEmpty(this[validationField]))) return true;
      return false;
    }

  }
}
