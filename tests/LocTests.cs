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
            var saved = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal("Re-vérifier", Loc.T("Re-vérifier"));
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("Check again", Loc.T("Re-vérifier"));
                // Un texte deja traduit, ou sans entree, revient tel quel.
                Assert.Equal("Check again", Loc.T(Loc.T("Re-vérifier")));
                Assert.Equal("DS4AI", Loc.T("DS4AI"));
            }
            finally { CultureInfo.CurrentUICulture = saved; }
        }
    }
}
