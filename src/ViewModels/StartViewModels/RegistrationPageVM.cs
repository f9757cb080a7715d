/*
 * View model for a sign-up screen, where SignUP builds a StudentRegistrationRequestDTO from the
 * bound fields, sends it through the auth service under a loading overlay, and chooses an alert
 * and a navigation from the response. ValidationMedhod resets HasError and then lets each field
 * helper set it and produce that field's error text and flag. SignUP only sends the request while
 * HasError is false. HasError starts as false, so if ValidationMedhod has not run, the request
 * goes out without any of these checks. ActyIndtrIsrunning marks the whole run of SignUP.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.Views.StartViews;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace LorbeTo.ViewModels.StartViewModels
{
    public partial class RegistrationPageVM : ObservableValidator
    {
        #region PrivateFeilds

        /// <summary>
        /// Services injected through the constructor; _authService sends the registration request.
        /// </summary>
        private readonly IAuthService _authService;
        private readonly IMasterService _masterService;
        private readonly ILoadingService _loadingService;

        #endregion PrivateFeilds

        #region Public Properties

        /// <summary>
        /// These attributes are checked by ValidateAllProperties, but the per-field texts shown by
        /// ValidationMedhod come from the helper methods below.
        /// </summary>
        [Required(ErrorMessage = "Email is required.")]
        [EmailAddress(ErrorMessage = "Invalid email format.")]
        [ObservableProperty]
        private string _userEmail;

        [Required(ErrorMessage = "Field cannot be empty")]
        [ObservableProperty]
        private string _userFirsName;

        [Required(ErrorMessage = "Field cannot be empty")]
        [ObservableProperty]
        private string _userLasName;

        [Required(ErrorMessage = "Mobile number is required.")]
        [Phone(ErrorMessage = "Invalid mobile number.")]
        [ObservableProperty]
        private string _userPhone;

        [Required(ErrorMessage = "Password is required.")]
        [ObservableProperty]
        private string _password;

        [Required(ErrorMessage = "Field cannot be empty")]
        [ObservableProperty]
        private CountryResponseDTO _selecetedCountry;

        /// <summary>
        /// Optional field: a null value is sent as an empty string.
        /// </summary>
        [ObservableProperty]
        private string _referalCode;

        /// <summary>
        /// SignUP sets this to true at its start and to false in its finally block, so it is
        /// cleared on every exit path.
        /// </summary>
        [ObservableProperty]
        private bool _actyIndtrIsrunning;

        [ObservableProperty]
        private bool _hasError;

        #endregion Public Properties

        #region Constructor

        public RegistrationPageVM(IAuthService authService, ILoadingService loadingService, IMasterService masterService)
        {
            _authService = authService;
            _masterService = masterService;
            _loadingService = loadingService;
            Functions();
        }

        #endregion Constructor

        public async Task Functions()
        {
        }

        #region CommandActions

        /// <summary>
        /// The toolkit generates a SignUPCommand from this method that runs it asynchronously.
        /// </summary>
        [RelayCommand]
        public async Task SignUP()
        {
            try
            {
                ActyIndtrIsrunning = true;
                // When HasError is true, no request is sent and no alert is shown, although the
                // indicator is still switched on and then off.
                if (!HasError)
                {
                    StudentRegistrationRequestDTO registrationRequest = new();
                    registrationRequest.FirstName = UserFirsName;
                    registrationRequest.LastName = UserLasName;
                    registrationRequest.EmailAddress = UserEmail;
                    registrationRequest.PhoneNo = UserPhone;
                    registrationRequest.Country = "";
                    registrationRequest.Pwd = Password;
                    registrationRequest.ReferalCode = ReferalCode ?? "";
                    // The overlay closes when the request returns or when it throws.
                    ResponseDTO<string> registerUser;
                    // The overlay closes when the request returns or throws.
                    using (await _loadingService.Show())
                        registerUser = await _authService.RegisterNewStudent(registrationRequest);
                    // Success needs both IsSuccess and a non-null Result. The server's message is
                    // then shown with the title "Verification Pending" before the app goes to the
                    // login route.
                    if (registerUser.IsSuccess && registerUser.Result != null)
                    {
                        await CommonSettings.ShowAlert(registerUser.Message, "Verification Pending", "Ok");
                        await Shell.Current.GoToAsync("//LoginPage", true);
                    }
                    else if (registerUser.Message == "Email already registered. Please login to access the courses.")
                    {
                        await CommonSettings.ShowAlert(registerUser.Message, "Info", "Ok");
                        await Shell.Current.GoToAsync("//LoginPage", true);
                    }
                    else
                    {
                        // Every other failure shows the server's message and keeps the user on
                        // this page.
                        await CommonSettings.ShowAlert(registerUser.Message, "Info", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request, the alert or the navigation end here, and the
                // finally block still clears the indicator.
                await CommonSettings.HandleExceptionAndShow(ex, "LoginPageVM", "Please try after sometime");
            }
            finally
            {
                ActyIndtrIsrunning = false;
            }           
        } 
        #endregion CommandActions

        #region LocalValidationMethods

        /// <summary>
        /// Each helper runs after HasError is reset, so the flag ends up true if any single field
        /// fails. SelecetedCountry is checked only by its attribute and gets no error text here.
        /// </summary>
        public void ValidationMedhod()
        {
            HasError = false;
            base.ValidateAllProperties();
            FirstnameError = GetNullError(UserFirsName);
            OnPropertyChanged("FirstnameError");
            HasFirstnameError = !string.IsNullOrEmpty(FirstnameError);
            OnPropertyChanged("HasFirstnameError");
            LastnameError = GetNullError(UserLasName);
            OnPropertyChanged("LastnameError");
            HasLastnameError = !string.IsNullOrEmpty(LastnameError);
            OnPropertyChanged("HasLastnameError");
            // Mobile checks apply GetMobileError's length rule rather than the Phone attribute:
            // for example, "12345678" (8 characters) gives "Invalid mobile number".
            MobileError = GetMobileError(UserPhone);
            OnPropertyChanged("MobileError");
            HasMobileError = !string.IsNullOrEmpty(MobileError);
            OnPropertyChanged("HasMobileError");
            EmailError = GetEmailError(UserEmail);
            OnPropertyChanged("EmailError");
            HasEmailError = !string.IsNullOrEmpty(EmailError);
            OnPropertyChanged("HasEmailError");
            PasswordError = GetPasswordError(Password);
            OnPropertyChanged("PasswordError");
            HasPasswordError = !string.IsNullOrEmpty(PasswordError);
            OnPropertyChanged("HasPasswordError");
        }

        public string FirstnameError { get; set; }
        public bool HasFirstnameError { get; set; }

        public string LastnameError { get; set; }
        public bool HasLastnameError { get; set; }

        public string EmailError { get; set; }
        public bool HasEmailError { get; set; }

        public string MobileError { get; set; }
        public bool HasMobileError { get; set; }

        public string PasswordError { get; set; }
        public bool HasPasswordError { get; set; }

        public string CountryError { get; set; }
        public bool HasCountryError { get; set; }

        /// <summary>
        /// Returns the error text for null or empty input and null otherwise, setting HasError to
        /// true only on failure.
        /// </summary>
        public string GetNullError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HasError = true;
                return "Field cannot be empty";
            }
            else
                return null;
        }

        public string GetEmailError(string value)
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
            else
                return null;
        }

        public string GetMobileError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HasError = true;
                return "Field cannot be empty";
            }
            else if (value.Length < 9)
            {
                HasError = true;
                return "Invalid mobile number";
            }
            else
                return null;
        }

        public string GetPasswordError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HasError = true;
                return "Password is required";
            }
            // The lookaheads require a digit, one of @#$%^&+=_ and a letter, and .{6,} requires
            // six characters. For example, "abc12@" passes, while "abcdef1" fails because it has
            // no special character.
            string passwordpattern = @"(?=.*\d)(?=.*[@#$%^&+=_])(?=.*[A-Za-z]).{6,}";
            if (!Regex.IsMatch(value, passwordpattern))
            {
                HasError = true;
                return "Password must be at least 6 characters, with at least 1 letter, 1 number, and 1 special character";
            }
            else
                return null;
        }

        #endregion LocalValidationMethods
    }
}
