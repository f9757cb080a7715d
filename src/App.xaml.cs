/*
 * Holds app-wide static state, such as search filters, subscription choices and the logged-in
 * customer's credentials, that any page can read or set; it also opens the single window with the
 * shell as its root page.
 */
using LorbeTo.Models.ResponseModels;

namespace LorbeTo
{
    public partial class App : Microsoft.Maui.Controls.Application
    {
        public static string SearchText { get; set; } = string.Empty;
        public static string SortByFilter { get; set; } = string.Empty;
        public static string CategoryIds { get; set; } = string.Empty;
        public static string InstructorIds { get; set; } = string.Empty;

        public static string ClickedSubscriptionPlan { get; set; } = string.Empty;
        /// <summary>
        /// Monthly starts selected and yearly unselected; the two flags are separate properties
        /// with no link kept between them here.
        /// </summary>
        public static bool IsMonthlyPlan { get; set; } = true;
        public static bool IsYearlyPlan { get; set; } = false;
        public static bool IsFromSearch { get; set; } = false;
        public static int SubscriptionClickedCourseId { get; set; } = 0;

        public static SubscriptionResponseDTO SelectedSubscriptionPlan { get; set; } = new SubscriptionResponseDTO();
        public static HomeSubscriptionResponseDTO HomeSelectedSubscriptionPlan { get; set; } = new HomeSubscriptionResponseDTO();
        public static string ExistingSubscriptionGuid { get; set; } = string.Empty;

        /// <summary>
        /// There is no initializer, so this stays null until a login response is stored.
        /// </summary>
        public static CustomerLoginResponseDTO UserCredentials { get; set; }


        public App()
        {
            InitializeComponent();
        }

        protected override Microsoft.Maui.Controls.Window CreateWindow(Microsoft.Maui.IActivationState activationState)
        {
            return new Microsoft.Maui.Controls.Window(new AppShell());
        }
    }
}
