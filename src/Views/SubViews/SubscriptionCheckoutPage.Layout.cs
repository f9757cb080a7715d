/*
 * Builds the subscription checkout page in code: a header, then a scrolling card holding a loading
 * spinner, savings banner, chosen plan and price, coupon list, totals and a confirm button. Every
 * changing value comes from bindings on names such as IsLoading, SelectedItem and
 * GrandTotalAmount, resolved against the page's BindingContext. Styles, colours and the two
 * converters are fetched by key through FindResource, which looks in the page dictionary before
 * the application one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Views;
using DevExpress.Maui.CollectionView;
using LorbeTo.Converters;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.SubViewModels;
using LorbeTo.Views.CustomControls;
using Microsoft.Maui.Controls.Shapes;

namespace LorbeTo.Views.SubViews;
public partial class SubscriptionCheckoutPage : ContentPage
{
	public SubscriptionCheckoutPage()
	{
        // Any exception while building the tree is only written to the console, so the page still
        // constructs but may show partial or no content.
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"XAML Initialization Error: {ex.Message}");
            Console.WriteLine(ex.ToString());
        }
    }

	/// <summary>
	/// The converter dictionary is assigned first because the coupon row template later looks up
	/// both converters by key through FindResource.
	/// </summary>
	private void InitializeComponent()
	{
		Resources = new ResourceDictionary
		{
			{ "StringConverter", new LorbeTo.Converters.StringConverter() },
			{ "BoolToColorConverter", new BoolToColorConverter() }
		};
		SetFromResource(this, VisualElement.StyleProperty, "BasePage");
		Shell.SetTabBarIsVisible(this, false);
		Title = "SubscriptionCheckoutPage";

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

		var scroll = new ScrollView
		{
			VerticalScrollBarVisibility = ScrollBarVisibility.Never,
			HorizontalScrollBarVisibility = ScrollBarVisibility.Never
		};
		Grid.SetRow(scroll, 1);
		Grid.SetRowSpan(scroll, 2);

		var card = new Border
		{
			Padding = new Thickness(10),
			Margin = new Thickness(10, 10, 10, -30),
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
			StrokeThickness = 1
		};
		card.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource("White"), FindResource("White"));

		var contentStack = new VerticalStackLayout
		{
			Spacing = 10,
			Margin = new Thickness(0, 15, 0, 0)
		};

		// Loading indicator
		var loadingIndicator = new ActivityIndicator();
		loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
		loadingIndicator.SetAppTheme(ActivityIndicator.ColorProperty, FindResource("ActInd"), FindResource("ActInd"));
		contentStack.Children.Add(loadingIndicator);

		// Savings banner
		var savingsBanner = new Border
		{
			Padding = new Thickness(13, 8),
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) }
		};
		SetFromResource(savingsBanner, VisualElement.BackgroundColorProperty, "BtnPrimaryLight");
		var savingsRow = new HorizontalStackLayout { Spacing = 5 };
		var walletImage = new Image
		{
			Source = ImageSource.FromFile("wallet.png"),
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(0)
		};
		SetFromResource(walletImage, VisualElement.StyleProperty, "ProfileActionImage");
		savingsRow.Children.Add(walletImage);
		var savingsLabel = new Label
		{
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			FontSize = 16
		};
		savingsLabel.SetBinding(Label.TextProperty, new Binding("TotalOffandDiscountAmount", stringFormat: "₹{0:N0} saved so far on this subscription!"));
		SetFromResource(savingsLabel, VisualElement.StyleProperty, "CheckoutTotalAmount");
		savingsRow.Children.Add(savingsLabel);
		savingsBanner.Content = savingsRow;
		contentStack.Children.Add(savingsBanner);

		// Subscription plan
		var planHeading = new Label { Text = "Subscription Plan" };
		SetFromResource(planHeading, VisualElement.StyleProperty, "CustomLabelH2");
		SetFromResource(planHeading, Label.TextColorProperty, "Black");
		planHeading.HorizontalOptions = LayoutOptions.Start;
		planHeading.FontAttributes = FontAttributes.Bold;
		planHeading.FontFamily = "Poppins_SB";
		contentStack.Children.Add(planHeading);

		var planGrid = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(50, GridUnitType.Star)),
				new ColumnDefinition(new GridLength(50, GridUnitType.Star))
			},
			Margin = new Thickness(8, 0)
		};

		var planTitle = new Label { FontSize = 16 };
		planTitle.SetBinding(Label.TextProperty, new Binding("SelectedItem.SubscriptionTitle"));
		SetFromResource(planTitle, VisualElement.StyleProperty, "CustomLabelH2");
		SetFromResource(planTitle, Label.TextColorProperty, "Black");
		planTitle.Margin = new Thickness(0);
		planTitle.FontFamily = "Poppins_SB";
		planGrid.Children.Add(planTitle);

		var monthlyPrice = new Label();
		Grid.SetColumn(monthlyPrice, 1);
		monthlyPrice.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMonthlyPlan"));
		monthlyPrice.SetBinding(Label.TextProperty, new Binding("SelectedItem.MonthlySellingPrice", stringFormat: "₹{0}/month"));
		SetFromResource(monthlyPrice, Label.TextColorProperty, "Positive");
		monthlyPrice.FontSize = 16;
		SetFromResource(monthlyPrice, VisualElement.StyleProperty, "CustomLabelH2");
		monthlyPrice.Margin = new Thickness(0);
		monthlyPrice.HorizontalOptions = LayoutOptions.EndAndExpand;
		monthlyPrice.FontFamily = "Poppins_SB";
		planGrid.Children.Add(monthlyPrice);

		var yearlyPrice = new Label();
		Grid.SetColumn(yearlyPrice, 1);
		yearlyPrice.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsYearlyPlan"));
		yearlyPrice.SetBinding(Label.TextProperty, new Binding("SelectedItem.YearlySellingPrice", stringFormat: "₹{0}/year"));
		SetFromResource(yearlyPrice, Label.TextColorProperty, "Positive");
		yearlyPrice.FontSize = 16;
		SetFromResource(yearlyPrice, VisualElement.StyleProperty, "CustomLabelH2");
		yearlyPrice.Margin = new Thickness(0);
		yearlyPrice.HorizontalOptions = LayoutOptions.EndAndExpand;
		yearlyPrice.FontFamily = "Poppins_SB";
		planGrid.Children.Add(yearlyPrice);

		contentStack.Children.Add(planGrid);

		var planDivider = new Border();
		Grid.SetRow(planDivider, 3);
		Grid.SetColumn(planDivider, 0);
		Grid.SetColumnSpan(planDivider, 2);
		SetFromResource(planDivider, VisualElement.StyleProperty, "HorizontalLineStyle");
		contentStack.Children.Add(planDivider);

		// Coupons
		var couponSection = new VerticalStackLayout();

		var couponBanner = new Border
		{
			Margin = new Thickness(0),
			StrokeThickness = 0,
			Padding = new Thickness(0, 10)
		};
		couponBanner.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCouponAvailable"));
		SetFromResource(couponBanner, Border.StrokeProperty, "Positive");
		couponBanner.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) };
		couponBanner.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, Colors.White);
		var couponShadow = new Shadow
		{
			Opacity = 0.5f,
			Offset = new Point(0, 30)
		};
		SetFromResource(couponShadow, Shadow.BrushProperty, "Gray100");
		couponBanner.Shadow = couponShadow;

		var couponGrid = new Grid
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
			VerticalOptions = LayoutOptions.Center
		};
		Grid.SetColumn(couponImage, 0);
		SetFromResource(couponImage, VisualElement.StyleProperty, "ProfileActionImage");
		couponImage.WidthRequest = 30;
		couponImage.HeightRequest = 30;
		couponGrid.Children.Add(couponImage);

		var couponTexts = new VerticalStackLayout();
		Grid.SetColumn(couponTexts, 1);

		var couponTitle = new Label
		{
			Text = "Coupons and Offers Available",
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Center
		};
		SetFromResource(couponTitle, VisualElement.StyleProperty, "HomePageHeadings");
		SetFromResource(couponTitle, Label.TextColorProperty, "Positive");
		couponTitle.FontSize = 14;
		couponTitle.Margin = new Thickness(0);
		couponTexts.Children.Add(couponTitle);

		var couponSubtitle = new Label
		{
			Text = "Save more with coupons and offers",
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Center
		};
		SetFromResource(couponSubtitle, VisualElement.StyleProperty, "GridCategoryName");
		couponSubtitle.FontSize = 12;
		couponSubtitle.MaxLines = 2;
		SetFromResource(couponSubtitle, Label.TextColorProperty, "Gray500");
		couponTexts.Children.Add(couponSubtitle);

		couponGrid.Children.Add(couponTexts);
		couponBanner.Content = couponGrid;
		couponSection.Children.Add(couponBanner);

		var couponList = new StackLayout();
		couponList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("AllCouponCodes"));
		var couponTemplateLoader = new CouponTemplateLoader { root = this };
		var couponTemplate = new DataTemplate(couponTemplateLoader.LoadDataTemplate);
		couponTemplateLoader.parentValues = new object[] { couponTemplate, couponList, couponSection, contentStack, card, scroll, rootGrid, this };
		BindableLayout.SetItemTemplate(couponList, couponTemplate);
		couponSection.Children.Add(couponList);

		contentStack.Children.Add(couponSection);

		// Totals
		var totalsStack = new VerticalStackLayout
		{
			Padding = new Thickness(8),
			Spacing = 4
		};

		var subTotalGrid = CreateTotalsRow();
		var subTotalLabel = CreateTotalsCaption("SubTotal");
		subTotalGrid.Children.Add(subTotalLabel);
		var subTotalAmounts = CreateAmountsStack();
		var actualSubTotal = new Label();
		actualSubTotal.SetBinding(Label.TextProperty, new Binding("ActualSubTotal", stringFormat: "₹{0:N0}"));
		actualSubTotal.TextDecorations = TextDecorations.Strikethrough;
		actualSubTotal.FontSize = 14;
		Grid.SetRow(actualSubTotal, 2);
		SetFromResource(actualSubTotal, VisualElement.StyleProperty, "CheckoutTotalAmount");
		subTotalAmounts.Children.Add(actualSubTotal);
		var sellingSubTotal = new Label();
		sellingSubTotal.SetBinding(Label.TextProperty, new Binding("SellingSubTotal", stringFormat: "₹{0:N0}"));
		Grid.SetRow(sellingSubTotal, 2);
		sellingSubTotal.FontSize = 16;
		SetFromResource(sellingSubTotal, VisualElement.StyleProperty, "CheckoutTotalAmount");
		subTotalAmounts.Children.Add(sellingSubTotal);
		subTotalGrid.Children.Add(subTotalAmounts);
		totalsStack.Children.Add(subTotalGrid);

		var discountGrid = CreateTotalsRow();
		discountGrid.Children.Add(CreateTotalsCaption("Discount"));
		var discountAmounts = CreateAmountsStack();
		var discountAmount = new Label();
		discountAmount.SetBinding(Label.TextProperty, new Binding("TotalDiscount", stringFormat: "₹{0:N0}"));
		Grid.SetRow(discountAmount, 2);
		discountAmount.FontSize = 16;
		SetFromResource(discountAmount, VisualElement.StyleProperty, "CheckoutTotalAmount");
		discountAmounts.Children.Add(discountAmount);
		discountGrid.Children.Add(discountAmounts);
		totalsStack.Children.Add(discountGrid);

		var appliedOfferGrid = CreateTotalsRow();
		appliedOfferGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCouponApplied"));
		appliedOfferGrid.Children.Add(CreateTotalsCaption("Applied Offer"));
		var appliedOfferAmounts = CreateAmountsStack();
		var couponDiscount = new Label();
		couponDiscount.SetBinding(Label.TextProperty, new Binding("CouponDiscountAmount", stringFormat: "- ₹{0:N0}"));
		Grid.SetRow(couponDiscount, 2);
		couponDiscount.FontSize = 16;
		SetFromResource(couponDiscount, Label.TextColorProperty, "Positive");
		SetFromResource(couponDiscount, VisualElement.StyleProperty, "CheckoutTotalAmount");
		appliedOfferAmounts.Children.Add(couponDiscount);
		appliedOfferGrid.Children.Add(appliedOfferAmounts);
		totalsStack.Children.Add(appliedOfferGrid);

		var totalsDivider = new Border();
		Grid.SetRow(totalsDivider, 3);
		Grid.SetColumn(totalsDivider, 0);
		Grid.SetColumnSpan(totalsDivider, 2);
		SetFromResource(totalsDivider, VisualElement.StyleProperty, "HorizontalLineStyle");
		totalsStack.Children.Add(totalsDivider);

		var grandTotalGrid = CreateTotalsRow();
		grandTotalGrid.Children.Add(CreateTotalsCaption("Grand Total"));
		var grandTotalAmounts = CreateAmountsStack();
		var grandTotal = new Label();
		grandTotal.SetBinding(Label.TextProperty, new Binding("GrandTotalAmount", stringFormat: "₹{0:N0}"));
		Grid.SetRow(grandTotal, 2);
		SetFromResource(grandTotal, VisualElement.StyleProperty, "CheckoutTotalAmount");
		grandTotalAmounts.Children.Add(grandTotal);
		grandTotalGrid.Children.Add(grandTotalAmounts);
		totalsStack.Children.Add(grandTotalGrid);

		contentStack.Children.Add(totalsStack);

		// Confirm button, hidden while loading
		var confirmButton = new Button
		{
			Text = "Confirm Payment",
			Margin = new Thickness(0, 20, 0, 0)
		};
		SetFromResource(confirmButton, VisualElement.StyleProperty, "ButtonBottomCommon");
		confirmButton.Clicked += ConfirmPayment_Clicked;
		var hideWhileLoading = new DataTrigger(typeof(Button))
		{
			Binding = new Binding("IsLoading"),
			Value = true
		};
		hideWhileLoading.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
		confirmButton.Triggers.Add(hideWhileLoading);
		var showWhenIdle = new DataTrigger(typeof(Button))
		{
			Binding = new Binding("IsLoading"),
			Value = false
		};
		showWhenIdle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
		confirmButton.Triggers.Add(showWhenIdle);
		contentStack.Children.Add(confirmButton);

		card.Content = contentStack;
		scroll.Content = card;
		rootGrid.Children.Add(scroll);
		Content = rootGrid;
	}

	private Grid CreateTotalsRow()
	{
		// Auto caption column on the left and a star column for the amounts, 12 units apart.
		return new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star)
			},
			ColumnSpacing = 12
		};
	}

	private Label CreateTotalsCaption(string text)
	{
		var caption = new Label { Text = text };
		Grid.SetRow(caption, 2);
		Grid.SetColumn(caption, 0);
		SetFromResource(caption, VisualElement.StyleProperty, "CheckoutAmountRight");
		return caption;
	}

	private static HorizontalStackLayout CreateAmountsStack()
	{
		var amounts = new HorizontalStackLayout
		{
			Spacing = 8,
			HorizontalOptions = LayoutOptions.EndAndExpand
		};
		// Column 1 is the star column from CreateTotalsRow, so with EndAndExpand the amounts sit
		// at the right edge.
		Grid.SetColumn(amounts, 1);
		return amounts;
	}

	/// <summary>
	/// Builds each AllCouponCodes row; the row's BindingContext is its CouponResponseDTO, which the
	/// Apply/Remove button hands to CouponsApply_Clicked.
	/// </summary>
	private sealed class CouponTemplateLoader
	{
		public SubscriptionCheckoutPage root;
		public object[] parentValues;
		/// <summary>
		/// Runs once per coupon item, so each row gets its own controls; root must be set before
		/// the list renders.
		/// </summary>
		public object LoadDataTemplate() => CreateCouponRow(root.FindResource, root.CouponsApply_Clicked);
	}

	/// <summary>
	/// A coupon row of this page and of the renewal checkout: the code (coloured once applied), its
	/// description, and an Apply/Remove button raising <paramref name="applyClicked"/>.
	/// </summary>
	internal static Grid CreateCouponRow(Func<string, object> resource, EventHandler applyClicked)
	{
		var row = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
			Padding = new Thickness(8, 6),
			ColumnSpacing = 8
		};
		var texts = new VerticalStackLayout { VerticalOptions = LayoutOptions.Center };
		var code = new Label { FontSize = 14, Style = (Style)resource("CheckoutTotalAmount") };
		code.SetBinding(Label.TextProperty, new Binding("CCode"));
		// The same converter parameter "CouponApplied" goes to both converters, here for the
		// colour and below for the button text.
		code.SetBinding(Label.TextColorProperty, new Binding("IsApplied", converter: (IValueConverter)resource("BoolToColorConverter"), converterParameter: "CouponApplied"));
		texts.Children.Add(code);
		var description = new Label { FontSize = 12, MaxLines = 2, Style = (Style)resource("GridCategoryName"), TextColor = (Color)resource("Gray500") };
		description.SetBinding(Label.TextProperty, new Binding("CDescription"));
		texts.Children.Add(description);
		row.Children.Add(texts);
		var applyButton = new Button { FontSize = 14, HeightRequest = 36, Padding = new Thickness(14, 0), VerticalOptions = LayoutOptions.Center, Style = (Style)resource("ButtonBottomCommon") };
		applyButton.SetBinding(Button.TextProperty, new Binding("IsApplied", converter: (IValueConverter)resource("StringConverter"), converterParameter: "CouponApplied"));
		applyButton.Clicked += applyClicked;
		Grid.SetColumn(applyButton, 1);
		row.Children.Add(applyButton);
		return row;
	}

	private void SetFromResource(BindableObject target, BindableProperty property, string key)
	{
		target.SetValue(property, FindResource(key));
	}

	private object FindResource(string key)
	{
		// Page resources win over application resources with the same key; a missing key yields
		// null, which SetFromResource then assigns as the property value.
		if (Resources.TryGetValue(key, out var value))
			return value;
		if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
			return value;
		return null;
	}
}
