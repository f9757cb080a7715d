/*
 * Backs a password-reset screen. SendLink sends the entered email to the auth service while a
 * loading overlay is shown, then sets IsSuccess, IsFailed and Message from the response for the
 * view to bind. ValidationMedhod runs separately: it performs the attribute checks and then sets
 * UserIdError and HasUserIdError through GetNullError, which also turns HasError on.
 * ActyIndtrIsrunning stays true for the whole of SendLink and is cleared in its finally block.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.Views.ErrorPages;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace LorbeTo.ViewModels.StartViewModels
{
    public partial class ForgotPasswordPageVM : ObservableValidator
    {
        private readonly IAuthService _authServices;
        private readonly ILoadingService _loadingService;

        /// <summary>
        /// These attributes are checked only by ValidateAllProperties in ValidationMedhod; SendLink
        /// itself only tests for a null or empty string.
        /// </summary>
        [ObservableProperty]
        [Required(ErrorMessage = "Email is required.")]
        [EmailAddress(ErrorMessage = "Invalid email format.")]
        private string _userEmail;

        [ObservableProperty]
        private bool _actyIndtrIsrunning;

        [ObservableProperty]
        private bool _hasError;

        [ObservableProperty]
        private bool _isSuccess;

        [ObservableProperty]
        private bool _isFailed;

        [ObservableProperty]
        private string _message;

        /// <summary>
        /// These are plain properties without change notification, so ValidationMedhod raises
        /// PropertyChanged for UserIdError and HasUserIdError by hand.
        /// </summary>
        public string UserIdError { get; set; } = null;
        public bool HasUserIdError { get; set; }

        public string PasswordError { get; set; } = null;
        public bool HasPasswordError { get; set; }

        public ForgotPasswordPageVM(IAuthService authenticationService, ILoadingService loadingService)
        {
            _authServices = authenticationService;
            _loadingService = loadingService;
        }
        [RelayCommand]
        public async Task SendLink()
        {
            try
            {
                ActyIndtrIsrunning = true;
                // With a null or empty email no request is sent, and IsSuccess, IsFailed and
                // Message keep their previous values.
                if (!string.IsNullOrEmpty(UserEmail))
                {
                    // The loading overlay closes when the reset call returns or throws.
                    ResponseDTO<string> res;
                    using (await _loadingService.Show())
                        res = await _authServices.SendPasswordResetLink(UserEmail);
                    // IsSuccess and IsFailed are always set as opposites, so only one of the
                    // result states is shown.
                    if (res.IsSuccess)
                    {
                        IsSuccess = true;
                        IsFailed = false;
                        Message = res.Message;
                    }
                    else
                    {
                        IsSuccess = false;
                        IsFailed = true;
                        Message = res.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the overlay or the service leaves the result flags and Message
                // unchanged.
                await CommonSettings.HandleExceptionAndShow(ex, "LoginPageVM", "Please try after sometime");
            }
            finally
            {
                ActyIndtrIsrunning = false;
            }
        }
        public void ValidationMedhod()
        {
            // HasError is cleared first so that only errors from this pass count; GetNullError
            // sets it back to true on an empty email.
            HasError = false;
            ValidateAllProperties();
            UserIdError = GetNullError(UserEmail);
            OnPropertyChanged(nameof(UserIdError));
            HasUserIdError = !string.IsNullOrEmpty(UserIdError);
            OnPropertyChanged(nameof(HasUserIdError));
        }

        /// <summary>
        /// Returns the message and sets HasError for null or empty input only; a whitespace value
        /// such as " " passes and returns null.
        /// </summary>
        public string GetNullError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HasError = true;
                return "Field cannot be empty";
            }
            return null;
        }

        /// <summary>
        /// Same rule as GetNullError, applied to a picker selection: only a null item counts as
        /// empty.
        /// </summary>
        public string GetPickerError(object pickerSelectedItem)
        {
            if (pickerSelectedItem == null)
            {
                HasError = true;
                return "Field cannot be empty";
            }
            return null;
        }
    }
}
