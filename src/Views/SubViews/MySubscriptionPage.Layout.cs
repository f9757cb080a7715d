/*
 * Builds the subscription page's visual tree in code: a header, a loading indicator and a
 * scrolling card whose contents are bound to the page's BindingContext. Inside the card, two tab
 * buttons switch between an active and an expired list, each filled through BindableLayout from a
 * view-model collection with rows built by CreateSubscriptionItem. Empty-state cards appear in
 * place of the lists when the view model's flags say there is nothing to show. Every color and
 * style comes from application resources through GetResource.
 */
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.SubViewModels;
using LorbeTo.Views.CustomControls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;

namespace LorbeTo.Views.SubViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MySubscriptionPage : ContentPage
{

    /// <summary>
    /// Cached view model, assigned in OnBindingContextChanged; it stays null until a BindingContext
    /// is set.
    /// </summary>
    MySubscriptionPageVM _vm;
    public MySubscriptionPage()
    {
        // The constructor sets no BindingContext, so every binding built here stays unresolved
        // until one is assigned.
        InitializeComponent();
    }

    /// <summary>
    /// Rows: 0 holds the header, 1 the loading indicator, and the scroll view spans rows 1 and 2,
    /// so it sits over the indicator. The content card's two triggers hide it while IsLoading is
    /// true and show it when IsLoading is false. The tabbed section shows on HasSubScriptions, and
    /// the outer empty card shows on HasNoSubScriptions.
    /// </summary>
    void InitializeComponent()
    {
        SetValue(StyleProperty, GetResource("BasePage"));
        Shell.SetTabBarIsVisible(this, false);
        Title = "MySubscriptionPage";

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            IgnoreSafeArea = true
        };

        var header = new CommonSubPageHeader();
        header.SetValue(CommonSubPageHeader.TitleProperty, "My Subscription");
        rootGrid.Children.Add(header);

        var loadingIndicator = new ActivityIndicator();
        Grid.SetRow(loadingIndicator, 1);
        loadingIndicator.SetBinding(IsVisibleProperty, "IsLoading");
        loadingIndicator.SetAppTheme(ActivityIndicator.ColorProperty, GetResource("ActInd"), GetResource("ActInd"));
        rootGrid.Children.Add(loadingIndicator);

