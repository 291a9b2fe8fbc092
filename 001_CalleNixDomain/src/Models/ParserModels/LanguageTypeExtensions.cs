/*
 * Reports conversion support by language: UNKNOWN, PCL5, PCL6, PS and XPS return true, and every
 * other value returns false.
 */
namespace CalleNix.Domain.Models.ParserModels
{
    public static class LanguageTypeExtensions
    {
        public static bool IsConversionSupported(this LanguageType type) =>
            type switch
            {
                LanguageType.UNKNOWN or LanguageType.PCL5 or LanguageType.PCL6
                        or LanguageType.PS or LanguageType.XPS => true,
                _ => false
            };                
    }
}
