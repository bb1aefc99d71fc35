// Stand-in for I2 Localization's ScriptLocalization: a term's text in the current language; a missing term reads as itself.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTermTranslation(Term);
        }

        // The terms file holds no right-to-left language, so FixForRTL changes nothing.
        public static string Get(string Term, bool FixForRTL)
        {
            return LocalizationManager.GetTermTranslation(Term);
        }
    }
}
