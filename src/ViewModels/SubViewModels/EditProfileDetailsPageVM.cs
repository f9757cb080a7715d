/*
 * Backs a page for editing a student's profile: it loads the country list and the stored profile
 * into bindable properties, checks the fields, and sends the edited values back. Functions fills
 * AllCountries before it calls BindDetails, because BindDetails looks up the stored country in
 * that list. ValidationMedhod clears HasError and runs the Get*Error helpers; each helper sets
 * HasError when its field fails and returns a message for that field's error property.
 * UpadteProfileDetails submits only while HasError is false. On success it reloads the profile,
 * broadcasts a ProfileUpdateMessagingService message and closes the page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.IServices;
using LorbeTo.Services.CIServices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using LorbeTo.Services.Messaging;
using Microsoft.Maui.Controls;

namespace LorbeTo.ViewModels.SubViewModels
{
    public partial class EditProfileDetailsPageVM : ObservableValidator
    {
        #region Private
        private readonly IStudentService _studentService;
        private readonly IMasterService _masterService;
        private readonly ILoadingService _loadingService;

        /// <summary>
        /// The generated properties carry data-annotation attributes that ValidateAllProperties
        /// checks. The messages the page shows per field come from the Get*Error helpers instead.
        /// </summary>
        [ObservableProperty]
        [Required(ErrorMessage = "Field cannot be empty")]
        private string _userFirsName;
        [ObservableProperty]
        [Required(ErrorMessage = "Field cannot be empty")]
        private string _userLasName;
        [ObservableProperty]
        [Required(ErrorMessage = "Email is required.")]
        [EmailAddress(ErrorMessage = "Invalid email format.")]
        private string _userEmail;
        [ObservableProperty]
        [Required(ErrorMessage = "Mobile number is required.")]
        [Phone(ErrorMessage = "Invalid mobile number.")]
        private string _userPhone;
        [ObservableProperty]
        [Required(ErrorMessage = "Gender is required.")]
        private string _gender;
        [ObservableProperty]
        [Required(ErrorMessage = "DOB is required.")]
        private string _dateOfBirth;
        [ObservableProperty]
        [Required(ErrorMessage = "Field cannot be empty")]
        private CountryResponseDTO _selecetedCountry;
        [ObservableProperty]
        [Required(ErrorMessage = "City is required.")]
        private string _city;
        [ObservableProperty]
        [Required(ErrorMessage = "State is required.")]
        private string _state;
        [ObservableProperty]
        [Required(ErrorMessage = "Address Line1 is required.")]
        private string _addressLine1;
        [ObservableProperty]
        private string? _addressLine2;
        [ObservableProperty]
        [Required(ErrorMessage = "PinCode is required.")]
        private string _pinCode;
        /// <summary>
        /// Set when the user picks a new file. BindDetails resets it to null, and it goes into the
        /// update request as it stands, null included.
        /// </summary>
        [ObservableProperty]
        [Required(ErrorMessage = "Field cannot be empty")]
        private FileResult _profileImage;
        [ObservableProperty]
        private string _profileImageUrl;
        /// <summary>
        /// Within this class it is only ever set, to false, in the finally block of
        /// UpadteProfileDetails.
        /// </summary>
        [ObservableProperty]
        private bool _actyIndtrIsrunning;
        /// <summary>
        /// The summary flag that UpadteProfileDetails reads. It is true after ValidationMedhod if
        /// any helper rejected a field, and false by default before any validation has run.
        /// </summary>
        [ObservableProperty]
        private bool _hasError;
        /// <summary>
        /// Raised after each BindDetails call whose main-thread work finished without throwing,
        /// including the path where loading failed and the page was popped.
        /// </summary>
        public event Action? BindDescEvent;
        [ObservableProperty]
        private ProfileDetailsResponseDTO _currentData;
        [ObservableProperty]
        private bool _isThumbVisible;
        /// <summary>
        /// Filled by Functions from the plain country-name strings the master service returns. Each
        /// name is wrapped in a CountryResponseDTO with only CountryName set.
        /// </summary>
        public ObservableCollection<CountryResponseDTO> AllCountries { get; set; } = new();

        #endregion
        #region Constructor
        public EditProfileDetailsPageVM(IStudentService studentService, ILoadingService loadingService, IMasterService masterService)
        {
            _studentService = studentService;
            _masterService = masterService;
            _loadingService = loadingService;
        }
        #endregion
        #region Function
        public async Task Functions()
        {
            try
            {
                // Countries are fetched before the profile so that BindDetails can match the
                // stored country name against a filled list.
                var countriesResponse = await _masterService.GetAllCountries();
                if (countriesResponse.IsSuccess && countriesResponse.Result != null)
                {
                    // The collection is bound to the page, so it is cleared and refilled on the
                    // main thread. A failed or empty response leaves the previous list as it was.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (AllCountries.Any())
                        {
                            AllCountries.Clear();
                        }
                        foreach (var item in countriesResponse.Result)
                        {
                            var vData = new CountryResponseDTO
                            {
                                CountryName = item
                            };
                            AllCountries.Add(vData);
                        }
                    });
                }
                // The overlay stays up while the profile loads. BindDetails catches its own
                // exceptions, so the Dispose below is reached after it returns.
                await _loadingService.Show();
                await BindDetails();
                _loadingService.Dispose();
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "EditProfileDetailsPageVM", "Please try after sometime");
            }
        }
        public async Task BindDetails()
        {
            try
            {
                // The service call, the property assignments and the possible PopAsync all run
                // inside this main-thread delegate. Every property change is therefore raised on
                // the UI thread.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var response = await _studentService.GetUserProfileDetails();
                    // On failure the status is shown and the page is popped. The return only
                    // leaves the delegate, so the fields keep their earlier values.
                    if (!response.IsSuccess || response.Result == null)
                    {
                        await CommonSettings.HandleStatusAndShow(response.ResponseCode, response.Message, "EditProfileDetailsPageVM", "Please try after sometime");
                        await Shell.Current.Navigation.PopAsync();
                        return;
                    }
                    CurrentData = response.Result;
                    UserFirsName = CurrentData.FirstName;
                    UserLasName = CurrentData.LastName;
                    UserEmail = CurrentData.EmailAddress;
                    UserPhone = CurrentData.PhoneNumber;
                    Gender = CurrentData.Gender ?? "";
                    DateOfBirth = CurrentData.DOB;
                    // The match is an exact string comparison. If Address is null, or its country
                    // is not in AllCountries, a placeholder with an empty name is used, so
                    // SelecetedCountry is never null after a successful load, and the empty name
                    // later fails CountryError.
                    SelecetedCountry = AllCountries.FirstOrDefault(o => o.CountryName == CurrentData.Address?.Country)
                    ?? new CountryResponseDTO() { CountryName = string.Empty };
                    IsThumbVisible = !string.IsNullOrWhiteSpace(CurrentData.ProfileImage);
                    // Any unsaved pick is dropped whenever stored details are reloaded.
                    ProfileImage = null;
                    State = CurrentData.Address?.States ?? "";
                    City = CurrentData.Address?.City ?? "";
                    AddressLine1 = CurrentData.Address?.AddressLine1 ?? "";
                    AddressLine2 = CurrentData.Address?.AddressLine2 ?? "";
                    PinCode = CurrentData.Address?.Pincode ?? "";
                    // With no stored image URL the page shows the bundled "image_empty.png"
                    // placeholder, and the thumbnail flag above is false.
                    ProfileImageUrl = !string.IsNullOrWhiteSpace(CurrentData.ProfileImage) ? CurrentData.ProfileImage : "image_empty.png";
                });
                BindDescEvent?.Invoke();
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "EditProfileDetailsPageVM", "Please try after sometime");
            }
        }
        [RelayCommand]
        public async Task UpadteProfileDetails()
        {
            try
            {
                // The command does not validate by itself, so ValidationMedhod must run first. If
                // it never ran, HasError is still false and the request is sent.
                if (!HasError)
                {
                    // ProfileImage is only set when the user picks a new file; loading the stored
                    // details clears it, so a pick that was never saved is not sent later.
                    var dto = new UpdateProfileRequestDTO
                    {
                        FirstName = UserFirsName,
                        LastName = UserLasName,
                        EmailAddress = UserEmail,
                        PhoneNo = UserPhone,
                        DOB = DateOfBirth,
                        Gender = Gender,
                        Country = SelecetedCountry.CountryName,
                        Pincode = PinCode,
                        City = City,
                        State = State,
                        AddressLine1 = AddressLine1,
                        AddressLine2 = AddressLine2,
                        ProfileImage = ProfileImage
                    };
                    ResponseDTO<string> apiRes;
                    // The overlay closes when the update returns or throws.
                    using (await _loadingService.Show())
                        apiRes = await _studentService.UpdateStudentProfileResult(dto);
                    if (apiRes.IsSuccess)
                    {
                        // Reloads from the server before notifying, so the values are refreshed
                        // before the page closes; a failed reload pops the page itself.
                        var depth = Shell.Current.Navigation.NavigationStack.Count;
                        await BindDetails();
                        // Subscribers of the default weak messenger are told the profile changed.
                        // This happens only after the reload, whether or not the reload succeeded.
                        WeakReferenceMessenger.Default.Send(new ProfileUpdateMessagingService("Updated"));
                        await CommonSettings.ShowAlert(apiRes.Message, "Info", "Ok");
                        // For example, with 3 pages on the stack, a failed reload pops to 2; 2
                        // differs from 3, so the page is not popped a second time. After a
                        // successful reload the count is still 3, and this pop closes the page.
                        if (Shell.Current.Navigation.NavigationStack.Count == depth)
                            await Shell.Current.Navigation.PopAsync();
                    }
                    else
                    {
                        // A failed update leaves the page open with its edited values, so the user
                        // can retry.
                        await CommonSettings.ShowAlert(apiRes.Message, "Info", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "EditProfileDetailsPageVM", "Please try after sometime");
            }
            finally
            {
                // Reset on every exit, including when HasError skipped the request or an exception
                // was handled.
                ActyIndtrIsrunning = false;
            }
        }
        /// <summary>
        /// HasError is cleared first, and the helpers can only set it to true, so it ends true when
        /// at least one field fails. Each field's message and Has flag are recomputed on every
        /// call.
        /// </summary>
        public void ValidationMedhod()
        {
            HasError = false;
            // Updates the base validator's error state from the attributes. That state is separate
            // from HasError and from the per-field properties below.
            ValidateAllProperties();
            FirstnameError = GetNullError(UserFirsName);
            // The error properties are plain auto-properties, so change notifications are raised
            // here by hand for the bindings to refresh.
            OnPropertyChanged(nameof(FirstnameError));
            HasFirstnameError = !string.IsNullOrEmpty(FirstnameError);
            OnPropertyChanged(nameof(HasFirstnameError));

            LastnameError = GetNullError(UserLasName);
            OnPropertyChanged(nameof(LastnameError));
            HasLastnameError = !string.IsNullOrEmpty(LastnameError);
            OnPropertyChanged(nameof(HasLastnameError));

            // Unlike the other text fields, phone and email go through helpers that also check the
            // value's format, not just emptiness.
            MobileError = GetMobileError(UserPhone);
            OnPropertyChanged(nameof(MobileError));
            HasMobileError = !string.IsNullOrEmpty(MobileError);
            OnPropertyChanged(nameof(HasMobileError));

            EmailError = GetEmailError(UserEmail);
            OnPropertyChanged(nameof(EmailError));
            HasEmailError = !string.IsNullOrEmpty(EmailError);
            OnPropertyChanged(nameof(HasEmailError));

            DOBError = GetNullError(DateOfBirth);
            OnPropertyChanged(nameof(DOBError));
            HasDOBError = !string.IsNullOrEmpty(DOBError);
            OnPropertyChanged(nameof(HasDOBError));

            GenderError = GetNullError(Gender);
            OnPropertyChanged(nameof(GenderError));
            HasGenderError = !string.IsNullOrEmpty(GenderError);
            OnPropertyChanged(nameof(HasGenderError));

            CityError = GetNullError(City);
            OnPropertyChanged(nameof(CityError));
            HasCityError = !string.IsNullOrEmpty(CityError);
            OnPropertyChanged(nameof(HasCityError));

            StateError = GetNullError(State);
            OnPropertyChanged(nameof(StateError));
            HasStateError = !string.IsNullOrEmpty(StateError);
            OnPropertyChanged(nameof(HasStateError));

            AddressLine1Error = GetNullError(AddressLine1);
            OnPropertyChanged(nameof(AddressLine1Error));
            HasAddressLine1Error = !string.IsNullOrEmpty(AddressLine1Error);
            OnPropertyChanged(nameof(HasAddressLine1Error));

            PincodeError = GetNullError(PinCode);
            OnPropertyChanged(nameof(PincodeError));
            HasPincodeError = !string.IsNullOrEmpty(PincodeError);
            OnPropertyChanged(nameof(HasPincodeError));

            // Dereferences SelecetedCountry, so this needs a non-null selection, such as the one
            // BindDetails always assigns.
            CountryError = GetNullError(SelecetedCountry.CountryName);
            OnPropertyChanged(nameof(CountryError));
            HasCountryError = !string.IsNullOrEmpty(CountryError);
            OnPropertyChanged(nameof(HasCountryError));
        }
        #endregion Function

        #region Get Function 
        /// <summary>
        /// Plain auto-properties without change notification. Only ValidationMedhod updates them,
        /// and it raises PropertyChanged after each assignment.
        /// </summary>
        public string? FirstnameError { get; set; }
        public bool HasFirstnameError { get; set; }
        public string? LastnameError { get; set; }
        public bool HasLastnameError { get; set; }
        public string? EmailError { get; set; }
        public bool HasEmailError { get; set; }
        public string? MobileError { get; set; }
        public bool HasMobileError { get; set; }
        public string? DOBError { get; set; }
        public bool HasDOBError { get; set; }
        public string? GenderError { get; set; }
        public bool HasGenderError { get; set; }
        public string? CityError { get; set; }
        public bool HasCityError { get; set; }
        public string? StateError { get; set; }
        public bool HasStateError { get; set; }
        public string? AddressLine1Error { get; set; }
        public bool HasAddressLine1Error { get; set; }
        public string? PincodeError { get; set; }
        public bool HasPincodeError { get; set; }
        public string? CountryError { get; set; }
        public bool HasCountryError { get; set; }
        /// <summary>
        /// Rejects only null or "". A value of "   " passes, because whitespace is not checked.
        /// </summary>
        public string? GetNullError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HasError = true;
                return "Field cannot be empty";
            }
            return null;
        }
        public string? GetEmailError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HasError = true;
                return "Field cannot be empty";
            }
            string emailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            if (!Regex.IsMatch(value, emailPattern))
            {
                HasError = true;
                return "Invalid email address";
            }
            return null;
        }
        public string? GetMobileError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HasError = true;
                return "Field cannot be empty";
            }
            // Only the length is checked, and every character counts. "123456789" (9 characters)
            // passes, "12345678" fails, and a 9-letter string would also pass.
            if (value.Length < 9)
            {
                HasError = true;
                return "Invalid mobile number";
            }
            return null;
        }
        /// <summary>
        /// Checks only for null. Any selected object, including one with empty text, passes.
        /// </summary>
        public string? GetPickerError(object pickerSelectedItem)
        {
            if (pickerSelectedItem == null)
            {
                HasError = true;
                return "Field cannot be empty";
            }
            return null;
        }
        #endregion
    }
}
