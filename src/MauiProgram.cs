using CommunityToolkit.Maui;
using DevExpress.Maui;
using DevExpress.Maui.Controls;
using DevExpress.Maui.CollectionView;
#if ANDROID
using LorbeTo.CustomHandler;
#endif
using LorbeTo.Helpers;
using LorbeTo.Services;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.ViewModels;
using LorbeTo.ViewModels.MainViewModels;
using LorbeTo.ViewModels.StartViewModels;
using LorbeTo.Views.MainViews;
using LorbeTo.Views.StartViews;
using FFImageLoading.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.LifecycleEvents;
using SkiaSharp.Views.Maui.Controls.Hosting;
using The49.Maui.BottomSheet;
namespace LorbeTo
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeTo.appsettings.json"))
            {
                if (stream != null)
                {
                    var config = new ConfigurationBuilder().AddJsonStream(stream).Build();
                    builder.Configuration.AddConfiguration(config);
                }
                // LORBETO_BaseUrl and LORBETO_WebHostUrl point a run at another server; every
                // helper then talks to that one server.
                builder.Configuration.AddEnvironmentVariables("LORBETO_");
                CommonSettings.baseUrlCustomer = AuthHelper.baseUrlCustomer = builder.Configuration["BaseUrl"] ?? CommonSettings.baseUrlCustomer;
                CommonSettings.WebHostUrl = builder.Configuration["WebHostUrl"] ?? CommonSettings.WebHostUrl;
                builder
                .UseMauiApp<App>()
                .UseDevExpressCollectionView()
                .UseDevExpressControls()
                .UseMauiCommunityToolkit()
                .UseFFImageLoading()
                .UseDevExpress()
                .UseBottomSheet()
                .UseSkiaSharp()
                .ConfigureMauiHandlers(handlers =>
                {
#if ANDROID
                    handlers.AddHandler(typeof(Shell), typeof(MyShellRenderer));
                    handlers.AddHandler<Microsoft.Maui.Controls.WebView, AndroidWebViewHandler>();
#endif
                    handlers.AddHandler(typeof(DXCollectionView), typeof(DevExpress.Maui.CollectionView.Internal.DXCollectionViewHandler));
#if ANDROID
                    handlers.AddHandler(typeof(Entry), typeof(CustomEntryHandler));
                    handlers.AddHandler(typeof(DatePicker), typeof(CustomDatePickerHandler));
                    handlers.AddHandler(typeof(TimePicker), typeof(CustomTimePickerHandler));
                    handlers.AddHandler(typeof(Picker), typeof(CustomPickerHandler));
                    handlers.AddHandler(typeof(Editor), typeof(CustomEditorHandler));
#endif
                })
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                    fonts.AddFont("fa-brands-400.ttf", "IconBrand");
                    fonts.AddFont("fa-regular-400.ttf", "IconRegular");
                    fonts.AddFont("fa-solid-900.ttf", "IconSolid");
                    fonts.AddFont("MaterialIcons-Regular.ttf", "MatIconR");
                    fonts.AddFont("Poppins-Medium.ttf", "Poppins_M");
                    fonts.AddFont("Poppins-Regular.ttf", "Poppins_R");
                    fonts.AddFont("Poppins-SemiBold.ttf", "Poppins_SB");
                });
#if ANDROID
                AndroidWebViewHandler.EnableVideoFeatures();
#endif
                builder.Services.AddSingletonWithShellRoute<RegistrationPage, RegistrationPageVM>("RegistrationPage");
                builder.Services.AddSingletonWithShellRoute<ForgotPasswordPage, ForgotPasswordPageVM>("ForgotPasswordPage");
                builder.Services.AddScoped<LoadingPage>();
                builder.Services.AddScoped<LoadingPageVM>();
                builder.Services.AddScoped<LoginPage>();
                builder.Services.AddScoped<LoginPageVM>();
                builder.Services.AddScoped<HomePage>();
                builder.Services.AddScoped<ProfilePage>();
                builder.Services.AddScoped<StreakPage>();
                builder.Services.AddScoped<NotificationPage>();
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.CourseAvailPage, ViewModels.SubViewModels.CourseAvailPageVM>("CourseAvailPage");
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.CourseNotAvailPage, ViewModels.SubViewModels.CourseNotAvailPageVM>("CourseNotAvailPage");
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.SubscriptionPage, ViewModels.SubViewModels.SubscriptionPageVM>("SubscriptionPage");
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.SubscriptionCheckoutPage, ViewModels.SubViewModels.SubscriptionCheckoutPageVM>("SubscriptionCheckoutPage");
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.MySubscriptionPage, ViewModels.SubViewModels.MySubscriptionPageVM>("MySubscriptionPage");
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.RenewalSubscriptionPage, ViewModels.SubViewModels.RenewalSubscriptionPageVM>("RenewalSubscriptionPage");
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.RenewalSubscriptionCheckoutPage, ViewModels.SubViewModels.RenewalSubscriptionCheckoutPageVM>("RenewalSubscriptionCheckoutPage");
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.ProfileDetailsPage, ViewModels.SubViewModels.ProfileDetailsPageVM>("ProfileDetailsPage");
                builder.Services.AddSingletonWithShellRoute<Views.SubViews.EditProfileDetailsPage, ViewModels.SubViewModels.EditProfileDetailsPageVM>("EditProfileDetailsPage");
                builder.Services.AddSingletonWithShellRoute<DashboardPage, DashboardPageVM>("DashboardPage");

                builder.Services.AddScoped<HomePageVM>();
                builder.Services.AddScoped<ProfilePageVM>();
                builder.Services.AddScoped<StreakPageVM>();
                builder.Services.AddScoped<NotificationPageVM>();
                builder.Services.AddSingleton<IAuthService, AuthService>();
                builder.Services.AddSingleton<ILoadingService, LoadingService>();
                builder.Services.AddSingleton<IMasterService, MasterService>();
                builder.Services.AddSingleton<ICourseService, CourseService>();
                builder.Services.AddSingleton<IStudentService, StudentService>();
                builder.Services.AddSingleton<INotificationService, NotificationService>();
                builder.Services.AddSingleton<ISubscriptionService, SubscriptionService>();
                var app = builder.Build();
                Services = app.Services;
                return app;
            }
        }

        public static IServiceProvider Services { get; private set; }
    }



}
