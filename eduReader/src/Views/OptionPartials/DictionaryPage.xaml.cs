/*
 * Lets the user look up dictionary words and open a detail page for any result. Pressing enter in
 * the search box and tapping the search button both send the box's text to Search. Search checks
 * the length, then either filters a locally stored dictionary when there is no connection or asks
 * the remote service, with case matching taken from the picker. The results fill the list view,
 * and selecting a row pushes a DictionaryWordPage. Scrolling the list or tapping the close button
 * fades out the word description card.
 */
using eduReader.Helpers;
using eduReader.Models;
using Plugin.Toasts;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views.OptionPartials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DictionaryPage : ContentPage
    {
        #region PrivateVariables
        /// <summary>
        /// Shows the short warning and error messages that Search raises.
        /// </summary>
        private IToastNotificator notificator = DependencyService.Get<IToastNotificator>();
        /// <summary>
        /// Starts true. While it stays true, OnDisappearing skips all teardown, including the base
        /// call.
        /// </summary>
        private bool IgnoreDissapearing = true;
        /// <summary>
        /// Makes sure the offline files are read from storage only on the first offline search.
        /// Every later offline search reuses DictionaryDefinitionList.
        /// </summary>
        private bool HasLoadedOfflineDictionary;
        List<DictionaryDefinition> DictionaryDefinitionList;
        #endregion

        #region Constructor
        public DictionaryPage()
        {
            InitializeComponent();
            // Index 0 means case-insensitive and index 1 means case-sensitive. Search maps these
            // when it calls the remote service.
            matchCase.SelectedIndex = 0;
            txtSearchTerm.Completed += TxtSearchTerm_Completed;
            btnSearchDictionary.Clicked += SearchDictionary;
            lstViewDefinitions.ItemSelected += DefinitionSelected;
            lstViewDefinitions.ItemAppearing += LstViewDefinitions_ItemAppearing;
            TapGestureRecognizer CloseButtonGesture = new TapGestureRecognizer();
            CloseButtonGesture.Tapped += BtnCloseDefinitionCardGesture_Tapped;
            btnCloseDefinitionCard.GestureRecognizers.Add(CloseButtonGesture);
        }
        #endregion

        #region EventHandler
        private void BtnCloseDefinitionCardGesture_Tapped(object sender, EventArgs e)
        {
            HideCard();
        }

        private void LstViewDefinitions_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            HideCard();
        }

        private async void DefinitionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection below raises ItemSelected again with a null item.
                // Returning here stops that second event from pushing a page.
                if (e.SelectedItem == null)
                {
                    return;
                }
                var Definition = e.SelectedItem as DictionaryDefinition;
                ((ListView)sender).SelectedItem = null;
                await Navigation.PushAsync(new DictionaryWordPage(Definition));
            }
            catch (Exception ex)
            {
            }
        }

        private async void HideCard()
        {
            try
            {
                // Checking the opacity stops the fade from running again on a card that is already
                // hidden. This matters because every item that appears in the list calls this
                // method.
                if (crdWordDescription.Opacity > 0)
                {
                    await crdWordDescription.FadeTo(0);
                    // The card is hidden only after the fade finishes, so the animation stays
                    // visible.
                    crdWordDescription.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void TxtSearchTerm_Completed(object sender, EventArgs e)
        {
            string SearchTerm = txtSearchTerm.Text;
            Search(SearchTerm);
        }

        private void SearchDictionary(object sender, EventArgs e)
        {
            string SearchTerm = txtSearchTerm.Text;
            Search(SearchTerm);
        }
        #endregion

        #region Methods

        private async void Search(string SearchTerm)
        {
            try
            {
                // The loading indicator is shown and the button is disabled before any check.
                // Every return path, including the too-short case, still passes through finally,
                // which restores them.
                stckLoading.IsVisible = true;
                lstViewDefinitions.IsVisible = false;
                btnSearchDictionary.IsEnabled = false;
                // For example, "ca" fails this check and "cat" passes. Whitespace-only input is
                // rejected even when it is three or more characters long.
                if (string.IsNullOrWhiteSpace(SearchTerm) || SearchTerm.Length < 3)
                {
                    await notificator.Notify(ToastNotificationType.Warning, "Warning", "Please Ensure That Your Search Term Has At Least Three Letters", TimeSpan.FromSeconds(1));
                    return;
                }
                bool IsConnected = await ConnectivityHelper.IsConnected();
                if(!IsConnected)
                {
                    if (!HasLoadedOfflineDictionary)
                    {
                        DictionaryDefinitionList = StorageHelper.ReadOfflineDictionaryFiles();
                        HasLoadedOfflineDictionary = true;
                    }
                    // The offline search upper-cases the term and matches it with a case-sensitive
                    // Contains on each Word. It returns before the picker is read, so the
                    // match-case choice has no effect offline.
                    string Term = SearchTerm.ToUpper();
                    var ListDefinitions = DictionaryDefinitionList.Where(x => x.Word.Contains(Term)).ToList();
                    lstViewDefinitions.ItemsSource = ListDefinitions;
                    return;
                }
                bool SearchCase = false;
                var SelectedIndex = matchCase.SelectedIndex;
                // Any index other than 1, including -1 when nothing is selected, leaves SearchCase
                // false.
                switch (SelectedIndex)
                {
                    case 0:
                        SearchCase = false;
                        break;
                    case 1:
                        SearchCase = true;
                        break;
                }
                var Definitions = await RestService.GetDictionaryDefinition(SearchTerm, SearchCase);
                lstViewDefinitions.ItemsSource = Definitions;
            }
            catch (Exception ex)
            {
                await notificator.Notify(ToastNotificationType.Error, "Error", "Something Went Wrong, Please Try Again", TimeSpan.FromSeconds(1));
            }
            finally
            {
                stckLoading.IsVisible = false;
                lstViewDefinitions.IsVisible = true;
                btnSearchDictionary.IsEnabled = true;
            }
       }
        #endregion
        protected override void OnDisappearing()
        {
            // When the flag is false, the page releases its content and the cached offline list
            // and forces a collection. The next offline search would then need the list loaded
            // again.
            if (!IgnoreDissapearing)
            {
                base.OnDisappearing();
                this.Content = null;
                DictionaryDefinitionList = null;
                GC.Collect();
            }
        }
    }
}
