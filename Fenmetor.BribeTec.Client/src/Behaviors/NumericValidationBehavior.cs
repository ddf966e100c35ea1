/*
 * Keeps an Entry's text numeric by checking each text change and, when any character is not a
 * digit, writing back the new text minus its last character.
 */
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Behaviors
{

    public class NumericValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            ((Entry)bindable).TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            ((Entry)bindable).TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }
        private static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Empty or whitespace-only text is left alone. For example, typing 12a yields 12,
            // which raises TextChanged again and then passes the check.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                var isValid = args.NewTextValue.ToCharArray().All(x => char.IsDigit(x)); //Make sure all characters are numbers
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
