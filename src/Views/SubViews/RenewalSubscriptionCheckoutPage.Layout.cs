/*
 * Builds the renewal checkout page's visual tree in code: a header over a scrolling card holding a
 * loading indicator, savings banner, plan price, coupon list, totals and a confirm button, each
 * bound by path to the page's BindingContext. Small helpers make the repeated price labels,
 * dividers and caption/amount rows. Coupon rows come from a template loader that delegates to
 * SubscriptionCheckoutPage.CreateCouponRow, passing this page's resource lookup and
 * CouponsApply_Clicked. Resources resolve from the page dictionary first, then the application.
 */
using LorbeTo.Converters;
using LorbeTo.ViewModels.SubViewModels;
using LorbeTo.Views.CustomControls;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

using Mopups.Pages;

namespace LorbeTo.Views.SubViews;

public partial class RenewalSubscriptionCheckoutPage : ContentPage
{
    /// <summary>
    /// Resources is assigned first because every later LookupResource call checks the page
    /// dictionary before the application's.
    /// </summary>
    private void InitializeComponent()
    {
        Resources = new ResourceDictionary
        {
            { "StringConverter", new StringConverter() },
            { "BoolToColorConverter", new BoolToColorConverter() }
        };

        SetValue(StyleProperty, LookupResource("BasePage"));
        Shell.SetTabBarIsVisible(this, false);
        Title = "RenewalSubscriptionCheckoutPage";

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
        header.SetValue(CommonSubPageHeader.TitleProperty, "Checkout");
        rootGrid.Children.Add(header);

        var scrollView = new ScrollView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never
        };
        Grid.SetRow(scrollView, 1);
        Grid.SetRowSpan(scrollView, 2);

        var card = new Border
        {
            Padding = new Thickness(10),
            Margin = new Thickness(10, 10, 10, -30),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            StrokeThickness = 1
        };
        card.SetAppTheme(VisualElement.BackgroundColorProperty, LookupResource("White"), LookupResource("White"));

        var content = new VerticalStackLayout
        {
            Spacing = 10,
            Margin = new Thickness(0, 15, 0, 0)
        };

        // Loading indicator
        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
        loadingIndicator.SetAppTheme(ActivityIndicator.ColorProperty, LookupResource("ActInd"), LookupResource("ActInd"));
        content.Children.Add(loadingIndicator);

