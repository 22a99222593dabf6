/*
 * Lists the stored notes for one book and opens a selected note in ViewNotePage, passing this page
 * along. Leaving the page releases its content and list, except while a note page is being pushed.
 * DoExternalRefresh reloads the notes from the database with the saved stock code.
 */
using eduReader.Helpers;
using eduReader.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
namespace eduReader.Views.ReaderPartials
{
	public partial class BookNoteCollectionPage : ContentPage
	{
		string BookStockCode
		{
			get; set;
		}
		List<UserNotes> NotesList;
		/// <summary>
		/// True while a note page is being pushed, so OnDisappearing keeps the content.
		/// </summary>
		bool IgnoreDissapearing = false;
		public BookNoteCollectionPage(string StockCode, int PageNumber)
		{
			InitializeComponent();
			BookStockCode = StockCode;
			NotesList = Database.GetStoredNotesByStockCode(StockCode);
			// Only a null result shows the no-notes text.
			if (NotesList != null)
			{
				noteItemList.IsVisible = true;
				txtNoNotes.IsVisible = false;
				noteItemList.ItemsSource = NotesList;
			}
			else
			{
				noteItemList.IsVisible = false;
				txtNoNotes.IsVisible = true;
			}
			noteItemList.ItemSelected += NoteItemList_ItemSelected;
		}
		async void NoteItemList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			IgnoreDissapearing = true;
			if (e.SelectedItem == null)
				return;
			UserNotes Note = e.SelectedItem as UserNotes;
			((ListView)sender).SelectedItem = null;
			await Navigation.PushAsync(new ViewNotePage(Note, this)).ConfigureAwait(false);
			IgnoreDissapearing = false;
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (!IgnoreDissapearing)
			{
				// Drops the content and the list, then forces a collection to free the page's
				// memory.
				Content = null;
				NotesList = null;
				GC.Collect();
			}
		}
		public void DoExternalRefresh()
		{
			NotesList = Database.GetStoredNotesByStockCode(BookStockCode);
			noteItemList.ItemsSource = NotesList;
		}
	}
}
