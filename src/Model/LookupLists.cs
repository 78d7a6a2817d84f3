/*
 * Defines the PriceUpdate row model, which raises change notifications for two editable wrapper
 * properties, plus metadata classes that mark Timestamp properties with the [Timestamp] attribute.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// MetadataType links PriceUpdateMetadata, whose [Timestamp] attribute applies to the Timestamp
    /// property here.
    /// </summary>
    [MetadataType(typeof(PriceUpdateMetadata))]
    public class PriceUpdate : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged; 

        /// <summary>
        /// The handler is copied first, so a subscriber removed between the null check and the call
        /// cannot cause a null reference.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reads and writes newprice but announces the change as UpdatingNewPrice; setting newprice
        /// directly raises no event.
        /// </summary>
        public double? UpdatingNewPrice
        {
            get { return newprice; }
            set { newprice = value; OnPropertyChanged("UpdatingNewPrice"); }
        }
        public DateTime? UpdatingUpdateEffectiveDate
        {
            get { return updateeffectivedate; }
            set { updateeffectivedate = value; OnPropertyChanged("UpdatingUpdateEffectiveDate"); }
        }
        /// <summary>
        /// Computed from status, whose setter raises no event, so a binding to StatusText is not
        /// told when status changes.
        /// </summary>
        public string StatusText
        {
            // A true status means the update has been applied.
            get { return status ? "Completed" : "Pending"; }
        }


        public int updatenumber { get; set; }

        public int? templatenumber { get; set; }

        public int? ItemNumber { get; set; }

        public string templatename { get; set; }

        public DateTime? updateeffectivedate { get; set; }

        public string productcode { get; set; }

        public double? oldprice { get; set; }

        public double? newprice { get; set; }

        public bool status { get; set; }

        public string customername { get; set; }

        public string accountid { get; set; }

        public DateTime? DateApplied { get; set; }

        public bool updateappliedtotemplate { get; set; }

        public byte[] Timestamp { get; set; }
    }

}

namespace SOLVOVIO.Model
{
    public class AppLockMetadata
    {
        [Timestamp]
        public byte[] Timestamp { get; set; }
    }
}

namespace SOLVOVIO.Model
{
    public class PriceUpdateMetadata
    {
        [Timestamp]
        public byte[] Timestamp { get; set; }
    }
}
