/*
 * Hides the Android underline under single-line entries by making the native background tint
 * transparent.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Handlers;

namespace LorbeTo.CustomHandler;

public class CustomEntryHandler : EntryHandler
{
    public CustomEntryHandler()
    {
        // Customize the handler for Android
        EntryHandler.Mapper.AppendToMapping("NoUnderline", (handler, view) =>
        {
            // PlatformView can be null before the native view exists, and then nothing is tinted.
            if (handler.PlatformView != null)
            {
                handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);//Set Background Underline Transparent
            }
        });
    }
}
