/*
 * Three record classes mirror price list, nominal and bank records from the SdoEng workspace as
 * read-only objects built on SdoRecordBase. Each class supplies its record type name, its key
 * property and a map from its property names to the engine's field names. It also supplies a
 * nested wrapper that creates the engine object and passes Edit, Find, AddNew and Update straight
 * through. Refresh gets the wrapper from GetSdoObject, copies the engine's field values into
 * private fields through ReadFromSdo, marks the object as read, and then clears its edit status.
 */
using System;
using System.Collections.Generic;
using SdoEng;
using System.Diagnostics;
using System.Windows;

namespace SOLVOVIO.Model
{
  /// <summary>
  /// Price list record; each public property is read-only and changes only when ReadFromSdo copies
  /// values from an engine record.
  /// </summary>
  public class SdoPriceListRecord : SdoRecordBase
  {
    private int _recordNumber;
    private sbyte _currency;
    private string _name;
    private string _reference;
    private PriceListType _priceListType;

    /// <summary>
    /// Maps each public property name to its engine field name; the values are the same strings
    /// ReadFromSdo uses, so a renamed field must change in both places.
    /// </summary>
    static readonly Dictionary<string, string> FieldMap = new Dictionary<string, string>
                                              {
                                                {"Currency", "CURRENCY"},
                                                {"Name", "NAME"},
                                                {"Reference", "REFERENCE"},
                                                {"PriceListType", "TYPE"}
                                              };

    public override string SdoRecordType
    {
      get { return "PriceListRecord"; }
    }


    /// <summary>
    /// Names the property that identifies the record, which must also be a key in FieldMap for
    /// SdoFieldName to resolve it.
    /// </summary>
    public override string RecordKey
    {
      get { return "Reference"; }
    }


    public override ISdoRecordWrapper CreateSdoWrapper()
    {
      return new SdoPriceListRecordWrapper();
    }


    /// <summary>
    /// Adapter that lets the base class drive an engine PriceListRecord through ISdoRecordWrapper
    /// without knowing its concrete type.
    /// </summary>
    public class SdoPriceListRecordWrapper : ISdoRecordWrapper
    {
      internal readonly PriceListRecord Record;

      public SdoPriceListRecordWrapper()
      {
        // Creating the wrapper creates a new engine object in the shared workspace, so each
        // CreateSdoWrapper call yields a separate record object.
        Record = (PriceListRecord)Sdo.Instance.Workspace.CreateObject("PriceListRecord");
      }

      public bool Edit()
      {
        return Record.Edit();
      }

      public Fields Fields
      {
        get { return Record.Fields; }
      }

      /// <summary>
      /// Any exception from the engine is shown to the user and logged, then turned into false, so
      /// callers get false both when the engine refuses the update and when it throws.
      /// </summary>
      public bool Update()
      {
        try
        {
          return Record.Update();
        }
        catch (Exception ex)
        {
          MessageBox.Show("Problem updating PriceListRecord - " + ex.Message);
          NLog.LogManager.GetCurrentClassLogger().ErrorException("Error updating PriceListRecord", ex);
        }
        return false;
      }

      public bool Find(bool partial)
      {
        return Record.Find(partial);
      }

      public bool AddNew()
      {
        return Record.AddNew();
      }


    }


    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a property name not in FieldMap
    /// rather than returning null.
    /// </summary>
    public override string SdoFieldName(string propertyName)
    {
      return FieldMap[propertyName];
    }

    /// <summary>
    /// Each cast unboxes the field value, so it throws InvalidCastException unless the engine's
    /// boxed type matches exactly, for example an sbyte for CURRENCY and not an int.
    /// </summary>
    public void ReadFromSdo(PriceListRecord record)
    {
      _recordNumber = record.RecordNumber();

      _currency = (sbyte)record.Fields["CURRENCY"].Value;
      _name = (string)record.Fields["NAME"].Value;
      _reference = (string)record.Fields["REFERENCE"].Value;
      _priceListType = (PriceListType)record.Fields["TYPE"].Value;

      // Records that the values now come from the engine, so the base class can tell a loaded
      // object from an empty one.
      ReadStatus = SdoReadStatus.ReadFromSage;

      // Passes null rather than a property name so a single notification covers every value just
      // replaced.
      OnPropertyChanged(null);
    }


