/*
 * XAML markup extension that turns its Text key into a display string through the shared
 * Translator, then optionally formats and uppercases it.
 */
using System;
using Fenmetor.BribeTec.Client.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Resources
{
	[ContentProperty(nameof(Text))]
	public class TranslateExtension : IMarkupExtension
	{
		public TranslateExtension()
		{
		}

		public string Text { get; set; }
		public string StringFormat { get; set; }
		public bool IsUppercaseEnabled { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
			{
				return string.Empty;
			}

			// If Translator.Instance is null or Translate returns null, the markup gets null, not
			// the empty string used for a null Text.
			var translatedText = Translator.Instance?.Translate(Text);

			if (translatedText == null)
			{
				return null;
			}

			var formattedText = StringFormat != null ? string.Format(StringFormat, translatedText) : translatedText;             
            return IsUppercaseEnabled ? formattedText.ToUpper() : formattedText;
		}
	}
}
