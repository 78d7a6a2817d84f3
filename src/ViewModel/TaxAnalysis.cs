/*
 * Keeps running net and VAT totals for one tax code. The code's record is taken from the Sdo cache
 * when the object is built. Its ID, rate and description are read from that record. Setting either
 * total raises a property-change notification.
 */
namespace SOLVOVIO.ViewModel
{
  using Model;
  using System;
  using System.Windows.Controls;

  class TaxAnalysis : ViewModelBase
  {
    private readonly SdoTaxCode _taxCode;

    public TaxAnalysis(string taxCode)
    {
      // TaxCode, Rate and Description all read from this stored record rather than from the cache
      // again.
      _taxCode = Sdo.Instance.GetTaxCodeRecordFromCache(taxCode);
    }

    /// <summary>
    /// Goes through the setters, so each total raises its own notification.
    /// </summary>
    public void Reset()
    {
      TotalNet = 0;
      TotalVat = 0;
    }

    public int TaxCode
    {
      get
      {
        return _taxCode.ID;
      }
    }

    public double Rate
    {
      get
      {
        return _taxCode.Rate;
      }
    }

    public string Description
    {
      get
      {
        return _taxCode.Description;
      }
    }

    double _totalNet;
    public double TotalNet
    {
      get
      {
        return _totalNet;
      }
      set
      {
        _totalNet = value;
        OnPropertyChanged("TotalNet");
      }
    }

    double _totalVat;
    public double TotalVat
    {
      get
      {
        return _totalVat;
      }
      set
      {
        _totalVat = value;
        OnPropertyChanged("TotalVat");
      }
    }

    public bool Include2013Features
    {
      get
      {
        // True only when Version is above 18; a Version of exactly 18 gives false.
        return Model.Sdo.Instance.Version > 18 ? true : false;
      }
    }

    public bool Include2016Features
    {
      get
      {
        // True only when Version is 22 or higher.
        return Model.Sdo.Instance.Version > 21 ? true : false;
      }
    }
  }
}
