// Stand-in for CarouselView.FormsPlugin: CarouselViewControl shows its ItemTemplate for ItemsSource[Position].
using System.Collections;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        /// <summary>
        /// ShowIndicators and AnimateTransition are stored but change nothing in this stub. The
        /// plugin's control uses them to draw position indicators and to animate page changes, and
        /// it also lets the user swipe between items.
        /// </summary>
        public bool ShowIndicators { get; set; }
        public bool AnimateTransition { get; set; }

        void ShowCurrent()
        {
            var items = ItemsSource as IList;
            if (items == null || ItemTemplate == null || Position < 0 || Position >= items.Count)
                return;
            var view = (View)ItemTemplate.CreateContent();
            view.BindingContext = items[Position];
            Content = view;
        }
    }
}
