/*
 * Adds toolbar items to a page according to the platform it runs on. The three settable lists
 * start empty, and on attach the list matching Device.RuntimePlatform is appended to the page's
 * ToolbarItems.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Behaviors
{
    [ExcludeFromCodeCoverage]
    public class OnPlatformToolbarItems : Behavior<Page>
    {
        public OnPlatformToolbarItems()
        {
            iOS = new List<ToolbarItem>();
            Android = new List<ToolbarItem>();
            UWP = new List<ToolbarItem>();
        }

        protected override void OnAttachedTo(Page bindable)
        {
            IList<ToolbarItem> toolbarItems;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS: toolbarItems = iOS; break;
                case Device.Android: toolbarItems = Android; break;
                case Device.UWP: toolbarItems = UWP; break;
                // Any other platform gets an empty list, so no items are added.
                default: toolbarItems = new List<ToolbarItem>(); break;
            }

            foreach (var item in toolbarItems)
            {
                // Items are appended after any the page already has, rather than replacing them.
                bindable.ToolbarItems.Add(item);
            }

            base.OnAttachedTo(bindable);
        }

        public IList<ToolbarItem> iOS { get; set; }
        public IList<ToolbarItem> Android { get; set; }
        public IList<ToolbarItem> UWP { get; set; }
    }
}
