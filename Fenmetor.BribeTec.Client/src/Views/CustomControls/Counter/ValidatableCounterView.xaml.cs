/*
 * XAML view pairing an entry with decrease and increase tap targets; taps forward to the parent
 * only when it is a ValidatableBaseCounter, otherwise nothing happens.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.Counter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidatableCounterView : ContentView
    {
        public ValidatableCounterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exposes the XAML-named entry, which is assigned by InitializeComponent.
        /// </summary>
        public ValidatableEntry CounterEntryControl => CounterEntry;

        /// <summary>
        /// Value bounds and validation are left to the parent counter.
        /// </summary>
        private void DecreaseTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (Parent as ValidatableBaseCounter)?.TryDecreaseValue();
        }

        private void IncreaseTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (Parent as ValidatableBaseCounter)?.TryIncreaseValue();
        }
    }
}
