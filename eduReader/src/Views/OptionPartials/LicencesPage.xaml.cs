/*
 * Shows a fixed list of open-source components with their licences. Tapping a row opens that
 * component's project URL. The list is set as the ItemsSource once, when the page is built. After
 * each tap the selection is cleared so rows behave like buttons.
 */
using eduReader.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace eduReader.Views.OptionPartials
{
	public partial class LicencesPage : ContentPage
	{
		public LicencesPage ()
		{
			InitializeComponent ();

            licsPageView.ItemsSource = GetLicenceList();

            licsPageView.ItemSelected += HandleItemSelected;
		}

        void HandleItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises ItemSelected again with a null item, and this
            // check ends that second call.
            if (e.SelectedItem == null)
                return;

            // The Url must be an absolute URI string, or the System.Uri constructor throws.
            Device.OpenUri(new System.Uri((e.SelectedItem as OpenSourceLicence).Url));

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// A new list is built on each call, and its entry order is the display order. The Licence
        /// values are display text only and are not parsed.
        /// </summary>
        private List<OpenSourceLicence> GetLicenceList()
        {
            var licenceList = new List<OpenSourceLicence>
            {
                new OpenSourceLicence
                 {
                     Name = "PCL Storage", Licence = "Microsoft Public License (Ms-PL)", Url = "https://github.com/dsplaisted/PCLStorage"
                 },
            new OpenSourceLicence
                 {
                     Name = "Device Info", Licence = "The MIT License (MIT)", Url = "https://github.com/jamesmontemagno/Xamarin.Plugins/tree/master/DeviceInfo"
                 },
            new OpenSourceLicence
                 {
                     Name = "Newtonsoft Json", Licence = "The MIT License (MIT)", Url = "https://github.com/JamesNK/Newtonsoft.Json"
                 },
            new OpenSourceLicence
                 {
                     Name = "PDF.JS", Licence = "Apache License  Version 2.0, January 2004", Url = "https://github.com/mozilla/pdf.js"
                 },
            new OpenSourceLicence
                 {
                     Name = "PCL Crypto", Licence = "Microsoft Public License (Ms-PL)", Url = "https://github.com/aarnott/pclcrypto"
                 },
            new OpenSourceLicence
                 {
                     Name = "ModernHttpClient", Licence = "Open Source", Url = "https://github.com/paulcbetts/ModernHttpClient"
                 },
            new OpenSourceLicence
                 {
                     Name = "PCL SQLite", Licence = "Open", Url = "https://github.com/praeclarum/sqlite-net"
                 },
            new OpenSourceLicence
                 {
                     Name = "PCL SQLite Raw", Licence = "Apache License  Version 2.0, January 2004", Url = "https://github.com/ericsink/SQLitePCL.raw"
                 }
            };

            return licenceList;
        }

    }
}
