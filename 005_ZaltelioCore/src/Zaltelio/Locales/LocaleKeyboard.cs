using Zaltelio.UI.Controls;

namespace Zaltelio.Locales
{
  public abstract partial class Locale
  {
    // the on-screen keyboard for the letters of the locale's code page
    public Keyboard.KeyLayout KeyboardLayout
    {
      get
      {
        return GetCodePage(iCountryCodeId) == 1251 ? Keyboard.KeyLayout.Cyrillic : Keyboard.KeyLayout.Qwerty;
      }
    }
  }
}
