/*
 * A dialog with a settable title, icon and content, shown by ShowDialog, that raises OnClosing.
 */
using System;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IPromptDialog
    {
        string DialogTitle { get; set; }
        string DialogIcon { get; set; }
        View DialogContent { get; set; }
        void ShowDialog();

        event EventHandler OnClosing;
    }
}
