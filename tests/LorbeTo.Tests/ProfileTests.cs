/*
 * Signs in, opens My Space through the user icon, and checks the student's details, the three
 * policy links and the subscription and edit actions. The edit-profile tests set the form's Entry
 * fields on the UI thread and press Save or Cancel. They read the outcome both from the screen and
 * from the server's Store through Db. Picked pictures are files written to the test's data folder
 * and handed to the fake phone, together with the action-sheet answer that chooses gallery or
 * camera. The last test runs the view model's ValidationMedhod with no page at all.
 */
using BackendApi;
using LorbeTo.ViewModels.SubViewModels;
using LorbeTo.Views.CustomControls;
using LorbeTo.Views.MainViews;
using LorbeTo.Views.SubViews;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LorbeTo.Tests;

/// <summary>My Space and the edit-profile form, from the app's screens against the server.</summary>
public class ProfileTests
{
    [Fact]
    public async Task MySpaceShowsStudentAndOpensItsPages()
    {
        using var app = TestApp.Start();
        var page = await OpenMySpace(app);
        // The stored record supplies the referral code, which is read from the server because the
        // code does not fix its value.
        var me = Db(app).Students.Single(s => s.Email == TestApp.Email);
        // Each text is waited for in turn, since the details arrive after the page appears.
        foreach (var text in new[] { "Priya Sharma", TestApp.Email, "9876543210", me.RefCode })
            await app.Phone.WaitFor(() => Labels(page).Contains(text), what: text);
        // The stored picture is shown as the empty image file.
        Assert.NotNull(Picture(page, "image_empty.png"));

        // Each link must open the shared web view page, which requests its page with IsMobile=true
        // and gets a 200, then goes back to My Space.
        foreach (var (link, url) in new[] { ("Terms & Conditions", "term-condition.aspx"), ("Privacy Policy", "privacy-policy.aspx"), ("Refund Policy", "refund-policy.aspx") })
        {
            await app.Click(Label(page, link));
            await app.Phone.WaitForPage<CommonWebViews>();
            await app.Phone.WaitForLine($"{url}?IsMobile=true (200)");
            await app.Phone.Back();
            await app.Phone.WaitForPage<ProfilePage>();
        }

        await app.Click("mysubscriptionaction");
        await app.Phone.WaitForPage<MySubscriptionPage>();
        await app.Phone.Back();
        await app.Phone.WaitForPage<ProfilePage>();
        await app.Click("editprofileaction");
        await app.Phone.WaitForPage<EditProfileDetailsPage>();
    }

    [Fact]
    public async Task EditProfileSavesFormAndPictureAndMySpaceShowsThem()
    {
        using var app = TestApp.Start();
        var edit = await OpenEditProfile(app);
        var vm = (EditProfileDetailsPageVM)edit.BindingContext;
        var country = app.Find<Picker>("PckrCountry");
        // The picker lists 8 countries, and the stored one is preselected.
        Assert.Equal((8, "India"), (country.ItemsSource.Count, ((Models.ResponseModels.CountryResponseDTO)country.SelectedItem).CountryName));
        // Entries are found by their placeholder text. The date entry's placeholder is its format.
        Assert.Equal(("Priya", "1998-04-12", "Bengaluru"), (Entry(edit, "First name").Text, Entry(edit, "yyyy-MM-dd").Text, Entry(edit, "City").Text));

        var picture = Path.Combine(app.DataFolder, "me.png");
        // The bytes only need to come back unchanged from the server. Their content is never read.
        File.WriteAllBytes(picture, [0x89, 0x50, 0x4E, 0x47, 1, 2, 3]);
        app.Phone.PickedFile = picture;
        app.Phone.ActionSheetAnswer = "Gallery";
        // Tapping the image's parent opens the action sheet, and the preset answer picks the
        // gallery, which returns PickedFile.
        await app.Click(app.Find<Image>("ProfileImageSoruce").Parent);
        await app.Phone.WaitFor(() => vm.ProfileImage != null, what: "the picked picture");

        await app.Phone.Run(() => { Entry(edit, "First name").Text = "Asha"; Entry(edit, "City").Text = "Mysuru"; });
        await app.Click(Button(edit, "Save"));
        await app.Phone.WaitForAlert("Profile updated successfully");
        var page = await app.Phone.WaitForPage<ProfilePage>();
        // The shown name is the first and last name joined, so the new first name appears once
        // saving is done.
        await app.Phone.WaitFor(() => Labels(page).Contains("Asha Sharma"), what: "the new name");

        Assert.Equal("Mysuru", Db(app).Students.Single(s => s.Email == TestApp.Email).City);
        // After the save the picture is shown from a server URI. Downloading it must give back
        // exactly the bytes written above.
        var shown = await app.Phone.Run(() => TestApp.Descendants(page).OfType<Image>().Select(i => i.Source).OfType<UriImageSource>().Single().Uri);
        using var http = new HttpClient();
        Assert.Equal(File.ReadAllBytes(picture), await http.GetByteArrayAsync(shown));
    }

