/*
 * Saves a tracked object back to an SDO record through reflection. Save picks a path from
 * EditStatus and ReadStatus: it creates a new record for New objects and edits the found record
 * for loaded ones. Both paths copy only the names in UpdatedProperties, reading each property by
 * reflection and writing it to the field that SdoFieldName names. On success the edit status is
 * cleared. On failure Save returns false and SaveError holds a message ending in the engine's last
 * error text.
 */
using System;

namespace SOLVOVIO.Model
{
    public abstract class SdoRecordBase : SdoBase
    {
        public abstract string SdoRecordType { get; }
        public abstract string RecordKey { get; }
        /// <summary>
        /// Must map every name passed to PropertyUpdated, and the RecordKey property, to a field
        /// name.
        /// </summary>
        public abstract string SdoFieldName(string propertyName);
        public abstract ISdoRecordWrapper CreateSdoWrapper();

        public bool Save()
        {
            bool blnstatus = false;
            // An EditStatus or ReadStatus not listed below falls through with false and leaves
            // SaveError unchanged.
            switch (EditStatus)
            {
                case SdoEditStatus.NotUpdated:
                    SaveError = "Object was not updated, nothing to save";
                    blnstatus = false;
                    break;

                case SdoEditStatus.Updated:
                    switch (ReadStatus)
                    {
                        case SdoReadStatus.New:
                            blnstatus = CreateNewRecord();
                            break;

                        case SdoReadStatus.ReadFromSage:
                            blnstatus = EditRecord();
                            break;
                    }
                    break;
            }
            return blnstatus;
        }

        protected bool EditRecord()
        {
            bool blnstatus = false;
            // Looks the record up by its key first; null means no match was found.
            var sdoRecord = GetSdoObject();

            if (sdoRecord != null)
            {
                // Fields are written only after Edit succeeds, and nothing is committed until
                // Update.
                if (sdoRecord.Edit())
                {
                    foreach (string property in UpdatedProperties)
                    {
                        // Each name in UpdatedProperties must be a public property of the runtime
                        // type, because GetProperty returns null otherwise.
                        sdoRecord.Fields.Item(SdoFieldName(property)).Value = this.GetType().GetProperty(property).GetValue(this, null);
                    }
                    if (sdoRecord.Update())
                    {
                        blnstatus = true;
                        // Clearing only after a successful Update keeps the change list intact for
                        // a retry when the update fails.
                        ClearEditStatus();
                    }
                    else
                    {
                        SaveError = SdoRecordType + " update error " + Sdo.Instance.Engine.LastError.Text;
                    }
                }
                else
                {
                    SaveError = SdoRecordType + " edit error " + Sdo.Instance.Engine.LastError.Text;
                }
            }
            else
            {
                // The key value is read by reflection and concatenated, so a null key adds nothing
                // after the text.
                SaveError = SdoRecordType + " could not find record " + this.GetType().GetProperty(RecordKey).GetValue(this, null);
            }
            return blnstatus;

        }

        
        public ISdoRecordWrapper GetSdoObject()
        {
            var sdoObject = CreateSdoWrapper();
            // Writes the RecordKey property's value into the mapped key field, then Find(false)
            // positions the wrapper. The wrapper is returned only when a record matched.
            sdoObject.Fields.Item(SdoFieldName(RecordKey)).Value = this.GetType().GetProperty(RecordKey).GetValue(this, null);
            return sdoObject.Find(false) ? sdoObject : null;
        }


        /// <summary>
        /// Virtual, so a subclass can replace how new records are added.
        /// </summary>
        protected virtual bool CreateNewRecord()
        {
            bool blnStatus = false;
            var sdoRecord = CreateSdoWrapper();

            if (sdoRecord != null)
            {
                if (sdoRecord.AddNew())
                {
                    foreach (string property in UpdatedProperties)
                    {
                        sdoRecord.Fields.Item(SdoFieldName(property)).Value = this.GetType().GetProperty(property).GetValue(this, null);
                    }
                    if (sdoRecord.Update())
                    {
                        blnStatus = true;
                        // After a successful add the object counts as loaded, so the next Save
                        // edits the record instead of adding another.
                        ReadStatus = SdoReadStatus.ReadFromSage;
                        ClearEditStatus();
                    }
                    else
                    {
                        SaveError = SdoRecordType + " add new record error " + Sdo.Instance.Engine.LastError.Text;
                    }
                }
                else
                {
                    SaveError = SdoRecordType + " Error attempting to add new record " + Sdo.Instance.Engine.LastError.Text;
                }
            }
            else
            {
                SaveError = SdoRecordType + " Null record in Add New Sdo record " + this.GetType().GetProperty(RecordKey).GetValue(this, null);
            }
            return blnStatus;
        }

        /// <summary>
        /// Each subclass defines how its values are reloaded.
        /// </summary>
        public abstract void Refresh();
    }

}
