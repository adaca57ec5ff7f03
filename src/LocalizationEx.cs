/*
 * XAML markup extension that supplies Localization.Translate of its Text when the markup is
 * loaded, so the text is translated once at load time.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace ObbeNor
{
  public class LocalizationEx : MarkupExtension
  {
    private string text;

    public LocalizationEx()
    {

    }
    public override object ProvideValue(IServiceProvider provider)
    {
      return Localization.Translate(text);
    }

    public string Text
    {
      get
      {
        return text;
      }
      set
      {
        text = value;
      }
    }
  }
}
