/*
 * Keeps at most one full-screen video view at a time. OnShowCustomView lays the view handed over
 * by the page across the window and hides the system bars. OnHideCustomView removes that view,
 * shows the bars again and tells the web view through the stored callback. Both methods reach the
 * window through the handler's platform view, or the current activity when that view has no
 * activity.
 */
using Android.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Microsoft.Maui.Handlers;

namespace LorbeTo.CustomHandler
{
    /// <summary>
    /// Chrome client that AndroidWebViewHandler.EnableVideoFeatures sets on the player page's web view:
    /// the HTML5 player's full-screen view is laid over the activity, and hiding it returns to the page.
    /// </summary>
    public class WebPlayerChromeClient : WebChromeClient
    {
        readonly IWebViewHandler _handler;
        /// <summary>
        /// Set while a full-screen view is shown and cleared on hide. While it is set, any further
        /// show request is refused.
        /// </summary>
        Android.Views.View _fullScreenView;
        ICustomViewCallback _fullScreenCallback;

        public WebPlayerChromeClient(IWebViewHandler handler)
        {
            _handler = handler;
        }

        Activity Activity => _handler.PlatformView?.Context as Activity
            ?? Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

        public override void OnShowCustomView(Android.Views.View view, ICustomViewCallback callback)
        {
            var decorView = Activity?.Window?.DecorView as FrameLayout;
            // A second request while one view is shown is declined at once by reporting the view
            // as hidden. So is a window whose root is not a FrameLayout.
            if (_fullScreenView != null || decorView == null)
            {
                callback?.OnCustomViewHidden();
                return;
            }

            _fullScreenView = view;
            _fullScreenCallback = callback;
            decorView.AddView(view, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            decorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.ImmersiveSticky);
        }

        public override void OnHideCustomView()
        {
            if (_fullScreenView == null) return;

            if (Activity?.Window?.DecorView is FrameLayout decorView)
            {
                decorView.RemoveView(_fullScreenView);
                decorView.SystemUiVisibility = StatusBarVisibility.Visible;
            }
            _fullScreenView = null;
            _fullScreenCallback?.OnCustomViewHidden();
            _fullScreenCallback = null;
        }
    }
}
