using System.Globalization;
using NetDriveManager.Core.Models;

namespace NetDriveManager.App.Localization;

public static class LanguageService
{
    /// <summary>
    /// System suit la langue d'interface du système si elle est l'anglais, sinon le français ;
    /// Fr et En s'imposent tels quels.
    /// </summary>
    public static void Apply(AppLanguage language) =>
        Localizer.Instance.SetCulture(language switch
        {
            AppLanguage.En => "en",
            AppLanguage.Fr => "fr",
            // InstalledUICulture reste la langue du système même après un changement de
            // CurrentUICulture par l'appli.
            _ => CultureInfo.InstalledUICulture.TwoLetterISOLanguageName == "en" ? "en" : "fr",
        });
}
