using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// An entry drawn without its native border or underline; the platforms' renderers look for
    /// this type. It behaves as any other entry.
    /// </summary>
    public class EntryWithoutBorder : Entry
    {
    }
}
