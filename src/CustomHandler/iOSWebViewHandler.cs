/*
 * Adds nothing and behaves exactly like the base WebViewHandler.
 */
using Android.Webkit;
using Microsoft.Maui.Handlers;

namespace LorbeTo.CustomHandler;

public class iOSWebViewHandler : WebViewHandler
{
}
