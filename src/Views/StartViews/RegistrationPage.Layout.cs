/*
 * Builds the registration form in code, where each field gets a header with a red star and an
 * error label bound to view-model error properties, then a bound entry inside a styled border.
 * Eight controls are kept in fields and registered by name. Resources are looked up on the page
 * first, then on the application, and a missing key throws KeyNotFoundException.
 */
using System.Collections.Generic;
using LorbeTo.Views.CustomControls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
namespace LorbeTo.Views.StartViews;

public partial class RegistrationPage : ContentPage
{
	/// <summary>
	/// The email and phone entries are locals rather than fields, so other code reaches their
	/// values only through the UserEmail and UserPhone bindings.
	/// </summary>
	private Entry FirtsName, LastName, Password, RefCode;
	private ImageButton ShowHideButton;
	private CheckBox tacCheckbox;
	private Button BtnCreateAcc;
	private Label signinlbl;

	/// <summary>
	/// These attributes tell the compiler that all eight fields are assigned once this method
	/// returns, so it must run before any of them is read.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(FirtsName))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(LastName))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(Password))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(ShowHideButton))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(RefCode))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(tacCheckbox))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(BtnCreateAcc))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(signinlbl))]
	private void InitializeComponent()
	{
		INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, nameScope);

		void Register(string name, Element element)
		{
			nameScope.RegisterName(name, element);
			if (element.StyleId == null)
				element.StyleId = name;
		}

