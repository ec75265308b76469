/*
 * Checks that French returns the key and any other language takes the English table.
 */
using System.Globalization;
using AimColor;
using Xunit;

namespace AimColor.Tests
{
    public class LocTests
    {
        [Fact]
        public void T_FrenchIsTheSource_OtherLanguagesTakeEnglish()
        {
            // `CurrentUICulture` is restored in `finally` so that other tests run in their usual
            // language.
            var saved = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal("Re-vérifier", Loc.T("Re-vérifier"));
                // German has no table of its own and falls back to English.
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("Check again", Loc.T("Re-vérifier"));
                // A text already translated, or with no entry, comes back as it is.
                Assert.Equal("Check again", Loc.T(Loc.T("Re-vérifier")));
                // A text with no entry comes back unchanged.
                Assert.Equal("DS4AI", Loc.T("DS4AI"));
            }
            finally { CultureInfo.CurrentUICulture = saved; }
        }
    }
}
