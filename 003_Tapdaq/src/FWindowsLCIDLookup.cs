/// <summary>
/// Resolves no culture codes: always sets lang empty and returns false.
/// </summary>
public class FWindowsLCIDLookup
{
    public static bool TryGetLanguage(int cultureCode, out string lang)
    {
        lang = string.Empty;
        return false;
    }
}
