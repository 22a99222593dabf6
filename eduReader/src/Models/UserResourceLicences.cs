using System;
using System.ComponentModel;

using SQLite;

namespace eduReader.Models
{
    /// <summary>
    /// A media pack licence of the user, stored like UserLicences. ItemStatus and IsDownloading
    /// change while the pack is listed, so they raise PropertyChanged for the list rows.
    /// </summary>
    public class UserResourceLicences : INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int OfflineId { get; set; }
        public int Id { get; set; }
        public string ProductName { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string FK_ProductContentStockCode { get; set; }
        public string imageNameLocation { get; set; }
        public bool IsDownloaded { get; set; }
        public bool AlreadySavedLocal { get; set; }

        private bool _isDownloading;
        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { _isDownloading = value; OnPropertyChanged("IsDownloading"); }
        }

        private string _itemStatus;
        public string ItemStatus
        {
            get { return _itemStatus; }
            set { _itemStatus = value; OnPropertyChanged("ItemStatus"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
