/*
 * Reads, once in the constructor and synchronously, the media item links stored under the given
 * pack's stock code, then exposes them as one list for binding. Nothing reloads them later.
 */
using System.Collections.Generic;
using System.ComponentModel;
using eduReader.Models;
using eduReader.Helpers;

namespace eduReader.ViewModels
{
    /// <summary>
    /// The stored media of one downloaded media pack, for the pack's item list.
    /// </summary>
    class ResourceItemPageViewModel : INotifyPropertyChanged
    {
        private List<MediaItemPageDisplayType> _resourceMediaItems;
        public List<MediaItemPageDisplayType> ResourceMediaItems
        {
            get { return _resourceMediaItems; }
            set { _resourceMediaItems = value; OnPropertyChanged("ResourceMediaItems"); }
        }

        public ResourceItemPageViewModel(UserResourceLicences ResourceItem)
        {
            ResourceMediaItems = Database.GetMediaItemLinksOfProduct(ResourceItem.FK_ProductContentStockCode);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
