/*
 * A ZXing barcode image view subclass that adds no members.
 */
using System.Diagnostics.CodeAnalysis;
using ZXing.Net.Mobile.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [ExcludeFromCodeCoverage]
    public class BarcodeImageView : ZXingBarcodeImageView
    {
    }
}
