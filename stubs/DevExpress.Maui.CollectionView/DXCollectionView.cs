// Stand-in for the DevExpress.Maui.CollectionView package (not served here): only the members LorbeTo
// uses, handing the work to MAUI's own CollectionView.
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Handlers.Items;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/maui", "DevExpress.Maui.CollectionView")]

namespace DevExpress.Maui.CollectionView
{
    public enum LayoutOrientation { Vertical, Horizontal }

    public class DXCollectionViewScrolledEventArgs : EventArgs { }

    /// <summary>
    /// MAUI's CollectionView with DevExpress's property names. Load-more runs
    /// <see cref="LoadMoreCommand"/> when the platform reports the end of the list, that is when
    /// <see cref="ItemsView.SendRemainingItemsThresholdReached"/> is called.
    /// </summary>
    public class DXCollectionView : Microsoft.Maui.Controls.CollectionView
    {
        public static readonly BindableProperty IsLoadMoreEnabledProperty = BindableProperty.Create(
            nameof(IsLoadMoreEnabled), typeof(bool), typeof(DXCollectionView), false,
            propertyChanged: (b, _, _) => ((DXCollectionView)b).UpdateThreshold());

        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(
            nameof(LoadMoreCommand), typeof(ICommand), typeof(DXCollectionView),
            propertyChanged: (b, _, _) => ((DXCollectionView)b).UpdateThreshold());

        public static readonly BindableProperty IsLoadMoreProperty = BindableProperty.Create(
            nameof(IsLoadMore), typeof(bool), typeof(DXCollectionView), false);

        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(
            nameof(IsRefreshing), typeof(bool), typeof(DXCollectionView), false, BindingMode.TwoWay);

        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(
            nameof(IsPullToRefreshEnabled), typeof(bool), typeof(DXCollectionView), false);

        public static readonly BindableProperty PullToRefreshCommandProperty = BindableProperty.Create(
            nameof(PullToRefreshCommand), typeof(ICommand), typeof(DXCollectionView));

        public static readonly BindableProperty ReduceSizeToContentProperty = BindableProperty.Create(
            nameof(ReduceSizeToContent), typeof(bool), typeof(DXCollectionView), false);

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(
            nameof(Orientation), typeof(LayoutOrientation), typeof(DXCollectionView), LayoutOrientation.Vertical,
            propertyChanged: (b, _, _) => ((DXCollectionView)b).UpdateItemsLayout());

        public static readonly BindableProperty ItemSpanCountProperty = BindableProperty.Create(
            nameof(ItemSpanCount), typeof(int), typeof(DXCollectionView), 1,
            validateValue: (_, value) => (int)value >= 1,
            propertyChanged: (b, _, _) => ((DXCollectionView)b).UpdateItemsLayout());

        public static readonly BindableProperty ItemSpanSpacingProperty = BindableProperty.Create(
            nameof(ItemSpanSpacing), typeof(double), typeof(DXCollectionView), 0d,
            propertyChanged: (b, _, _) => ((DXCollectionView)b).UpdateItemsLayout());

        public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(
            nameof(IsScrollBarVisible), typeof(bool), typeof(DXCollectionView), true,
            propertyChanged: (b, _, _) => ((DXCollectionView)b).UpdateScrollBars());

        public DXCollectionView()
        {
            UpdateItemsLayout();
            UpdateThreshold();
        }

        public bool IsLoadMoreEnabled { get => (bool)GetValue(IsLoadMoreEnabledProperty); set => SetValue(IsLoadMoreEnabledProperty, value); }
        public ICommand? LoadMoreCommand { get => (ICommand?)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }
        public bool IsLoadMore { get => (bool)GetValue(IsLoadMoreProperty); set => SetValue(IsLoadMoreProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public ICommand? PullToRefreshCommand { get => (ICommand?)GetValue(PullToRefreshCommandProperty); set => SetValue(PullToRefreshCommandProperty, value); }
        public bool ReduceSizeToContent { get => (bool)GetValue(ReduceSizeToContentProperty); set => SetValue(ReduceSizeToContentProperty, value); }
        public LayoutOrientation Orientation { get => (LayoutOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public int ItemSpanCount { get => (int)GetValue(ItemSpanCountProperty); set => SetValue(ItemSpanCountProperty, value); }
        public double ItemSpanSpacing { get => (double)GetValue(ItemSpanSpacingProperty); set => SetValue(ItemSpanSpacingProperty, value); }
        public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }

        /// <summary>Raised whenever MAUI's CollectionView reports a scroll.</summary>
        public new event EventHandler<DXCollectionViewScrolledEventArgs>? Scrolled;

        protected override void OnScrolled(ItemsViewScrolledEventArgs e)
        {
            base.OnScrolled(e);
            Scrolled?.Invoke(this, new DXCollectionViewScrolledEventArgs());
        }

        protected override void OnRemainingItemsThresholdReached()
        {
            base.OnRemainingItemsThresholdReached();
            // Pull-to-refresh, IsLoadMore and ReduceSizeToContent are stored but never acted on in
            // this stub, unlike DevExpress, which runs PullToRefreshCommand when the list is
            // pulled down.
            if (IsLoadMoreEnabled && LoadMoreCommand is { } command && command.CanExecute(null))
                command.Execute(null);
        }

        void UpdateThreshold() =>
            RemainingItemsThreshold = IsLoadMoreEnabled && LoadMoreCommand is not null ? 0 : -1;

        void UpdateScrollBars() =>
            HorizontalScrollBarVisibility = VerticalScrollBarVisibility =
                IsScrollBarVisible ? ScrollBarVisibility.Default : ScrollBarVisibility.Never;

        void UpdateItemsLayout()
        {
            if (Orientation == LayoutOrientation.Horizontal)
                ItemsLayout = ItemSpanCount == 1
                    ? new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
                    : new GridItemsLayout(ItemSpanCount, ItemsLayoutOrientation.Horizontal) { VerticalItemSpacing = ItemSpanSpacing };
            else
                ItemsLayout = new GridItemsLayout(ItemSpanCount, ItemsLayoutOrientation.Vertical) { HorizontalItemSpacing = ItemSpanSpacing };
        }
    }
}

namespace DevExpress.Maui.CollectionView.Internal
{
    /// <summary>MAUI's own CollectionView handler, under the name the app registers.</summary>
    public class DXCollectionViewHandler : CollectionViewHandler
    {
    }
}
