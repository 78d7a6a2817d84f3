/*
 * Base for objects that track their own edits. ReadStatus tells whether the object is new or was
 * loaded, and EditStatus tells whether anything changed. UpdatedProperties lists the changed
 * property names in the order they were set. Subclasses call PropertyUpdated from setters;
 * ClearEditStatus resets the list and status after a save.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SOLVOVIO.Model
{
    public class SdoBase : INotifyPropertyChanged
    {
        public SdoReadStatus ReadStatus
        {
            get;
            protected set;
        }

        public SdoEditStatus EditStatus
        {
            get;
            protected set;
        }

        public string SaveError
        {
            get;
            protected set;
        }

        public SdoBase()
        {
            // New objects start as New and NotUpdated, so Save on an untouched object returns
            // false.
            ReadStatus = SdoReadStatus.New;
            EditStatus = SdoEditStatus.NotUpdated;
        }

        private List<string> _updatedproperties;

        public List<string> UpdatedProperties
        {
            // The list is created lazily on first read, so it is never null. A property set twice
            // appears twice in it.
            get { return _updatedproperties ?? (_updatedproperties = new List<string>()); }
        }


        protected void PropertyUpdated(string property)
        {
            UpdatedProperties.Add(property);
            EditStatus = SdoEditStatus.Updated;
            OnPropertyChanged(property);
        }

        public void ClearEditStatus()
        {
            UpdatedProperties.Clear();
            EditStatus = SdoEditStatus.NotUpdated;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local avoids a race if the last subscriber leaves between
            // the null check and the call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
