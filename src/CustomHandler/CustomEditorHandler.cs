/*
 * Hides the underline of multi-line editors on Android by making the native background tint
 * transparent.
 */
using Android.Content.Res;
using Android.Graphics;
using Microsoft.Maui.Handlers;

namespace LorbeTo.CustomHandler
{
    public class CustomEditorHandler : EditorHandler
    {
        public CustomEditorHandler()
        {
            // Customize the handler for Android
            EditorHandler.Mapper.AppendToMapping("NoUnderline", (handler, view) =>
            {
                if (handler.PlatformView != null)
                {
                    handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);//Set Underline Transparent
                }
            });
        }
    }
}