    /// <summary>
    /// Requires GetSdoObject to return this class's own wrapper; the assert only runs in debug
    /// builds, and otherwise a wrong or missing wrapper fails at wrapper.Record.
    /// </summary>
    public override void Refresh()
    {
      var wrapper = GetSdoObject() as SdoPriceListRecordWrapper;
      Debug.Assert(wrapper != null, "record == null");

      ReadFromSdo(wrapper.Record);
      // Edit status is cleared only after the reload, so the object stops reporting changes once
      // its fields match the engine again.
      ClearEditStatus();
    }

    public sbyte Currency
    {
      get { return _currency; }
    }

    public string Name
    {
      get { return _name; }
    }

    public string Reference
    {
      get { return _reference; }
    }

    public PriceListType PriceListType
    {
      get { return _priceListType; }
    }
  }


  /// <summary>
  /// Nominal account record, keyed by AccountRef; it follows the same read, refresh and wrapper
  /// pattern as the price list record.
  /// </summary>
  public class SdoNominalRecord : SdoRecordBase
  {
    private int _recordNumber;
    private string _accountRef;
    private sbyte _accountType;
    private double _balance;
    private string _name;

    /// <summary>
    /// Property to field-name map used by SdoFieldName; a property missing here cannot be resolved
    /// to a field.
    /// </summary>
    static readonly Dictionary<string, string> FieldMap = new Dictionary<string, string>
                                                            {
                                                              {"AccountRef", "ACCOUNT_REF"},
                                                              {"AccountType", "ACCOUNT_TYPE"},
                                                              {"Balance", "BALANCE"},
                                                              {"Name", "NAME"}
                                                            };

    public override string SdoRecordType
    {
      get { return "NominalRecord"; }
    }


    public override string RecordKey
    {
      get { return "AccountRef"; }
    }


    public override ISdoRecordWrapper CreateSdoWrapper()
    {
      return new SdoNominalRecordWrapper();
    }


    public class SdoNominalRecordWrapper : ISdoRecordWrapper
    {
      internal readonly NominalRecord Record;

      public SdoNominalRecordWrapper()
      {
        Record = (NominalRecord)Sdo.Instance.Workspace.CreateObject("NominalRecord");
      }

      public bool Edit()
      {
        return Record.Edit();
      }

      public Fields Fields
      {
        get { return Record.Fields; }
      }

      /// <summary>
      /// Same catch-and-return-false handling as the price list wrapper, with the message naming
      /// NominalRecord.
      /// </summary>
      public bool Update()
      {
        try
        {
          return Record.Update();
        }
        catch (Exception ex)
        {
          MessageBox.Show("Problem updating NominalRecord - " + ex.Message);
          NLog.LogManager.GetCurrentClassLogger().ErrorException("Error updating NominalRecord", ex);
        }
        return false;
      }

      public bool Find(bool partial)
      {
        return Record.Find(partial);
      }

      public bool AddNew()
      {
        return Record.AddNew();
      }


    }


    public override string SdoFieldName(string propertyName)
    {
      return FieldMap[propertyName];
    }

    /// <summary>
    /// Balance must come back boxed as a double and ACCOUNT_TYPE as an sbyte, or the matching cast
    /// throws before any later field is read.
    /// </summary>
    public void ReadFromSdo(NominalRecord record)
    {
      _recordNumber = record.RecordNumber();

      _accountRef = (string)record.Fields["ACCOUNT_REF"].Value;
      _accountType = (sbyte)record.Fields["ACCOUNT_TYPE"].Value;
      _balance = (double)record.Fields["BALANCE"].Value;
      _name = (string)record.Fields["NAME"].Value;

      // The read status and change notification are set only after all four fields are copied, so
      // a failed cast leaves both unchanged.
      ReadStatus = SdoReadStatus.ReadFromSage;

      OnPropertyChanged(null);
    }


