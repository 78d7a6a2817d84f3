using System;
using System.Linq;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// The top level Sage Business Object
    /// </summary>
    public abstract class SdoBusObBase : SdoBase
    {
        public abstract string SdoRecordType { get; }

        /// <summary>
        /// This is the name of the property that holds the Code attribute for the external record
        /// e.g. Customer Code 
        /// </summary>
        public abstract string RecordKey { get; }

        public abstract ISdoBusObWrapper CreateSdoWrapper();

        public abstract void Refresh();

        /// <summary>
        /// Save 
        /// </summary>
        public bool Save()
        {
            bool result = false;
            // Only an updated object is saved; an updated one that is neither new nor read from
            // Sage falls through and returns false with SaveError unchanged.
            switch (EditStatus)
            {
                case SdoEditStatus.NotUpdated:
                    SaveError = "Object was not updated, nothing to save";
                    result = false;
                    break;
                case SdoEditStatus.Updated:
                    switch (ReadStatus)
                    {
                        // A new object is created rather than updated, since no external record
                        // exists yet.
                        case SdoReadStatus.New:
                            result = CreateNewRecord();
                            break;
                        case SdoReadStatus.ReadFromSage:
                            result = EditRecord();
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Set attributes on the external wrapper to match those on this object
        /// </summary>
        protected bool EditRecord()
        {
            bool result = false;
            ISdoBusObWrapper wrapper = GetSdoObject();
            if (wrapper != null)
            {
                // Update the wrapper with properties in this instance that have been changed
                foreach (string property in this.UpdatedProperties)
                    wrapper.GetType().GetProperty(property).SetValue(wrapper, this.GetType().GetProperty(property).GetValue(this, null), null);

                // Try and save
                if (wrapper.Update())
                {
                    result = true; // success
                    ClearEditStatus();
                }
                else
                {
                    // The error text comes from the shared engine, so it reflects whatever call
                    // failed last.
                    SaveError = SdoRecordType + " update error " + Model.Sdo.Instance.Engine.LastError.Text;
                }

            }
            else
            {
                // can't update Sage
                SaveError = SdoRecordType + " could not find record " + this.GetType().GetProperty(RecordKey).GetValue(this, null);
            }
            return result;
        }

        /// <summary>
        /// Creates the external wrapper and loads it from this object
        /// Returns null if the wrapper could not be loaded
        /// </summary>
        public ISdoBusObWrapper GetSdoObject()
        {
            // A fresh wrapper is created on every call, so nothing is shared between saves.
            ISdoBusObWrapper wrapper = CreateSdoWrapper();
            if (wrapper.Load(this))
                return wrapper;

            return null;
        }

        /// <summary>
        /// Derived types that support creating records override this; otherwise saving a new object
        /// always fails.
        /// </summary>
        protected virtual bool CreateNewRecord()
        {
            SaveError = "CreateNewRecord not implemented";
            return false;
        }
    }
}