		object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}

		StackLayout FieldHeader(string title, double starFontSize, string errorPath, string hasErrorPath)
		{
			var titleSpan = new Span { Text = title, TextColor = Colors.White, FontSize = 12, FontFamily = "Poppins_M" };
			var starSpan = new Span { Text = " *", FontFamily = "Poppins_M", FontSize = starFontSize };
			starSpan.SetValue(Span.TextColorProperty, FindResource("Danger"));
			var formatted = new FormattedString();
			formatted.Spans.Add(titleSpan);
			formatted.Spans.Add(starSpan);
			var titleLabel = new Label { FormattedText = formatted };

			var errorLabel = new Label();
			errorLabel.SetBinding(Label.TextProperty, new Binding(errorPath));
			errorLabel.SetValue(Label.TextColorProperty, FindResource("Danger"));
			errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(hasErrorPath));
			errorLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

			var header = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 3, Margin = new Thickness(0, 4, 0, 0) };
			header.Children.Add(titleLabel);
			header.Children.Add(errorLabel);
			return header;
		}

		void SetupEntry(Entry entry, string textPath)
		{
			entry.SetBinding(Entry.TextProperty, new Binding(textPath));
			entry.SetAppThemeColor(Entry.TextColorProperty, Colors.White, Colors.White);
			entry.SetValue(VisualElement.StyleProperty, FindResource("EntryForm"));
			entry.FontSize = 14;
		}

		Border FormHolder(View content)
		{
			var border = new Border();
			border.SetValue(VisualElement.StyleProperty, FindResource("BorderFormHolder"));
			border.Content = content;
			return border;
		}

		FirtsName = new Entry();
		LastName = new Entry();
		Password = new Entry();
		ShowHideButton = new ImageButton();
		RefCode = new Entry();
		tacCheckbox = new CheckBox();
		BtnCreateAcc = new Button();
		signinlbl = new Label();
		Register("FirtsName", FirtsName);
		Register("LastName", LastName);
		Register("Password", Password);
		Register("ShowHideButton", ShowHideButton);
		Register("RefCode", RefCode);
		Register("tacCheckbox", tacCheckbox);
		Register("BtnCreateAcc", BtnCreateAcc);
		Register("signinlbl", signinlbl);

		SetValue(VisualElement.StyleProperty, FindResource("BasePage"));
		Shell.SetTabBarIsVisible(this, false);
		Shell.SetNavBarIsVisible(this, false);
		Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
		Title = "RegistrationPage";

		var rootGrid = new Grid
		{
			RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star)),
			IgnoreSafeArea = true
		};

		var header = new CommonSubPageHeader();
		Grid.SetRow(header, 0);
		header.SetValue(CommonSubPageHeader.TitleProperty, "");
		header.BackgroundColor = Colors.Transparent;
		rootGrid.Children.Add(header);

		var background = new Image { Source = ImageSource.FromFile("black_bg.png"), Aspect = Aspect.AspectFill };
		Grid.SetRow(background, 1);
		rootGrid.Children.Add(background);

		var scrollView = new ScrollView
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
			VerticalScrollBarVisibility = ScrollBarVisibility.Never
		};
		Grid.SetRow(scrollView, 1);

		var outerStack = new VerticalStackLayout { Padding = new Thickness(15, 15, 15, 15), Spacing = 20 };
		var formBorder = new Border { BackgroundColor = Colors.Black, Padding = new Thickness(4) };
		var formStack = new VerticalStackLayout { Padding = new Thickness(8), Spacing = 8 };

		var titleLabel = new Label { Text = "Enroll to BririFen", HorizontalOptions = LayoutOptions.Center, FontSize = 18, FontAttributes = FontAttributes.Bold };
		titleLabel.SetAppThemeColor(Label.TextColorProperty, Colors.White, Colors.White);
		formStack.Children.Add(titleLabel);

		var divider = new BoxView { HeightRequest = 2, WidthRequest = 100, HorizontalOptions = LayoutOptions.Center };
		divider.SetValue(BoxView.ColorProperty, FindResource("Gray300"));
		formStack.Children.Add(divider);

		formStack.Children.Add(FieldHeader("First Name", 14, "FirstnameError", "HasFirstnameError"));
		SetupEntry(FirtsName, "UserFirsName");
		FirtsName.Placeholder = "first name here";
		FirtsName.Keyboard = Keyboard.Email;
		FirtsName.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
		FirtsName.VerticalOptions = LayoutOptions.Center;
		formStack.Children.Add(FormHolder(FirtsName));

		formStack.Children.Add(FieldHeader("Last Name", 14, "LastnameError", "HasLastnameError"));
		SetupEntry(LastName, "UserLasName");
		LastName.Placeholder = "last name here";
		LastName.Keyboard = Keyboard.Email;
		LastName.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
		LastName.VerticalOptions = LayoutOptions.Center;
		formStack.Children.Add(FormHolder(LastName));

		formStack.Children.Add(FieldHeader("Email Id", 14, "EmailError", "HasEmailError"));
		var emailEntry = new Entry();
		SetupEntry(emailEntry, "UserEmail");
		emailEntry.Placeholder = "example@gmail.com";
		emailEntry.Keyboard = Keyboard.Email;
		emailEntry.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
		emailEntry.VerticalOptions = LayoutOptions.Center;
		formStack.Children.Add(FormHolder(emailEntry));

		formStack.Children.Add(FieldHeader("Mobile No", 10, "MobileError", "HasMobileError"));
		var phoneEntry = new Entry();
		SetupEntry(phoneEntry, "UserPhone");
		phoneEntry.Keyboard = Keyboard.Numeric;
		phoneEntry.MaxLength = 16;
		phoneEntry.Placeholder = "mobile no here";
		phoneEntry.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
		phoneEntry.VerticalOptions = LayoutOptions.Center;
		formStack.Children.Add(FormHolder(phoneEntry));

		formStack.Children.Add(FieldHeader("Password", 14, "PasswordError", "HasPasswordError"));
		var passwordStack = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center };
		SetupEntry(Password, "Password");
		Password.Placeholder = "password";
		Password.IsPassword = true;
		Password.HorizontalOptions = LayoutOptions.FillAndExpand;
		Password.ReturnType = ReturnType.Go;
		passwordStack.Children.Add(Password);
		ShowHideButton.Source = ImageSource.FromFile("app_eyeopen_w.png");
		ShowHideButton.WidthRequest = 20;
		ShowHideButton.HeightRequest = 20;
		ShowHideButton.Clicked += ShowHidePassword_Clicked;
		ShowHideButton.VerticalOptions = LayoutOptions.Center;
		ShowHideButton.Margin = new Thickness(5, 0, 10, 0);
		passwordStack.Children.Add(ShowHideButton);
		formStack.Children.Add(FormHolder(passwordStack));

		var referalHeader = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 3, Margin = new Thickness(0, 4, 0, 0) };
		referalHeader.Children.Add(new Label
		{
			Text = "Referal Code(Optional)",
			TextColor = Colors.White,
			FontSize = 12,
			FontFamily = "Poppins_M",
			HorizontalOptions = LayoutOptions.StartAndExpand
		});
		formStack.Children.Add(referalHeader);

		SetupEntry(RefCode, "ReferalCode");
		RefCode.Placeholder = "referal code here";
		RefCode.Keyboard = Keyboard.Email;
		RefCode.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
		RefCode.VerticalOptions = LayoutOptions.Center;
		formStack.Children.Add(FormHolder(RefCode));

		var termsGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(new GridLength(10, GridUnitType.Star)),
				new ColumnDefinition(new GridLength(90, GridUnitType.Star))),
			ColumnSpacing = 3
		};

		Grid.SetColumn(tacCheckbox, 0);
		tacCheckbox.SetAppThemeColor(CheckBox.ColorProperty, FindResource("White") as Color, FindResource("White") as Color);
		tacCheckbox.HeightRequest = 33;
		tacCheckbox.WidthRequest = 33;
		tacCheckbox.VerticalOptions = LayoutOptions.Start;
		termsGrid.Children.Add(tacCheckbox);

		var termsLabel = new Label { VerticalOptions = LayoutOptions.Center };
		Grid.SetColumn(termsLabel, 1);
		var termsText = new FormattedString();

		var agreeSpan = new Span { Text = "I agree to the ", FontFamily = "Poppins_M", FontSize = 12 };
		agreeSpan.SetAppThemeColor(Span.TextColorProperty, FindResource("White") as Color, FindResource("White") as Color);
		termsText.Spans.Add(agreeSpan);

		var privacySpan = new Span { Text = "Privacy Policy", FontFamily = "Poppins_M", FontSize = 13 };
		privacySpan.SetAppThemeColor(Span.TextColorProperty, FindResource("Danger") as Color, FindResource("Danger") as Color);
		var privacyTap = new TapGestureRecognizer();
		privacyTap.Tapped += pp_Tapped;
		privacySpan.GestureRecognizers.Add(privacyTap);
		termsText.Spans.Add(privacySpan);

		var andSpan = new Span { Text = " and ", FontFamily = "Poppins_M", FontSize = 12 };
		andSpan.SetAppThemeColor(Span.TextColorProperty, FindResource("White") as Color, FindResource("White") as Color);
		termsText.Spans.Add(andSpan);

		var termsSpan = new Span { Text = "Terms of Service", FontFamily = "Poppins_M", FontSize = 12 };
		termsSpan.SetAppThemeColor(Span.TextColorProperty, FindResource("Danger") as Color, FindResource("Danger") as Color);
		var termsTap = new TapGestureRecognizer();
		termsTap.Tapped += tc_Tapped;
		termsSpan.GestureRecognizers.Add(termsTap);
		termsText.Spans.Add(termsSpan);

		termsText.Spans.Add(new Span { Text = " *", FontFamily = "Poppins_M", TextColor = Colors.Red });
		termsText.Spans.Add(new Span { Text = "." });
		termsLabel.FormattedText = termsText;
		termsGrid.Children.Add(termsLabel);
		formStack.Children.Add(termsGrid);

		BtnCreateAcc.Text = "Create Account";
		BtnCreateAcc.FontAttributes = FontAttributes.Bold;
		BtnCreateAcc.Clicked += CreateAcc_Clicked;
		BtnCreateAcc.SetValue(VisualElement.StyleProperty, FindResource("BigActionButtonStyle"));
		formStack.Children.Add(BtnCreateAcc);

		var signinStack = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(8), Spacing = 4 };
		var haveAccountLabel = new Label { Text = "Already have an account ? ", FontFamily = "Poppins_M" };
		haveAccountLabel.SetAppThemeColor(Label.TextColorProperty, Colors.White, Colors.White);
		signinStack.Children.Add(haveAccountLabel);

		signinlbl.Text = "Sign In";
		signinlbl.SetValue(Label.TextColorProperty, FindResource("BtnPrimary"));
		signinlbl.FontFamily = "Poppins_M";
		signinlbl.FontAttributes = FontAttributes.Bold;
		var signinTap = new TapGestureRecognizer();
		signinTap.Tapped += SigninTapped;
		signinlbl.GestureRecognizers.Add(signinTap);
		signinStack.Children.Add(signinlbl);
		formStack.Children.Add(signinStack);

		formBorder.Content = formStack;
		outerStack.Children.Add(formBorder);
		scrollView.Content = outerStack;
		rootGrid.Children.Add(scrollView);

		Content = rootGrid;
	}
}