    [Fact]
    public async Task EmptyOrBadFieldsStopSaveWithTheirMessages()
    {
        using var app = TestApp.Start();
        var edit = await OpenEditProfile(app);
        await app.Phone.Run(() =>
        {
            // Three failures at once: an empty first name, an email with no part after a dot, and
            // an 8-digit mobile number.
            Entry(edit, "First name").Text = "";
            Entry(edit, "example@email.com").Text = "priya@example";
            Entry(edit, "Mobile number").Text = "12345678";
        });
        await app.Click(Button(edit, "Save"));
        await app.Phone.WaitForAlert("Please fill all fields with correct data.");
        var shown = await app.Phone.Run(() => TestApp.Descendants(edit).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToList());
        foreach (var message in new[] { "Field cannot be empty", "Invalid email address", "Invalid mobile number" })
            Assert.Contains(message, shown);
        // The stored record keeps the old first name, so the failed check sent nothing.
        Assert.Equal("Priya", Db(app).Students.Single(s => s.Email == TestApp.Email).FirstName);
    }

    [Fact]
    public async Task StoredCountryNotInTheListIsFlaggedEmpty()
    {
        using var app = TestApp.Start();
        // A country that is not among the picker's 8 leaves nothing selected, so Save flags the
        // country even though no field was touched.
        Db(app).Students.Single(s => s.Email == TestApp.Email).Country = "Narnia";
        var edit = await OpenEditProfile(app);
        await app.Click(Button(edit, "Save"));
        await app.Phone.WaitForAlert("Please fill all fields with correct data.");
        Assert.True(((EditProfileDetailsPageVM)edit.BindingContext).HasCountryError);
    }

    [Fact]
    public async Task RefusedUpdateShowsServerMessageAndStays()
    {
        using var app = TestApp.Start();
        var edit = await OpenEditProfile(app);
        // The server refuses this email. The refusal's message is shown, the page stays open and
        // the record keeps its old email.
        await app.Phone.Run(() => Entry(edit, "example@email.com").Text = Store.BlockedEmail);
        await app.Click(Button(edit, "Save"));
        await app.Phone.WaitForAlert("This email is already used by another account.");
        Assert.IsType<EditProfileDetailsPage>(app.Page);
        Assert.Single(Db(app).Students, s => s.Email == TestApp.Email);
    }

    [Fact]
    public async Task CameraTakesPhotoUnlessPhoneHasNone()
    {
        using var app = TestApp.Start();
        var edit = await OpenEditProfile(app);
        var vm = (EditProfileDetailsPageVM)edit.BindingContext;
        var photo = Path.Combine(app.DataFolder, "camera.jpg");
        File.WriteAllBytes(photo, [0xFF, 0xD8, 0xFF]);
        app.Phone.PickedFile = photo;
        app.Phone.ActionSheetAnswer = "Camera";
        // With no camera, choosing Camera only alerts and leaves ProfileImage null.
        app.Phone.HasCamera = false;
        var border = app.Find<Image>("ProfileImageSoruce").Parent;
        await app.Click(border);
        await app.Phone.WaitForAlert("Camera not supported on this device.");
        Assert.Null(vm.ProfileImage);

        app.Phone.HasCamera = true;
        await app.Click(border);
        // With a camera the preset file is used as the photo and shown through a file source.
        await app.Phone.WaitFor(() => vm.ProfileImage?.FullPath == photo, what: "the photo");
        Assert.Equal(photo, ((FileImageSource)app.Find<Image>("ProfileImageSoruce").Source).File);
    }