        var scrollView = new ScrollView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never
        };
        Grid.SetRow(scrollView, 1);
        Grid.SetRowSpan(scrollView, 2);

        var contentBorder = new Border
        {
            Padding = new Thickness(0),
            Margin = new Thickness(10, 10, 10, 0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            StrokeThickness = 1
        };
        contentBorder.SetAppTheme(BackgroundColorProperty, GetResource("White"), GetResource("White"));
        contentBorder.Triggers.Add(CreateVisibilityTrigger("IsLoading", true, false));
        contentBorder.Triggers.Add(CreateVisibilityTrigger("IsLoading", false, true));

        var contentStack = new VerticalStackLayout { Spacing = 20, Margin = new Thickness(0, 10, 0, 0) };

        var subscriptionsStack = new VerticalStackLayout { Spacing = 10 };
        subscriptionsStack.SetBinding(IsVisibleProperty, "HasSubScriptions");

        var tabBorder = new Border
        {
            Padding = new Thickness(5),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Margin = new Thickness(8, 0, 8, 0)
        };
        tabBorder.SetValue(BackgroundColorProperty, GetResource("Gray100"));

        var tabGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            Margin = new Thickness(0),
            ColumnSpacing = 5,
            BackgroundColor = Colors.Transparent
        };
        tabGrid.Children.Add(CreateTabButton("Active", "IsActiveTab", Active_Clicked));
        var expiredButton = CreateTabButton("Expired", "IsExpiredTab", Expired_Clicked);
        Grid.SetColumn(expiredButton, 1);
        tabGrid.Children.Add(expiredButton);
        tabBorder.Content = tabGrid;
        subscriptionsStack.Children.Add(tabBorder);

        var activeStack = new VerticalStackLayout();
        activeStack.SetBinding(IsVisibleProperty, "IsActiveTab");
        var activeList = new StackLayout();
        activeList.SetBinding(BindableLayout.ItemsSourceProperty, "AllActiveSubscriptions");
        BindableLayout.SetItemTemplate(activeList, new DataTemplate(LoadActiveSubscriptionItem));
        activeStack.Children.Add(activeList);
        activeStack.Children.Add(CreateEmptyState("There is no active subscription.", "HasNoActiveSubScriptions", new Thickness(10, 20, 10, 0), true));
        subscriptionsStack.Children.Add(activeStack);

        var expiredStack = new VerticalStackLayout();
        expiredStack.SetBinding(IsVisibleProperty, "IsExpiredTab");
        var expiredList = new StackLayout();
        expiredList.SetBinding(BindableLayout.ItemsSourceProperty, "AllExpiredSubscriptions");
        BindableLayout.SetItemTemplate(expiredList, new DataTemplate(LoadExpiredSubscriptionItem));
        expiredStack.Children.Add(expiredList);
        expiredStack.Children.Add(CreateEmptyState("There is no expired subscription.", "HasNoExpiredSubScriptions", new Thickness(10, 20, 10, 0), false));
        subscriptionsStack.Children.Add(expiredStack);

        contentStack.Children.Add(subscriptionsStack);
        contentStack.Children.Add(CreateEmptyState("There is no active subscription.", "HasNoSubScriptions", new Thickness(0, 0, 0, 20), true));

        contentBorder.Content = contentStack;
        scrollView.Content = contentBorder;
        rootGrid.Children.Add(scrollView);
        Content = rootGrid;
    }

    /// <summary>
    /// Looks only in application-level resources; it returns null when there is no current
    /// Application or the key is absent, so a missing key leaves the property unset or null instead
    /// of throwing.
    /// </summary>
    static object GetResource(string key)
    {
        object value = null;
        Application.Current?.Resources.TryGetValue(key, out value);
        return value;
    }

    /// <summary>
    /// For example, ("IsLoading", true, false) hides the Border while IsLoading is true; a second
    /// trigger with the values reversed is needed to show it again.
    /// </summary>
    static DataTrigger CreateVisibilityTrigger(string path, bool value, bool isVisible)
    {
        var trigger = new DataTrigger(typeof(Border)) { Binding = new Binding(path), Value = value };
        trigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = isVisible });
        return trigger;
    }

    /// <summary>
    /// The unselected look comes from a style setter (Gray100, the same as the tab strip behind
    /// it), so the style's trigger can override it with White while selectedPath is true.
    /// </summary>
    Button CreateTabButton(string text, string selectedPath, EventHandler clicked)
    {
        var button = new Button
        {
            Text = text,
            FontSize = 14,
            FontFamily = "Poppins_SB",
            Padding = new Thickness(13, 8),
            CornerRadius = 10
        };
        // Each tab button gets its own handler, so the view model's tab flags decide which list
        // and which highlighted button are shown.
        button.Clicked += clicked;
        button.SetAppTheme(Button.TextColorProperty, GetResource("Black"), GetResource("Black"));

        var selectedTrigger = new DataTrigger(typeof(Button)) { Binding = new Binding(selectedPath), Value = true };
        selectedTrigger.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = GetResource("White") });

        var style = new Style(typeof(Button));
        style.Triggers.Add(selectedTrigger);
        style.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = GetResource("Gray100") });
        style.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 0d });
        button.Style = style;
        return button;
    }

    /// <summary>
    /// Gradient runs vertically from White at the top to BtnPrimaryLight at the bottom; the card's
    /// visibility is bound to isVisiblePath against the inherited BindingContext.
    /// </summary>
    Border CreateEmptyState(string message, string isVisiblePath, Thickness margin, bool withSubscribeButton)
    {
        var background = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
        var topStop = new GradientStop { Offset = 0f };
        topStop.SetValue(GradientStop.ColorProperty, GetResource("White"));
        background.GradientStops.Add(topStop);
        var bottomStop = new GradientStop { Offset = 1f };
        bottomStop.SetValue(GradientStop.ColorProperty, GetResource("BtnPrimaryLight"));
        background.GradientStops.Add(bottomStop);

        var shadow = new Shadow { Opacity = 1.5f, Offset = new Point(5, 5), Radius = 10f };
        shadow.SetValue(Shadow.BrushProperty, GetResource("Gray100"));

        var border = new Border
        {
            Margin = margin,
            Padding = new Thickness(15),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Background = background,
            Shadow = shadow
        };
        border.SetBinding(IsVisibleProperty, isVisiblePath);

        var stack = new VerticalStackLayout { Spacing = 30 };

        var label = new Label { Text = message, FontSize = 16 };
        label.SetValue(StyleProperty, GetResource("CustomLabelH2"));
        label.SetValue(Label.TextColorProperty, GetResource("Black"));
        label.Margin = new Thickness(0);
        label.FontFamily = "Poppins_SB";
        label.HorizontalOptions = LayoutOptions.Center;
        stack.Children.Add(label);

        // Only the active-tab card and the outer card pass true here; the expired-tab card shows
        // just its message.
        if (withSubscribeButton)
        {
            var buttonBorder = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                StrokeThickness = 1
            };
            buttonBorder.SetAppTheme(BackgroundColorProperty, GetResource("White"), GetResource("White"));
            buttonBorder.SetValue(Border.StrokeProperty, GetResource("Black"));

            var subscribeButton = new Button { Text = "Subscribe Now" };
            subscribeButton.Clicked += SubscribeNowEmpty_Clicked;
            subscribeButton.SetValue(Button.TextColorProperty, GetResource("Black"));
            subscribeButton.FontFamily = "Poppins_SB";
            subscribeButton.FontSize = 16;

            buttonBorder.Content = subscribeButton;
            stack.Children.Add(buttonBorder);
        }

        border.Content = stack;
        return border;
    }

    // Row templates of the two lists: each row's BindingContext is its StudentSubscriptionResponseDTO,
    // which the button hands to the main file's handler as its sender's BindingContext.
    object LoadActiveSubscriptionItem() => CreateSubscriptionItem("Renew", "Valid till {0:dd MMM yyyy}", Subscription_Btn_Clicked);

    /// <summary>
    /// Expired rows differ from active ones only in the button text, the end-date wording and the
    /// click handler.
    /// </summary>
    object LoadExpiredSubscriptionItem() => CreateSubscriptionItem("Subscribe Now", "Expired on {0:dd MMM yyyy}", SubscribeNow_Clicked);

    /// <summary>
    /// Each row is a two-row grid: the icon and the text column share the top row, and the action
    /// button spans both columns below them.
    /// </summary>
    Border CreateSubscriptionItem(string buttonText, string endDateFormat, EventHandler clicked)
    {
        var row = new Border
        {
            Margin = new Thickness(8, 0, 8, 10),
            Padding = new Thickness(12),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            StrokeThickness = 1
        };
        row.SetValue(Border.StrokeProperty, GetResource("Gray100"));
        row.SetValue(BackgroundColorProperty, GetResource("White"));

        var grid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
            ColumnSpacing = 12,
            RowSpacing = 10
        };
        var icon = new Image { WidthRequest = 40, HeightRequest = 40, VerticalOptions = LayoutOptions.Start };
        icon.SetBinding(Image.SourceProperty, "SIconSrc");
        grid.Children.Add(icon);

        var texts = new VerticalStackLayout { Spacing = 2 };
        Grid.SetColumn(texts, 1);
        var title = new Label { Margin = new Thickness(0) };
        title.SetValue(StyleProperty, GetResource("CustomLabelH2"));
        title.SetValue(Label.TextColorProperty, GetResource("Black"));
        title.SetBinding(Label.TextProperty, "SText");
        texts.Children.Add(title);
        // Each tuple binds one label to a row property with a format; for a DateTime value, "{0:dd
        // MMM yyyy}" gives a two-digit day, an abbreviated month and a four-digit year, and
        // endDateFormat supplies the "Valid till" or "Expired on" prefix.
        foreach (var (path, format) in new[] { ("SubscriptionDesc", "{0}"), ("StartDate", "From {0:dd MMM yyyy}"), ("EndDate", endDateFormat), ("ExpirationText", "{0}") })
        {
            var line = new Label { FontSize = 12 };
            line.SetValue(StyleProperty, GetResource("GridCategoryName"));
            line.SetValue(Label.TextColorProperty, GetResource("Gray500"));
            line.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            texts.Children.Add(line);
        }
        grid.Children.Add(texts);

        // Active wins in the main file's handler, so an active plan's button opens its courses
        // whatever its other flags say.
        var button = new Button { Text = buttonText, Margin = new Thickness(0), HeightRequest = 40 };
        button.SetValue(StyleProperty, GetResource("ButtonBottomCommon"));
        // The trigger overrides buttonText with "Explore Courses" whenever the row's IsActive is
        // true, in either list.
        var activeTrigger = new DataTrigger(typeof(Button)) { Binding = new Binding("IsActive"), Value = true };
        activeTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "Explore Courses" });
        button.Triggers.Add(activeTrigger);
        button.Clicked += clicked;
        Grid.SetRow(button, 1);
        Grid.SetColumnSpan(button, 2);
        grid.Children.Add(button);

        row.Content = grid;
        return row;
    }

    /// <summary>
    /// Keeps _vm in step with each new BindingContext; the bindings themselves read the context
    /// directly and do not use _vm.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // A BindingContext that is not a MySubscriptionPageVM throws here.
        _vm = (MySubscriptionPageVM)BindingContext;
    }
}
