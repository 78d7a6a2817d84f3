/*
 * Holds a read-only copy of a project record, filled from a nested wrapper over the engine's
 * project object through Refresh and ReadFromSdo; the wrapper loads a record by the value of the
 * ProjectID property named in RecordKey.
 */
#region Using Directives

using System.Diagnostics;

#endregion

namespace SOLVOVIO.Model
{
    #region SdoProject

    public class SdoProject : SdoBusObBase
    {
        #region lifecycle

        #endregion

        #region properties

        private int _projectID;
        private string _name;
        private string _reference;

        #endregion

        #region public interface

        public override string SdoRecordType
        {
            get { return "Project"; }
        }

        public override string RecordKey
        {
            get { return "ProjectID"; }
        }

        public override ISdoBusObWrapper CreateSdoWrapper()
        {
            return new SdoProjectWrapper();
        }

        /// <summary>
        /// Copies the three fields, sets ReadStatus and raises one change notification with a null
        /// property name.
        /// </summary>
        public void ReadFromSdo(SdoEng.Project record)
        {
            _projectID = record.ProjectID;
            _name = record.Name;
            _reference = record.Reference;

            ReadStatus = SdoReadStatus.ReadFromSage;
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Reloads before ClearEditStatus so the object ends matching the engine; a null wrapper is
        /// caught only by the debug assert.
        /// </summary>
        public override void Refresh()
        {
            SdoProjectWrapper w = GetSdoObject() as SdoProjectWrapper;
            Debug.Assert(w != null, "record == null");
            ReadFromSdo(w.Record);
            ClearEditStatus();
        }

        public int ProjectID
        {
            get { return _projectID; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Reference
        {
            get { return _reference; }
        }

        public class SdoProjectWrapper : ISdoBusObWrapper
        {
            /// <summary>
            /// One engine record per wrapper, assigned in the constructor; the setters below write
            /// straight through to it.
            /// </summary>
            internal readonly SdoEng.Project Record;

            public int ProjectID
            {
                get { return Record.ProjectID; }
                set { Record.ProjectID = value; }
            }

            public string Name
            {
                get { return Record.Name; }
                set { Record.Name = value; }
            }

            public string Reference
            {
                get { return Record.Reference; }
                set { Record.Reference = value; }
            }

            public SdoProjectWrapper()
            {
                // The explicit cast throws InvalidCastException if the workspace returns a
                // different type.
                Record = (SdoEng.Project) Sdo.Instance.Workspace.CreateProject();
            }

            public bool Update()
            {
                return Record.Update();
            }

            public bool Load(SdoBusObBase dataRecord)
            {
                // RecordKey is ProjectID, so a project whose ProjectID is 7 is looked up as
                // Record.Load(7), with the int boxed to object by GetValue.
                return Record.Load(dataRecord.GetType().GetProperty(dataRecord.RecordKey).GetValue(dataRecord, null));
            }
        }

        #endregion

        #region implementation

        #endregion

    }

    #endregion
}
