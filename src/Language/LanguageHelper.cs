namespace TELTAFEN.BELMEZALanguage;

public class LanguageHelper
{
    public static int language = 0;

    public static void SetLanguage()
    {
    }

    private static void SwitchLanguage(string culture)
    {
        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
    }
}
