/*
 * Android entry point that sets up notification permission and a channel, then turns
 * push-notification extras into in-app navigation. The activity runs the same notification handler
 * on first launch and on every later intent. A course notification sends a messenger signal and
 * opens the course page by id. A video notification checks the subscription, loads course details
 * and opens a player on a web URL built from those details. MainApplication hands app construction
 * to MauiProgram.CreateMauiApp.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Activity;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.Messaging;
using LorbeTo.Views.SubViews;
using System.Text.Json;
using System;
using System.Text;
using CommunityToolkit.Maui;
using LorbeTo.Enums;
using Android.Content.Res;
using Android.Graphics;

namespace LorbeTo
{
    /// <summary>
    /// Under SingleTop, a notification tap while this activity is on top arrives through
    /// OnNewIntent instead of creating a new instance, which is why both entry points call
    /// HandleNotification. The listed configuration changes keep the activity alive across
    /// rotation, dark mode and density changes rather than recreating it.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, HardwareAccelerated = true)]
    public class MainActivity : MauiAppCompatActivity
    {
        internal static readonly string Channel_ID = "BririFenChannel";
        internal static readonly int Notification_ID = 101;
        internal static int notificationIdCounter = 0;
        protected override async void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // AdjustResize shrinks the window when the soft keyboard opens, so focused inputs stay
            // visible.
            Window.SetSoftInputMode(SoftInput.AdjustResize);
            // The permission request is not awaited, so the channel is created and the intent
            // handled before the user answers the prompt.
            AskNotificationPermissions();
            CreateNotifactionChannel();
            await HandleNotification(Intent);
        }
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            await HandleNotification(intent);
        }

        private void AskNotificationPermissions()
        {
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new[] { Manifest.Permission.PostNotifications }, 0);
            }
        }

        private void CreateNotifactionChannel()
        {
            // Notification channels exist only from API 26, so on older devices this step is
            // skipped.
            if (OperatingSystem.IsOSPlatformVersionAtLeast("android", 26))
            {
                var channel = new NotificationChannel(Channel_ID, "BririFen Notification Channel", NotificationImportance.Default);
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// Acts only on the value under "NotificationType", compared against the enum member names.
        /// For example, extras NotificationType="NewCourseAdded" and CourseId="42" send the message
        /// and navigate to "CourseAvailPage?CourseId=42".
        /// </summary>
        private async Task HandleNotification(Intent intent)
        {
            var courseType = NotificationTypes.NewCourseAdded.ToString();
            var videoType = NotificationTypes.NewVideoAdded.ToString();
            if (intent != null && intent.Extras != null)
            {
                var keys = intent.Extras.KeySet();
                // Every key is visited but only "NotificationType" triggers work, and each return
                // below ends the whole method, not just this iteration.
                foreach (var key in keys)
                {
                    if (key == "NotificationType")
                    {
                        var NType = intent.Extras.GetString(key);
                        if (NType == courseType)
                        {
                            string cId = intent.Extras.GetString("CourseId");
                            var notification = "Recived";
                            WeakReferenceMessenger.Default.Send(new PushNotificationRecieved(notification));
                            // With no CourseId, a course notification only sends the message and
                            // stays on the current page.
                            if (!string.IsNullOrEmpty(cId))
                            {
                                await Shell.Current.GoToAsync($"CourseAvailPage?CourseId={cId}");
                            }
                        }
                        else if (NType == videoType)
                        {
                            // Missing extras become empty strings, so a missing CourseId fails the
                            // parse below and missing heading or content ids are left out of the
                            // URL.
                            string cIdValue = intent.Extras.GetString("CourseId") ?? "";
                            string ctIdValue = intent.Extras.GetString("ContentId") ?? "";
                            string ctHIdValue = intent.Extras.GetString("ContentHeadingId") ?? "";
                            var notification = "Recived";
                            WeakReferenceMessenger.Default.Send(new PushNotificationRecieved(notification));
                            // Like a course notification, one without a numeric CourseId only
                            // triggers the message above.
                            if (!int.TryParse(cIdValue, out int cIdNumber))
                            {
                                return;
                            }

                            // The subscription check must succeed before course details are
                            // fetched. A failed call shows the status and stops, and a successful
                            // call returning false shows the subscribe alert and stops.
                            var checkSubscriptionStatus = await CommonSettings.CheckCourseSubscription(cIdNumber);
                            if (checkSubscriptionStatus.IsSuccess)
                            {
                                var validsubscrip = checkSubscriptionStatus.Result;
                            }
                            else
                            {
                                await CommonSettings.HandleStatusAndShow(checkSubscriptionStatus.ResponseCode, checkSubscriptionStatus.Message, "MauiAppCompatActivity", "Please try after sometime");
                                return;
                            }
                            if (!checkSubscriptionStatus.Result)
                            {
                                await CommonSettings.ShowAlert("You are not subscribed to this course. Please subscribe to view the content.", "Subscription Required", "Ok");
                                return;
                            }
                            var responseStatusC = await CommonSettings.GetCourseDetails(cIdNumber);
                            if (!responseStatusC.IsSuccess || responseStatusC.Result == null)
                            {
                                await CommonSettings.HandleStatusAndShow(responseStatusC.ResponseCode, responseStatusC.Message, "MainActivity", "Please try after sometime");
                                // When course details cannot be loaded, the status is shown and
                                // the current page is popped before returning.
                                await Shell.Current.Navigation.PopAsync();
                                return;
                            }
                            CourseDetailsResponseDTO courseDetails = responseStatusC.Result;
                            // WebHostUrl is joined directly with the page name, so it must end
                            // with a separator. With CourseDetailsId 42, no heading id and
                            // ContentId "7", the URL ends
                            // "course-details-show.aspx?crs=42&wid=…&wpkv=…&isMobile=true&cont=7".
                            var crsUrl = CommonSettings.WebHostUrl;
                            var courseId = courseDetails.CourseDetailsId.ToString();
                            var crsUserGuid = courseDetails.UserGuid == null ? "" : courseDetails.UserGuid;
                            var crspasskey = courseDetails.PassKey == null ? "" : courseDetails.PassKey;
                            var isMobile = "true";
                            var chId = ctHIdValue == null ? "" : ctHIdValue;
                            var contId = ctIdValue == null ? "" : ctIdValue;

                            var completeCrsurl = $"{crsUrl}course-details-show.aspx?crs={courseId}&wid={crsUserGuid}&wpkv={crspasskey}&isMobile={isMobile}";
                            // ch and cont are appended only when non-blank, so the web page sees
                            // them absent rather than empty.
                            if (!string.IsNullOrWhiteSpace(chId))
                            {
                                completeCrsurl += "&ch=" + chId;
                            }
                            if (!string.IsNullOrWhiteSpace(contId))
                            {
                                completeCrsurl += "&cont=" + contId;
                            }
                            // The player page is pushed on top of whatever page is current and
                            // loads the built URL.
                            await Shell.Current.Navigation.PushAsync(new TestVideoPlayer(completeCrsurl));
                        }
                    }
                }
            }
        }
    }

    [Android.App.Application]
    public class MainApplication : MauiApplication
    {
        /// <summary>
        /// The Android runtime calls this constructor with a JNI handle when it creates the managed
        /// application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
