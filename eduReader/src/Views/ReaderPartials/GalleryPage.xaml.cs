/*
 * A carousel with one full image view per media item, in list order, each given page number 0.
 */
using eduReader.Models;
using System.Collections.Generic;
using Xamarin.Forms;
namespace eduReader.Views.ReaderPartials
{
	public class GalleryPage : CarouselPage
	{
		public GalleryPage(List<PublisherMedia> ImagesToDisplay)
		{
			NavigationPage.SetHasBackButton(this, true);
			foreach (var image in ImagesToDisplay)
			{
				var view = new ImageViewPage(image.FileName, image.Title, image.Description, image.Copyright, 0);
				Children.Add(view);
			}
		}
	}
}