    [Fact]
    public async Task CancelledEditSendsNoPictureNextTime()
    {
        using var app = TestApp.Start();
        var edit = await OpenEditProfile(app);
        app.Phone.PickedFile = Path.Combine(app.DataFolder, "me.png");
        File.WriteAllBytes(app.Phone.PickedFile, [1, 2, 3]);
        app.Phone.ActionSheetAnswer = "Gallery";
        await app.Click(app.Find<Image>("ProfileImageSoruce").Parent);
        // The picture was picked but not saved before Cancel.
        await app.Click(Button(edit, "Cancel"));
        await app.Phone.WaitForPage<ProfilePage>();

        await app.Click("editprofileaction");
        await app.Phone.WaitForPage<EditProfileDetailsPage>();
        // Reopening shows the stored picture again, so the cancelled pick was not kept.
        await app.Phone.WaitFor(() => app.Find<Image>("ProfileImageSoruce").Source is FileImageSource { File: "image_empty.png" }, what: "the stored picture");
        await app.Click(Button(edit, "Save"));
        await app.Phone.WaitForAlert("Profile updated successfully");
        // Saving after that sends no picture, and the server's record still has none.
        Assert.Null(Db(app).Students.Single(s => s.Email == TestApp.Email).ProfileImage);
    }

    [Fact]
    public void EachRequiredFieldIsCheckedAndAddressLine2IsOptional()
    {
        // The three nulls are never touched by ValidationMedhod. A 9-digit phone is accepted,
        // while the 8 digits in the earlier test are not.
        var vm = new EditProfileDetailsPageVM(null, null, null)
        {
            UserFirsName = "Priya", UserLasName = "Sharma", UserEmail = "priya@example.com", UserPhone = "123456789",
            Gender = "", DateOfBirth = "", City = "", State = "", AddressLine1 = "", AddressLine2 = "", PinCode = "",
            SelecetedCountry = new() { CountryName = "India" }
        };
        vm.ValidationMedhod();

        Assert.True(vm.HasError);
        // The flags follow the order of the array below. The five filled fields pass, and the six
        // empty required ones fail. AddressLine2 is empty but has no flag.
        Assert.Equal(new[] { false, false, false, false, false, true, true, true, true, true, true },
            new[] { vm.HasFirstnameError, vm.HasLastnameError, vm.HasEmailError, vm.HasMobileError, vm.HasCountryError,
                    vm.HasGenderError, vm.HasDOBError, vm.HasCityError, vm.HasStateError, vm.HasAddressLine1Error, vm.HasPincodeError });

        (vm.Gender, vm.DateOfBirth, vm.City, vm.State, vm.AddressLine1, vm.PinCode) = ("Female", "1998-04-12", "Bengaluru", "Karnataka", "12 Park Road", "560001");
        vm.ValidationMedhod();

        Assert.False(vm.HasError);
    }

    /// <summary>
    /// Reads the server's Store directly, without taking its Lock.
    /// </summary>
    static Store Db(TestApp app) => app.Server.Services.GetRequiredService<Store>();

    static async Task<ProfilePage> OpenMySpace(TestApp app)
    {
        await app.SignIn();
        // The user icon is found by its image file, since it has no name to look up.
        var user = TestApp.Descendants(app.Page).OfType<Image>().First(i => i.Source is FileImageSource { File: "user.png" });
        await app.Click(user);
        return await app.Phone.WaitForPage<ProfilePage>();
    }

    static async Task<EditProfileDetailsPage> OpenEditProfile(TestApp app)
    {
        await OpenMySpace(app);
        await app.Click("editprofileaction");
        var edit = await app.Phone.WaitForPage<EditProfileDetailsPage>();
        // Waits for CurrentData, so the form holds the stored values before a test reads or
        // changes them.
        await app.Phone.WaitFor(() => ((EditProfileDetailsPageVM)edit.BindingContext).CurrentData != null, what: "the stored details");
        return edit;
    }

    static Image? Picture(Page page, string file) => TestApp.Descendants(page).OfType<Image>().FirstOrDefault(i => i.Source is FileImageSource f && f.File == file);
    static List<string> Labels(Page page) => TestApp.Descendants(page).OfType<Label>().Select(l => l.Text).ToList();
    static Label Label(Page page, string text) => TestApp.Descendants(page).OfType<Label>().First(l => l.Text == text);
    /// <summary>
    /// Takes the first Entry with that placeholder.
    /// </summary>
    static Entry Entry(Page page, string placeholder) => TestApp.Descendants(page).OfType<Entry>().First(e => e.Placeholder == placeholder);
    static Button Button(Page page, string text) => TestApp.Descendants(page).OfType<Button>().First(b => b.Text == text);
}
