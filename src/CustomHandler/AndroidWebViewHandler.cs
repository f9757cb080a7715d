/*
 * Sets up the Android WebView for media: each connected view gets JavaScript, DOM storage and
 * autoplay. A static call swaps the shared WebChromeClient mapping for WebPlayerChromeClient on
 * Android 8.0 and later.
 */
using Android.Graphics;
using Android.Webkit;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Android.Runtime;
using Android.Views;
using Microsoft.Maui.Platform;

namespace LorbeTo.CustomHandler
{
    public class AndroidWebViewHandler : WebViewHandler
    {
        protected override void ConnectHandler(Android.Webkit.WebView platformView)
        {
            // Base setup runs first, so the settings below are applied over it.
            base.ConnectHandler(platformView);

            // Ensure compatibility with video playback
            platformView.Settings.SetSupportMultipleWindows(false);
            platformView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            platformView.Settings.JavaScriptEnabled = true;
            platformView.Settings.DomStorageEnabled = true;
            platformView.Settings.MediaPlaybackRequiresUserGesture = false;
        }

        [System.Runtime.Versioning.SupportedOSPlatform("android26.0")]
        public static void EnableVideoFeatures()
        {
            // Mapper is static, so this affects every WebViewHandler. The previous mapping, passed
            // as args, is never called, so the default chrome client is replaced.
            Microsoft.Maui.Handlers.WebViewHandler.Mapper.ModifyMapping("WebChromeClient", (handler, view, args) =>
            {
                // Set up WebChromeClient to handle JavaScript dialogs and video playback
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                {                  
                    handler.PlatformView.SetWebChromeClient(new WebPlayerChromeClient(handler));
                }
            });
        }
    }    
}
