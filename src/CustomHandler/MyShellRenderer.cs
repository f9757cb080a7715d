/*
 * Extends the Shell renderer so that MyShellBottomNavViewAppearanceTracker handles the bottom
 * navigation bar's look instead of the default tracker.
 */
using Android.Content;
using Android.Runtime;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform.Compatibility;

namespace LorbeTo.CustomHandler
{
    public class MyShellRenderer : ShellRenderer
    {
        public MyShellRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Shell calls this for each ShellItem that needs a bottom-bar tracker.
        /// </summary>
        protected override IShellBottomNavViewAppearanceTracker CreateBottomNavViewAppearanceTracker(
            ShellItem shellItem)
        {
            return new MyShellBottomNavViewAppearanceTracker(this, shellItem);
        }
    }
}
