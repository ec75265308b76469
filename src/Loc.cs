/*
 * Translates the interface's French texts into English whenever the interface language is not
 * French. `T` looks a French key up in one table, and `Apply` walks a window's logical tree
 * through that same lookup. Each key must match the French text in the XAML, or in a message from
 * `Preflight`, character for character, including the double spaces and arrows. A key that does
 * not match stays in French without any error.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace AimColor
{
    // ----------------------------------------------------------------
    //  Loc : les textes dans la langue de l'utilisateur
    //  (le francais est la langue source ; toute autre langue prend l'anglais)
    // ----------------------------------------------------------------
    public static class Loc
    {
        /// <summary>
        /// Index initializers go through the indexer, so a key written twice keeps its last value
        /// instead of throwing. A typo in a key leaves that text untranslated.
        /// </summary>
        static readonly Dictionary<string, string> En = new Dictionary<string, string>
        {
            // Window
            ["Masquage"] = "Hiding",
            ["Re-vérifier"] = "Check again",
            ["CONTINUER  →"] = "CONTINUE  →",
            ["Vérification…"] = "Checking…",
            ["Des prérequis manquent — corrige-les pour une manette 100 % fiable. Tu peux continuer, mais l'aide risque de ne pas marcher."] =
                "Some prerequisites are missing — fix them for a 100 % reliable controller. You can continue, but the assist may not work.",
            ["CONTINUER QUAND MÊME  →"] = "CONTINUE ANYWAY  →",
            ["Presque prêt — quelques points à régler pour un confort optimal."] = "Almost ready — a few things to fix for the best experience.",
            ["Tout est prêt ✔  Bon jeu !"] = "All set ✔  Have fun!",
            ["ENTRER DANS LE MENU  →"] = "ENTER THE MENU  →",
            ["Relancer en admin"] = "Restart as admin",
            ["Ajout de DS4AI à la liste autorisée…"] = "Adding DS4AI to the allowed list…",
            ["Activation du masquage de ta manette…"] = "Hiding your controller…",
            // Preflight
            ["Installer"] = "Install",
            ["Autoriser"] = "Allow",
            ["Masquer"] = "Hide",
            ["Pilote ViGEm Bus installé."] = "ViGEm Bus driver installed.",
            ["Pilote ViGEm Bus absent — la manette virtuelle ne peut pas être créée."] = "ViGEm Bus driver missing — the virtual controller cannot be created.",
            ["Pilote HidHide installé."] = "HidHide driver installed.",
            ["Pilote HidHide absent — ta vraie manette ne peut pas être cachée."] = "HidHide driver missing — your real controller cannot be hidden.",
            ["Installe d'abord HidHide."] = "Install HidHide first.",
            ["Accès à HidHide refusé — relance DS4AI en administrateur."] = "Access to HidHide denied — restart DS4AI as administrator.",
            ["DS4AI est dans la liste autorisée de HidHide."] = "DS4AI is in HidHide's allowed list.",
            ["DS4AI n'est pas autorisé : il ne verra pas ta manette masquée."] = "DS4AI is not allowed: it won't see your hidden controller.",
            ["DS4AI ajouté à la liste autorisée."] = "DS4AI added to the allowed list.",
            ["Aucune manette détectée — branche-la puis re-vérifie."] = "No controller detected — plug it in, then check again.",
            ["Ta manette est cachée au jeu."] = "Your controller is hidden from the game.",
            ["Ta manette est encore visible par le jeu."] = "Your controller is still visible to the game.",
            ["Masquage activé."] = "Hiding enabled.",
            ["Installateur introuvable dans le dossier redist."] = "Installer not found in the redist folder.",
            ["Installation terminée — vérification…"] = "Installation finished — checking…",
            ["Installation annulée : droits administrateur refusés."] = "Installation cancelled: administrator rights refused.",
        };

        /// <summary>
        /// The key in the interface's language. A key with no entry comes back as it is, so a text
        /// already translated passes a second time unchanged.
        /// </summary>
        public static string T(string key)
        {
            // Only the two-letter language decides the result, so fr-FR and fr-CA both return the
            // key, while de-DE or en-US go to the table. The culture is read on every call, so
            // changing `CurrentUICulture` takes effect at once.
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr") return key;
            // When `TryGetValue` misses, the key itself comes back. An English value therefore
            // passes again unchanged, unless it also happens to be a French key.
            return En.TryGetValue(key, out var en) ? en : key;
        }

        /// <summary>
        /// Translates the texts set by the XAML: the title, the TextBlocks and the buttons with text.
        /// </summary>
        public static void Apply(Window w)
        {
            // The title is not part of the logical tree that `Walk` visits, so it is translated
            // separately.
            w.Title = T(w.Title);
            // Only the texts present when this runs are translated; a text set later must go
            // through `T` itself.
            Walk(w);
        }

        /// <summary>
        /// The parameter is `object` because logical children can be plain strings, such as a
        /// button's string content. Elements that exist only in templates are not part of the
        /// logical tree and are never reached.
        /// </summary>
        static void Walk(object node)
        {
            // A button with a panel as its content fails the string test and is left alone here.
            // Its inner TextBlocks are still reached by the recursion below.
            if (node is TextBlock tb) tb.Text = T(tb.Text);
            else if (node is ContentControl cc && cc.Content is string s) cc.Content = T(s);
            // Strings are not dependency objects, so the recursion stops at them.
            if (node is DependencyObject d)
                foreach (var child in LogicalTreeHelper.GetChildren(d)) Walk(child);
        }
    }
}
