using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AimColor
{
    // ----------------------------------------------------------------
    //  Fenetre Preflight (XAML + code-behind)
    // ----------------------------------------------------------------
    public partial class PreflightWindow : Window
    {
        public PreflightWindow()
        {
            InitializeComponent();
            WindowFx.Attach(this);
            Loc.Apply(this);
            // The checks start only once the window is loaded, so the rows and the hourglass icons
            // are on screen before the first result arrives.
            Loaded += async (s, e) => await RunAll();
        }

        static readonly Color COk = Color.FromRgb(15, 155, 108);
        static readonly Color CWarn = Color.FromRgb(199, 125, 10);
        static readonly Color CFail = Color.FromRgb(225, 29, 72);
        static readonly Color CBusy = Color.FromRgb(106, 114, 136);

        bool _busy;

        async Task RunAll()
        {
            // Guards against overlapping runs. The row buttons also return early while _busy is
            // set, so no fix can start in the middle of a full check.
            if (_busy) return;
            _busy = true;
            SetBusyAll();
            // Each check runs on the thread pool, one after another. The await returns to the UI
            // thread, so Apply can touch the controls directly.
            var vg = await Task.Run(Preflight.CheckVigem);
            Apply(IcVigem, LbVigem, BtnVigem, vg.Item1, vg.Item2, vg.Item3);
            var hh = await Task.Run(Preflight.CheckHidHide);
            Apply(IcHid, LbHid, BtnHid, hh.Item1, hh.Item2, hh.Item3);
            var ex = await Task.Run(Preflight.CheckExeAllowed);
            Apply(IcExe, LbExe, BtnExe, ex.Item1, ex.Item2, ex.Item3);
            var ha = await Task.Run(Preflight.CheckHidden);
            Apply(IcHide, LbHide, BtnHide, ha.Item1, ha.Item2, ha.Item3);
            // _busy is cleared only after all four rows are filled. If a check throws, it stays
            // set and every guarded button stays inert.
            _busy = false;
            UpdateGlobal(vg.Item1, hh.Item1, ex.Item1, ha.Item1);
        }

        void SetBusyAll()
        {
            // Each pair links an icon to its label. All four rows are reset before any check runs.
            foreach (var (ic, lb) in new[] { (IcVigem, LbVigem), (IcHid, LbHid), (IcExe, LbExe), (IcHide, LbHide) })
            {
                ic.Text = "⏳";
                ic.Foreground = new SolidColorBrush(CBusy);
                lb.Text = Loc.T("Vérification…");
                lb.Foreground = new SolidColorBrush(CBusy);
            }
        }

        /// <summary>
        /// A null or empty action collapses the row button. The detail and action are passed as
        /// untranslated keys and translated here. Busy, or any other state, shows the hourglass.
        /// </summary>
        void Apply(TextBlock icon, TextBlock label, Button btn, PfState st, string detail, string action)
        {
            (string glyph, Color color) = st switch
            {
                PfState.Ok   => ("✓", COk),
                PfState.Warn => ("⚠", CWarn),
                PfState.Fail => ("✕", CFail),
                _            => ("⏳", CBusy)
            };
            icon.Text = glyph;
            icon.Foreground = new SolidColorBrush(color);
            label.Text = Loc.T(detail);
            // The label is green only for Ok and grey otherwise. The warn and fail colours appear
            // only on the icon.
            label.Foreground = new SolidColorBrush(st == PfState.Ok ? Color.FromRgb(15, 122, 85) : Color.FromRgb(90, 100, 120));
            if (!string.IsNullOrEmpty(action))
            {
                btn.Content = Loc.T(action);
                btn.Visibility = Visibility.Visible;
            }
            else
            {
                btn.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fail outranks Warn. With no failures or warnings, including an empty list, the "all
        /// ready" text is shown.
        /// </summary>
        void UpdateGlobal(params PfState[] all)
        {
            bool hasFail = false, hasWarn = false;
            foreach (var s in all)
            {
                if (s == PfState.Fail) hasFail = true;
                else if (s == PfState.Warn) hasWarn = true;
            }

            if (hasFail)
            {
                LbGlobal.Text = Loc.T("Des prérequis manquent — corrige-les pour une manette 100 % fiable. Tu peux continuer, mais l'aide risque de ne pas marcher.");
                LbGlobal.Foreground = new SolidColorBrush(CFail);
                BtnContinue.Content = Loc.T("CONTINUER QUAND MÊME  →");
            }
            else if (hasWarn)
            {
                LbGlobal.Text = Loc.T("Presque prêt — quelques points à régler pour un confort optimal.");
                LbGlobal.Foreground = new SolidColorBrush(CWarn);
                BtnContinue.Content = Loc.T("CONTINUER  →");
            }
            else
            {
                LbGlobal.Text = Loc.T("Tout est prêt ✔  Bon jeu !");
                LbGlobal.Foreground = new SolidColorBrush(COk);
                BtnContinue.Content = Loc.T("ENTRER DANS LE MENU  →");
            }
        }

        // ---------------- Boutons ----------------

        async void OnVigem(object s, RoutedEventArgs e)
        {
            if (_busy) return;
            string msg = Preflight.RunInstaller("vigem");
            Apply(IcVigem, LbVigem, BtnVigem, PfState.Busy, msg, Loc.T("Re-vérifier"));
            BtnVigem.Content = Loc.T("Re-vérifier");
            await Task.Delay(400);
            var vg = await Task.Run(Preflight.CheckVigem);
            Apply(IcVigem, LbVigem, BtnVigem, vg.Item1, vg.Item2, vg.Item3);
            RefreshGlobal();
        }

        async void OnHid(object s, RoutedEventArgs e)
        {
            if (_busy) return;
            string msg = Preflight.RunInstaller("hidhide");
            Apply(IcHid, LbHid, BtnHid, PfState.Busy, msg, Loc.T("Re-vérifier"));
            var hh = await Task.Run(Preflight.CheckHidHide);
            Apply(IcHid, LbHid, BtnHid, hh.Item1, hh.Item2, hh.Item3);
            RefreshGlobal();
        }

        async void OnExe(object s, RoutedEventArgs e)
        {
            if (_busy) return;
            // The button's current text decides what a click does. The check must return exactly
            // this action string for the comparison to match.
            if (BtnExe.Content as string == Loc.T("Relancer en admin"))
            {
                Preflight.RelaunchAsAdmin();
                return;
            }
            // Disabling the button and setting _busy keeps RunAll and the other row buttons out
            // while the fix runs.
            _busy = true;
            BtnExe.IsEnabled = false;
            Apply(IcExe, LbExe, BtnExe, PfState.Busy, "Ajout de DS4AI à la liste autorisée…", null);
            var fix = await Task.Run(Preflight.FixExeAllowed);
            var ex  = await Task.Run(Preflight.CheckExeAllowed);
            // If the fix reports a failure, its message is shown. The icon and button still come
            // from the fresh check.
            Apply(IcExe, LbExe, BtnExe, ex.Item1, fix.Item1 == PfState.Fail ? fix.Item2 : ex.Item2, ex.Item3);
            _busy = false;
            BtnExe.IsEnabled = true;
            RefreshGlobal();
        }

        async void OnHide(object s, RoutedEventArgs e)
        {
            if (_busy) return;
            if (BtnHide.Content as string == Loc.T("Relancer en admin"))
            {
                Preflight.RelaunchAsAdmin();
                return;
            }
            // In this state the click reruns every check instead of applying the fix.
            if (BtnHide.Content as string == Loc.T("Re-vérifier"))
            {
                await RunAll();
                return;
            }
            _busy = true;
            BtnHide.IsEnabled = false;
            Apply(IcHide, LbHide, BtnHide, PfState.Busy, "Activation du masquage de ta manette…", null);
            var fix = await Task.Run(Preflight.FixHidden);
            var ha  = await Task.Run(Preflight.CheckHidden);
            Apply(IcHide, LbHide, BtnHide, ha.Item1, fix.Item1 == PfState.Fail ? fix.Item2 : ha.Item2, ha.Item3);
            _busy = false;
            BtnHide.IsEnabled = true;
            RefreshGlobal();

            // RefreshGlobal is not awaited, so the summary may still update while this modal box
            // is open.
            switch (fix.Item3)
            {
                case HidePopup.Replug:
                    MessageBox.Show(this,
                        "Manette masquée ✔\n\n" +
                        "Pour une manette HID AUTRE que PlayStation (SCUF, générique DirectInput), le masquage ne prend effet qu'après un rebranchement :\n\n" +
                        "➜ débranche ta manette pendant 5 secondes, puis rebranche-la.\n\n" +
                        "Note : si c'est une manette Xbox, le jeu peut continuer à la voir via XInput malgré ce masquage (limite de HidHide — voir plus bas).",
                        "Masquage — rebranche ta manette", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;

                case HidePopup.XboxNotMaskable:
                    MessageBox.Show(this,
                        "Manette Xbox / compatible détectée.\n\n" +
                        "HidHide ne filtre QUE les périphériques HID. Or les jeux lisent une manette Xbox via le canal XInput/XUSB (pilote Xbox), que HidHide n'intercepte pas — même en Bluetooth (où seul le côté HID serait caché, pas le XInput).\n\n" +
                        "➜ Il n'existe donc AUCUN moyen de cacher une manette Xbox au jeu avec HidHide. Le masquage physique→virtuel ne fonctionne que pour les manettes PlayStation (lues en HID).\n\n" +
                        "Masquer une vraie Xbox demanderait un pilote noyau dédié (comme reWASD), non intégré ici.",
                        "Manette Xbox — non masquable par HidHide", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
            }
        }

        /// <summary>
        /// Reruns all four checks only to refresh the summary line. The rows are left as they are,
        /// and no _busy guard applies here.
        /// </summary>
        async void RefreshGlobal()
        {
            var vg = await Task.Run(Preflight.CheckVigem);
            var hh = await Task.Run(Preflight.CheckHidHide);
            var ex = await Task.Run(Preflight.CheckExeAllowed);
            var ha = await Task.Run(Preflight.CheckHidden);
            UpdateGlobal(vg.Item1, hh.Item1, ex.Item1, ha.Item1);
        }

        async void OnRecheck(object s, RoutedEventArgs e) { await RunAll(); }

        void OnContinue(object s, RoutedEventArgs e)
        {
            var menu = new ModeSelectWindow();
            // The menu becomes MainWindow and is shown before this window closes, so the
            // application always has an open main window.
            Application.Current.MainWindow = menu;
            menu.Show();
            Close();
        }

        void OnDrag(object s, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove();
        }

        /// <summary>
        /// The close button ends the whole application, not just this window.
        /// </summary>
        void OnClose(object s, RoutedEventArgs e) => Application.Current.Shutdown();
    }
}
