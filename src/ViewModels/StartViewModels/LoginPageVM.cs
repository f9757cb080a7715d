/*
 * View model for a login screen, where the Login command sends the entered email and password to
 * the auth service while a loading overlay is shown and then branches on the response. On a
 * successful response that has a result, it replaces the stored access and refresh tokens, saves
 * the returned credentials in App.UserCredentials and through AuthHelper, creates a daily streak,
 * broadcasts a reset-data message, starts device-token activation and navigates to the home route.
 * ValidationMedhod is separate and is not called by Login; it fills per-field error texts and
 * flags for the view. Exceptions raised in Login go to a shared handler that shows a message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Enums;
using LorbeTo.Helpers;
using LorbeTo.MessagingServices;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using System.ComponentModel.DataAnnotations;

namespace LorbeTo.ViewModels.StartViewModels
{
    public partial class LoginPageVM : ObservableValidator
    {
        #region PrivateFeilds

        private readonly IAuthService _authServices;
        private readonly ILoadingService _loadingService;
        private readonly IStudentService _studentService;

        #endregion PrivateFeilds

        #region Public Properties

        /// <summary>
        /// These attributes are checked by ObservableValidator when ValidateAllProperties runs, and
        /// the toolkit generates a public UserEmail property from this field.
        /// </summary>
        [Required(ErrorMessage = "Email is required.")]
        [EmailAddress(ErrorMessage = "Invalid email format.")]
        [ObservableProperty]
        private string _userEmail;

        /// <summary>
        /// The generated property is named Passwordd, and Login and ValidationMedhod read it under
        /// that name.
        /// </summary>
        [Required(ErrorMessage = "Password is required.")]
        [ObservableProperty]
        private string _passwordd;

        [ObservableProperty]
        private bool _actyIndtrIsrunning;

        /// <summary>
        /// ValidationMedhod resets this to false, and GetNullError or GetPickerError set it to
        /// true; Login does not read it.
        /// </summary>
        [ObservableProperty]
        private bool _hasError;

        #endregion Public Properties

        #region Constructor

        public LoginPageVM(IAuthService authenticationService, ILoadingService loadingService, IStudentService studentService)
        {
            _authServices = authenticationService;
            _loadingService = loadingService;
            _studentService = studentService;
        }

        #endregion Constructor

        #region CommandActions

        /// <summary>
        /// The toolkit generates a LoginCommand from this method that runs it asynchronously.
        /// </summary>
        [RelayCommand]
        public async Task Login()
        {
            try
            {
                // If the email or the password is empty, nothing happens: no request is sent and
                // no alert is shown.
                if (!string.IsNullOrEmpty(UserEmail) && !string.IsNullOrEmpty(Passwordd))
                {
                    ResponseDTO<CustomerLoginResponseDTO> apiResponse;
                    // The loading overlay is closed before any alert is shown, so the alert is not
                    // hidden behind it, and when the request throws.
                    using (await _loadingService.Show())
                        apiResponse = await _authServices.CustomerLoginRequest(UserEmail, Passwordd);
                    if (apiResponse.IsSuccess)
                    {
                        // A successful response can still mean a blocked user. This is detected
                        // only by an exact match on the message text, so any other wording or
                        // casing falls through to the token path.
                        if (apiResponse.Message == "User is Blocked")
                        {
                            await CommonSettings.ShowAlert("User is Blocked, Please Contact your admin", "Info", "Ok");
                        }
                        else
                        {
                            // If the response succeeds but Result is null, the method ends without
                            // an alert or navigation.
                            if (apiResponse.Result != null)
                            {
                                // Any old token is removed before the new one is set, and the
                                // refresh token below is handled the same way.
                                var token = await AuthHelper.GetToken();
                                if (!string.IsNullOrEmpty(token))
                                {
                                    await AuthHelper.RemoveToken();
                                }
                                await AuthHelper.SetToken(apiResponse.Result.AccessToken);
                                var refreshToken = await AuthHelper.GetRefreshToken();
                                if (!string.IsNullOrEmpty(refreshToken))
                                {
                                    await AuthHelper.RemoveRefreshToken();
                                }
                                await AuthHelper.SetRefreshToken(apiResponse.Result.RefreshToken);
                                App.UserCredentials = apiResponse.Result;
                                await AuthHelper.ResetCredential(apiResponse.Result, true);
                                await _studentService.CreateNewDailyStreak();
                                // The message is sent after the new tokens and credentials are
                                // stored.
                                WeakReferenceMessenger.Default.Send(new SessionMessagingService(MessagingTypes.ResetData.ToString()));
                                if (Preferences.ContainsKey("DeviceToken"))
                                {
                                    string deviceToken = Preferences.Get("DeviceToken", "");
                                    // The Task.Run is not awaited, so navigation does not wait for
                                    // activation, and its failures are not caught by this method's
                                    // catch block.
                                    Task.Run(async () => await CommonSettings.ActivateDeviceToken(deviceToken));
                                }
                                // The "//" prefix makes this an absolute Shell route rather than a
                                // push onto the current stack.
                                await Shell.Current.GoToAsync("//HomePage");
                            }
                        }
                    }
                    else
                    {
                        // Any response that is not a success gets this fixed message; the server's
                        // message is not shown.
                        await CommonSettings.ShowAlert("Invalid Username or Password", "Info", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                // This covers failures in the request, the token storage, the streak creation and
                // the navigation.
                await CommonSettings.HandleExceptionAndShow(ex, "LoginPageVM", "Please try after sometime");
            }
        }

        #endregion CommandActions

        #region LocalValidationMethods

        public void ValidationMedhod()
        {
            HasError = false;
            // Attribute errors are recorded in the validator's error collection. The texts below
            // come from GetNullError instead, so the email format rule does not affect
            // UserIdError: for example, "abc" gives a null UserIdError and a false HasUserIdError.
            base.ValidateAllProperties();
            UserIdError = GetNullError(UserEmail);
            // These are plain auto-properties, so the view is only updated through these explicit
            // notifications by name.
            OnPropertyChanged("UserIdError");
            HasUserIdError = !string.IsNullOrEmpty(UserIdError);
            OnPropertyChanged("HasUserIdError");
            PasswordError = GetNullError(Passwordd);
            OnPropertyChanged("PasswordError");
            HasPasswordError = !string.IsNullOrEmpty(PasswordError);
            OnPropertyChanged("HasPasswordError");
        }

        public string UserIdError { get; set; }
        public bool HasUserIdError { get; set; }

        public string PasswordError { get; set; }
        public bool HasPasswordError { get; set; }

        /// <summary>
        /// Returns the error text for null or empty input and null otherwise. It only ever sets
        /// HasError to true, so clearing the flag is left to ValidationMedhod.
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

        /// <summary>
        /// This applies the same empty rule to a picker selection, where only null counts as empty.
        /// </summary>
        public string GetPickerError(object pickerSelectedItem)
        {
            if (pickerSelectedItem == null)
            {
                HasError = true;
                return "Field cannot be empty";
            }
            else
                return null;
        }

        #endregion LocalValidationMethods
    }
}