        // Savings banner
        var savingsBorder = new Border
        {
            Padding = new Thickness(13, 8),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) }
        };
        savingsBorder.SetValue(VisualElement.BackgroundColorProperty, LookupResource("BtnPrimaryLight"));

        var savingsStack = new HorizontalStackLayout { Spacing = 5 };

        var walletImage = new Image
        {
            Source = ImageSource.FromFile("wallet.png"),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0)
        };
        walletImage.SetValue(StyleProperty, LookupResource("ProfileActionImage"));
        savingsStack.Children.Add(walletImage);

        var savingsLabel = new Label
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            FontSize = 16
        };
        savingsLabel.SetBinding(Label.TextProperty, new Binding("TotalOffandDiscountAmount", stringFormat: "₹{0:N0} saved so far on this subscription!"));
        savingsLabel.SetValue(StyleProperty, LookupResource("CheckoutTotalAmount"));
        savingsStack.Children.Add(savingsLabel);

        savingsBorder.Content = savingsStack;
        content.Children.Add(savingsBorder);

        // Subscription plan
        var planHeading = new Label
        {
            Text = "Subscription Plan",
            HorizontalOptions = LayoutOptions.Start,
            FontAttributes = FontAttributes.Bold,
            FontFamily = "Poppins_SB"
        };
        planHeading.SetValue(StyleProperty, LookupResource("CustomLabelH2"));
        planHeading.SetValue(Label.TextColorProperty, LookupResource("Black"));
        content.Children.Add(planHeading);

        var planGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(50, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(50, GridUnitType.Star))
            },
            Margin = new Thickness(8, 0)
        };

        var planTitleLabel = new Label
        {
            FontSize = 16,
            Margin = new Thickness(0),
            FontFamily = "Poppins_SB"
        };
        planTitleLabel.SetBinding(Label.TextProperty, new Binding("SelectedItem.SubscriptionTitle"));
        planTitleLabel.SetValue(StyleProperty, LookupResource("CustomLabelH2"));
        planTitleLabel.SetValue(Label.TextColorProperty, LookupResource("Black"));
        planGrid.Children.Add(planTitleLabel);

        var monthlyPriceLabel = CreatePlanPriceLabel("IsMonthlyPlan", "SelectedItem.MonthlyRenewalSellingPrice", "₹{0}/month");
        planGrid.Children.Add(monthlyPriceLabel);

        var yearlyPriceLabel = CreatePlanPriceLabel("IsYearlyPlan", "SelectedItem.YearlyRenewalSellingPrice", "₹{0}/year");
        planGrid.Children.Add(yearlyPriceLabel);

        content.Children.Add(planGrid);

        content.Children.Add(CreateDivider());

        // Coupons
        var couponSection = new VerticalStackLayout();

        var couponBanner = new Border
        {
            Margin = new Thickness(0),
            StrokeThickness = 0,
            Padding = new Thickness(0, 10),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) }
        };
        couponBanner.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCouponAvailable"));
        couponBanner.SetValue(Border.StrokeProperty, LookupResource("Positive"));
        couponBanner.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, Colors.White);

        var couponShadow = new Shadow
        {
            Opacity = 0.5f,
            Offset = new Point(0, 30)
        };
        couponShadow.SetValue(Shadow.BrushProperty, LookupResource("Gray100"));
        couponBanner.Shadow = couponShadow;

        var couponBannerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(10, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(77, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(5, GridUnitType.Star))
            },
            ColumnSpacing = 0
        };

        var couponImage = new Image
        {
            Source = ImageSource.FromFile("coupon_head.png"),
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 30,
            HeightRequest = 30
        };
        Grid.SetColumn(couponImage, 0);
        couponImage.SetValue(StyleProperty, LookupResource("ProfileActionImage"));
        couponBannerGrid.Children.Add(couponImage);

        var couponTextStack = new VerticalStackLayout();
        Grid.SetColumn(couponTextStack, 1);

        var couponHeading = new Label
        {
            Text = "Coupons and Offers Available",
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            FontSize = 14,
            Margin = new Thickness(0)
        };
        couponHeading.SetValue(StyleProperty, LookupResource("HomePageHeadings"));
        couponHeading.SetValue(Label.TextColorProperty, LookupResource("Positive"));
        couponTextStack.Children.Add(couponHeading);

        var couponSubHeading = new Label
        {
            Text = "Save more with coupons and offers",
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            FontSize = 12,
            MaxLines = 2
        };
        couponSubHeading.SetValue(StyleProperty, LookupResource("GridCategoryName"));
        couponSubHeading.SetValue(Label.TextColorProperty, LookupResource("Gray500"));
        couponTextStack.Children.Add(couponSubHeading);

        couponBannerGrid.Children.Add(couponTextStack);
        couponBanner.Content = couponBannerGrid;
        couponSection.Children.Add(couponBanner);

        var couponList = new StackLayout();
        couponList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("AllCouponCodes"));

        var couponTemplate = new DataTemplate();
        var couponTemplateLoader = new CouponTemplateLoader
        {
            root = this,
            parentValues = new object[] { couponTemplate, couponList, couponSection, content, card, scrollView, rootGrid, this }
        };
        couponTemplate.LoadTemplate = couponTemplateLoader.LoadDataTemplate;
        BindableLayout.SetItemTemplate(couponList, couponTemplate);
        couponSection.Children.Add(couponList);

        content.Children.Add(couponSection);

        // Totals
        var totals = new VerticalStackLayout
        {
            Padding = new Thickness(8),
            Spacing = 4
        };

        var actualSubTotalLabel = CreateAmountLabel("ActualSubTotal", "₹{0:N0}");
        actualSubTotalLabel.TextDecorations = TextDecorations.Strikethrough;
        actualSubTotalLabel.FontSize = 14;
        var sellingSubTotalLabel = CreateAmountLabel("SellingSubTotal", "₹{0:N0}");
        sellingSubTotalLabel.FontSize = 16;
        totals.Children.Add(CreateAmountRow("SubTotal", actualSubTotalLabel, sellingSubTotalLabel));

        var discountLabel = CreateAmountLabel("TotalDiscount", "₹{0:N0}");
        discountLabel.FontSize = 16;
        totals.Children.Add(CreateAmountRow("Discount", discountLabel));

        var couponDiscountLabel = CreateAmountLabel("CouponDiscountAmount", "- ₹{0:N0}");
        couponDiscountLabel.FontSize = 16;
        couponDiscountLabel.SetValue(Label.TextColorProperty, LookupResource("Positive"));
        var appliedOfferRow = CreateAmountRow("Applied Offer", couponDiscountLabel);
        appliedOfferRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCouponApplied"));
        totals.Children.Add(appliedOfferRow);

        totals.Children.Add(CreateDivider());

        var grandTotalLabel = CreateAmountLabel("GrandTotalAmount", "₹{0:N0}");
        totals.Children.Add(CreateAmountRow("Grand Total", grandTotalLabel));

        content.Children.Add(totals);

        var confirmButton = new Button
        {
            Text = "Confirm Payment",
            Margin = new Thickness(0, 20, 0, 0)
        };
        confirmButton.SetValue(StyleProperty, LookupResource("ButtonBottomCommon"));
        confirmButton.Clicked += ConfirmPayment_Clicked;
        content.Children.Add(confirmButton);

        card.Content = content;
        scrollView.Content = card;
        rootGrid.Children.Add(scrollView);

        Content = rootGrid;
    }

    private Label CreatePlanPriceLabel(string visibilityPath, string pricePath, string priceFormat)
    {
        var label = new Label
        {
            FontSize = 16,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.EndAndExpand,
            FontFamily = "Poppins_SB"
        };
        Grid.SetColumn(label, 1);
        // The monthly and yearly labels both sit in column 1, so these visibility bindings decide
        // which price shows.
        label.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
        label.SetBinding(Label.TextProperty, new Binding(pricePath, stringFormat: priceFormat));
        label.SetValue(Label.TextColorProperty, LookupResource("Positive"));
        label.SetValue(StyleProperty, LookupResource("CustomLabelH2"));
        return label;
    }

    private Border CreateDivider()
    {
        var divider = new Border();
        Grid.SetRow(divider, 3);
        Grid.SetColumn(divider, 0);
        Grid.SetColumnSpan(divider, 2);
        divider.SetValue(StyleProperty, LookupResource("HorizontalLineStyle"));
        return divider;
    }

    private Label CreateAmountLabel(string path, string format)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
        Grid.SetRow(label, 2);
        label.SetValue(StyleProperty, LookupResource("CheckoutTotalAmount"));
        return label;
    }

    /// <summary>
    /// Any number of amount labels line up right-aligned in the star column; SubTotal passes two,
    /// the struck-through actual total and then the selling total.
    /// </summary>
    private Grid CreateAmountRow(string caption, params Label[] amountLabels)
    {
        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 12
        };

        var captionLabel = new Label { Text = caption };
        Grid.SetRow(captionLabel, 2);
        Grid.SetColumn(captionLabel, 0);
        captionLabel.SetValue(StyleProperty, LookupResource("CheckoutAmountRight"));
        row.Children.Add(captionLabel);

        var amounts = new HorizontalStackLayout
        {
            Spacing = 8,
            HorizontalOptions = LayoutOptions.EndAndExpand
        };
        Grid.SetColumn(amounts, 1);
        foreach (var amountLabel in amountLabels)
        {
            amounts.Children.Add(amountLabel);
        }
        row.Children.Add(amounts);

        return row;
    }

    /// <summary>
    /// Builds each AllCouponCodes row as the first-purchase checkout does; the row's BindingContext
    /// is its CouponResponseDTO, which the Apply/Remove button hands to CouponsApply_Clicked.
    /// </summary>
    private sealed class CouponTemplateLoader
    {
        public RenewalSubscriptionCheckoutPage root;
        public object[] parentValues;
        /// <summary>
        /// Runs once for each AllCouponCodes item, so every row gets fresh controls.
        /// </summary>
        public object LoadDataTemplate() => SubscriptionCheckoutPage.CreateCouponRow(root.LookupResource, root.CouponsApply_Clicked);
    }

    private object LookupResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Falls back to application resources and returns null when neither dictionary has the
        // key.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }
}
