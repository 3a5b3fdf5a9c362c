using UnityEngine;

namespace MimesisMap;

/// <summary>Russian or English, chosen by the setting or, on Auto, by the system language.</summary>
internal static class Loc
{
    public static bool Ru
    {
        get
        {
            // A Language entry that is not yet bound counts as Auto.
            var l = Cfg.Language != null ? Cfg.Language.Value : Lang.Auto;
            if (l == Lang.Russian) return true;
            if (l == Lang.English) return false;
            // Belarusian and Ukrainian systems also get Russian.
            return Application.systemLanguage == SystemLanguage.Russian
                || Application.systemLanguage == SystemLanguage.Belarusian
                || Application.systemLanguage == SystemLanguage.Ukrainian;
        }
    }

    public static string T(string ru, string en) => Ru ? ru : en;
}