    /// <summary>
    /// Same order as the other records: reload from the wrapper's engine object first, then clear
    /// the edit status.
    /// </summary>
    public override void Refresh()
    {
      var wrapper = GetSdoObject() as SdoNominalRecordWrapper;
      Debug.Assert(wrapper != null, "record == null");

      ReadFromSdo(wrapper.Record);
      ClearEditStatus();
    }

    public string AccountRef
    {
      get { return _accountRef; }
    }

    public sbyte AccountType
    {
      get { return _accountType; }
    }

    public double Balance
    {
      get { return _balance; }
    }

    public string Name
    {
      get { return _name; }
    }
  }


  /// <summary>
  /// Bank account record, keyed by AccountRef like the nominal record; all three of its fields are
  /// strings.
  /// </summary>
  public class SdoBankRecord : SdoRecordBase
  {
    private int _recordNumber;
    private string _accountRef;
    private string _name;
    private string _accountName;

    /// <summary>
    /// Holds only the three properties that ReadFromSdo fills; SdoFieldName can map only these
    /// names.
    /// </summary>
    static readonly Dictionary<string, string> FieldMap = new Dictionary<string, string>
                                                            {
                                                              {"AccountRef", "ACCOUNT_REF"},
                                                              {"Name", "NAME"},
                                                              {"AccountName", "ACCOUNT_NAME"}
                                                            };

    public override string SdoRecordType
    {
      get { return "BankRecord"; }
    }


    public override string RecordKey
    {
      get { return "AccountRef"; }
    }


    public override ISdoRecordWrapper CreateSdoWrapper()
    {
      return new SdoBankRecordWrapper();
    }


    public class SdoBankRecordWrapper : ISdoRecordWrapper
    {
      internal readonly BankRecord Record;

      public SdoBankRecordWrapper()
      {
        Record = (BankRecord)Sdo.Instance.Workspace.CreateObject("BankRecord");
      }

      public bool Edit()
      {
        return Record.Edit();
      }

      public Fields Fields
      {
        get { return Record.Fields; }
      }

      /// <summary>
      /// Failures are reported and logged as for the other wrappers, and false is returned.
      /// </summary>
      public bool Update()
      {
        try
        {
          return Record.Update();
        }
        catch (Exception ex)
        {
          MessageBox.Show("Problem updating BankRecord - " + ex.Message);
          NLog.LogManager.GetCurrentClassLogger().ErrorException("Error updating BankRecord", ex);
        }
        return false;
      }

      public bool Find(bool partial)
      {
        return Record.Find(partial);
      }

      public bool AddNew()
      {
        return Record.AddNew();
      }


    }


    public override string SdoFieldName(string propertyName)
    {
      return FieldMap[propertyName];
    }

    /// <summary>
    /// Each string cast accepts a null field value, so Name or AccountName can end up null here
    /// without an exception.
    /// </summary>
    public void ReadFromSdo(BankRecord record)
    {
      _recordNumber = record.RecordNumber();

      _accountRef = (string)record.Fields["ACCOUNT_REF"].Value;
      _name = (string)record.Fields["NAME"].Value;
      _accountName = (string)record.Fields["ACCOUNT_NAME"].Value;

      ReadStatus = SdoReadStatus.ReadFromSage;

      OnPropertyChanged(null);
    }


    /// <summary>
    /// Expects the wrapper created by CreateSdoWrapper for this class; any other wrapper type casts
    /// to null.
    /// </summary>
    public override void Refresh()
    {
      var wrapper = GetSdoObject() as SdoBankRecordWrapper;
      Debug.Assert(wrapper != null, "record == null");

      ReadFromSdo(wrapper.Record);
      ClearEditStatus();
    }

    public string AccountRef
    {
      get { return _accountRef; }
    }

    public string Name
    {
      get { return _name; }
    }

    public string AccountName
    {
      get { return _accountName; }
    }
  }

}
