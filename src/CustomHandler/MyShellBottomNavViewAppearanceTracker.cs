using Android.Content.Res;
using static Android.Graphics.PathIterator;
using Android.Graphics.Drawables;
using Android.Views;
using CommunityToolkit.Mvvm.Messaging;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Badge;
using Microsoft.Maui.Controls.Platform.Compatibility;
using Microsoft.Maui.Platform;
using LorbeTo.Enums;
using LorbeTo.Services.Messaging;
using Android.Graphics;

namespace LorbeTo.CustomHandler
{
    /// <summary>
    /// Styles the Shell bottom bar and shows an unread dot driven by messenger messages.
    /// </summary>
    public class MyShellBottomNavViewAppearanceTracker : ShellBottomNavViewAppearanceTracker, IRecipient<UnReadNoficationMessagingService>
    {

        private BadgeDrawable? badgeDrawable;
        // A message that arrived before the badge existed; SetAppearance applies it.
        private UnReadNoficationMessagingService? pendingMessage;

        public MyShellBottomNavViewAppearanceTracker(IShellContext shellContext, ShellItem shellItem) : base(shellContext, shellItem)
        {
            // WeakReferenceMessenger holds recipients weakly, so this registration alone does not
            // keep the tracker alive.
            WeakReferenceMessenger.Default.Register<UnReadNoficationMessagingService>(this);
        }

        public void Dispose() { }

        public override void ResetAppearance(BottomNavigationView bottomView)
        {
           //no need
        }

        public override void SetAppearance(BottomNavigationView bottomView, IShellAppearanceElement appearance)
        {
            // ✅ Set badge only once
            if (badgeDrawable == null)
            {
                // The badge is attached to the menu item whose id is 2. Receive uses the same id,
                // so both paths share one badge.
                badgeDrawable ??= bottomView.GetOrCreateBadge(2);
                badgeDrawable.SetVisible(false);
                // Replays a message that Receive had to park because no bottom view was reachable
                // yet.
                if (pendingMessage != null)
                {
                    Receive(pendingMessage);
                }
            }

            // Order matters: the first matching state wins, so checked must precede unchecked.
            int[][] states = new int[][]
            {
                new int[] { Android.Resource.Attribute.StateChecked },
                new int[] { -Android.Resource.Attribute.StateChecked }
            };

            int[] colors = new int[]
            {
                Android.Graphics.Color.ParseColor("#FFFFFF"), // Active
                Android.Graphics.Color.ParseColor("#A9A9A9")  // Inactive
            };

            var colorStateList = new Android.Content.Res.ColorStateList(states, colors);

            bottomView.ItemIconTintList = colorStateList;
            bottomView.ItemTextColor = colorStateList;
            bottomView.ItemIconSize = 63;
            bottomView.SetBackgroundColor(Android.Graphics.Color.ParseColor("#000000"));
            bottomView.SetPadding(3, 5, 3, 5);


            for (int i = 0; i < bottomView.Menu.Size(); i++)
            {
                var item = bottomView.Menu.GetItem(i);
                // Dynamically set drawable
                string drawableName = bottomView.SelectedItemId == item.ItemId
                    ? $"tab{i}_filled"
                    : $"tab{i}_outline";

                int drawableId = bottomView.Context.Resources
                    .GetIdentifier(drawableName, "drawable", bottomView.Context.PackageName);
                // GetIdentifier returns 0 when no drawable has that name, and the item then keeps
                // its current icon.
                if (drawableId != 0)
                {
                    var drawable = bottomView.Context.GetDrawable(drawableId);
                    item.SetIcon(drawable);
                }
            }
        }

        public void Receive(UnReadNoficationMessagingService message)
        {
            if (badgeDrawable == null)
            {
                // Without a reachable bottom view the message is parked. Only the latest parked
                // message is kept.
                if (Shell.Current?.Handler?.PlatformView is BottomNavigationView bottomView)
                {
                    badgeDrawable = bottomView.GetOrCreateBadge(2);
                    badgeDrawable.ClearNumber();
                }
                else
                {
                    pendingMessage = message;
                    return;
                }
            }

            // Values other than "IsUnRead" and "IsRead" leave the badge as it is.
            if (message.Value == "IsUnRead" && badgeDrawable != null)
            {
                // Without a number the badge draws as a plain dot rather than a count.
                badgeDrawable.ClearNumber();
                badgeDrawable.BackgroundColor = Android.Graphics.Color.Red.ToArgb();
                badgeDrawable.BadgeGravity = (int)GravityFlags.Top | (int)GravityFlags.End;
                badgeDrawable.VerticalOffset = 9;
                badgeDrawable.HorizontalOffset = 15;
                badgeDrawable.SetVisible(true);
            }
            else if (message.Value == "IsRead" && badgeDrawable != null)
            {
                badgeDrawable.SetVisible(false);
            }
        }
    }
}
