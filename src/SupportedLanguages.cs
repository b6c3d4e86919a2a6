public enum SupportedLanguages
{
EN, EL, FR, IT, DE, ES, JA, KO, PT, RU, // keep these enum names in sphinx/qc_main/source/chapters/chapter_LM.rst up to date
/// <summary>
/// ZH_HANS is 10, and appending new languages here leaves the earlier values unchanged.
/// </summary>
ZH_HANS, NL, ZH_HANT
}
