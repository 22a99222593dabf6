// The resource ids aapt generates from Resources/ on a phone build: the ones the head names, and the
// Styleable fields the designer file's static constructor fills.
namespace eduReader.droid
{
    public partial class Resource
    {
        /// <summary>
        /// Resource is in eduReader.droid, the same namespace as VideoHelper, so VideoHelper
        /// reaches Resource.Drawable without a using.
        /// </summary>
        public static class Drawable
        {
            /// <summary>
            /// VideoHelper uses this as the small icon of its download notification. As a const,
            /// the value is copied into each caller at compile time.
            /// </summary>
            public const int ic_launcher = 0x7f020000;
        }

        public static class Id
        {
            public const int mVideoView = 0x7f080000;
        }

        public static class Layout
        {
            /// <summary>
            /// Layout ids must stay distinct; two layouts sharing a value would make one inflate in
            /// place of the other.
            /// </summary>
            public const int toolbar = 0x7f030000;
            public const int tabs = 0x7f030001;
            public const int activity_videoplayer = 0x7f030002;
        }

        public static class Raw
        {
            /// <summary>
            /// Raw entries name files kept unprocessed among the resources, here two certificate
            /// files.
            /// </summary>
            public const int USERTrustRSACertificationAuthority = 0x7f050000;
            public const int ComodoRSAAuthority = 0x7f050001;
        }

        public partial class Styleable
        {
            /// <summary>
            /// These are plain static fields, not const or readonly, so they can be assigned after
            /// declaration. Each one is null until that happens.
            /// </summary>
            public static int[]
                ActionBar, ActionBarLayout, ActionMenuItemView, ActionMode, ActivityChooserView, AlertDialog,
                AppBarLayout, AppBarLayoutStates, AppBarLayout_Layout, AppCompatImageView, AppCompatSeekBar,
                AppCompatTextHelper, AppCompatTextView, AppCompatTheme, BottomNavigationView,
                BottomSheetBehavior_Layout, ButtonBarLayout, CardView, CirclePageIndicator, CollapsingToolbarLayout,
                CollapsingToolbarLayout_Layout, ColorStateListItem, CompoundButton, CoordinatorLayout,
                CoordinatorLayout_Layout, DesignTheme, DrawerArrowToggle, FloatingActionButton,
                FloatingActionButton_Behavior_Layout, FontFamily, FontFamilyFont, ForegroundLinearLayout,
                LinearLayoutCompat, LinearLayoutCompat_Layout, ListPopupWindow, LoadingImageView, MediaRouteButton,
                MenuGroup, MenuItem, MenuView, NavigationView, PopupWindow, PopupWindowBackgroundState,
                RecycleListView, RecyclerView, ScrimInsetsFrameLayout, ScrollingViewBehavior_Layout, SearchView,
                SignInButton, SnackbarLayout, Spinner, SwitchCompat, TabItem, TabLayout, TextAppearance,
                TextInputLayout, Toolbar, View, ViewBackgroundHelper, ViewPagerIndicator, ViewStubCompat;
        }
    }
}
