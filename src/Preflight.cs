using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Nefarius.Drivers.HidHide;
using Nefarius.Drivers.HidHide.Exceptions;
using Nefarius.Utilities.DeviceManagement.PnP;

namespace AimColor
{
    public enum PfState { Ok, Warn, Fail, Busy }

    // None: a fix that needs no popup.
    public enum HidePopup { None, Replug, XboxNotMaskable }

    // ----------------------------------------------------------------
    //  Preflight : les quatre verifications et leurs corrections
    //  (details et actions rendus en cles francaises, traduites par la fenetre)
    // ----------------------------------------------------------------
    public static class Preflight
    {
        // The HidHide driver. A test can put a double in its place.
        internal static IHidHideControlService Hid = new HidHideControlService();

        static readonly Guid VigemBusInterface = new Guid("96E42B22-F5E9-42F8-B043-ED0F932F014F");

        // The two results shared by CheckExeAllowed and CheckHidden.
        static readonly (PfState, string, string?) NoHidHide = (PfState.Fail, "Installe d'abord HidHide.", null);
        static readonly (PfState, string, string?) Refused =
            (PfState.Warn, "Accès à HidHide refusé — relance DS4AI en administrateur.", "Relancer en admin");

        static string ExePath => Environment.ProcessPath ?? "";

        public static (PfState, string, string?) CheckVigem()
        {
            return Devcon.FindByInterfaceGuid(VigemBusInterface, out PnPDevice _)
                ? (PfState.Ok, "Pilote ViGEm Bus installé.", null)
                : (PfState.Fail, "Pilote ViGEm Bus absent — la manette virtuelle ne peut pas être créée.", "Installer");
        }

        public static (PfState, string, string?) CheckHidHide()
        {
            return Hid.IsInstalled
                ? (PfState.Ok, "Pilote HidHide installé.", null)
                : (PfState.Fail, "Pilote HidHide absent — ta vraie manette ne peut pas être cachée.", "Installer");
        }

        public static (PfState, string, string?) CheckExeAllowed()
        {
            if (!Hid.IsInstalled) return NoHidHide;
            try
            {
                return Hid.ApplicationPaths.Contains(ExePath, StringComparer.OrdinalIgnoreCase)
                    ? (PfState.Ok, "DS4AI est dans la liste autorisée de HidHide.", null)
                    : (PfState.Fail, "DS4AI n'est pas autorisé : il ne verra pas ta manette masquée.", "Autoriser");
            }
            catch (HidHideDriverAccessFailedException)
            {
                return Refused;
            }
        }

        public static (PfState, string) FixExeAllowed()
        {
            try
            {
                Hid.AddApplicationPath(ExePath);
                return (PfState.Ok, "DS4AI ajouté à la liste autorisée.");
            }
            catch (Exception ex)
            {
                return (PfState.Fail, ex.Message);
            }
        }

        /// <summary>
        /// The physical controllers: the present HIDs that are not virtual (DS4AI's virtual controller
        /// on ViGEm Bus must stay visible) and whose compatible IDs are those of a game controller.
        /// </summary>
        static List<PnPDevice> Controllers()
        {
            var list = new List<PnPDevice>();
            for (int i = 0; Devcon.FindByInterfaceGuid(DeviceInterfaceIds.HidDevice, out PnPDevice dev, i); i++)
            {
                if (!dev.IsVirtual() && dev.CompatibleIds?.Any(id => id.Contains("HID_DEVICE_SYSTEM_GAME", StringComparison.OrdinalIgnoreCase)) == true)
                    list.Add(dev);
            }
            return list;
        }

        public static (PfState, string, string?) CheckHidden()
        {
            if (!Hid.IsInstalled) return NoHidHide;
            IReadOnlyList<string> blocked;
            bool active;
            try
            {
                blocked = Hid.BlockedInstanceIds;
                active = Hid.IsActive;
            }
            catch (HidHideDriverAccessFailedException)
            {
                return Refused;
            }
            var pads = Controllers();
            if (pads.Count == 0) return (PfState.Warn, "Aucune manette détectée — branche-la puis re-vérifie.", "Re-vérifier");
            return active && pads.All(p => blocked.Contains(p.InstanceId, StringComparer.OrdinalIgnoreCase))
                ? (PfState.Ok, "Ta manette est cachée au jeu.", null)
                : (PfState.Warn, "Ta manette est encore visible par le jeu.", "Masquer");
        }

        public static (PfState, string, HidePopup) FixHidden()
        {
            var pads = Controllers();
            try
            {
                foreach (var p in pads) Hid.AddBlockedInstanceId(p.InstanceId);
                Hid.IsActive = true;
            }
            catch (HidHideException ex)
            {
                return (PfState.Fail, ex.Message, HidePopup.None);
            }
            return (PfState.Ok, "Masquage activé.", PopupFor(pads.Select(p => p.HardwareIds ?? Enumerable.Empty<string>())));
        }

        /// <summary>
        /// An Xbox pad (VID_045E, or an XInput "IG_" interface) cannot be hidden. PlayStation pads
        /// (VID_054C) alone need nothing. Any other controller must be plugged in again.
        /// </summary>
        internal static HidePopup PopupFor(IEnumerable<IEnumerable<string>> hardwareIds)
        {
            var pads = hardwareIds.Select(ids => string.Join(" ", ids).ToUpperInvariant()).ToList();
            if (pads.Any(ids => ids.Contains("VID_045E") || ids.Contains("IG_"))) return HidePopup.XboxNotMaskable;
            return pads.All(ids => ids.Contains("VID_054C")) ? HidePopup.None : HidePopup.Replug;
        }

        /// <summary>
        /// Starts as admin the installer in the redist folder whose name begins with the key
        /// ("vigem", "hidhide"), waits for it to end and returns the message the row shows.
        /// </summary>
        public static string RunInstaller(string which)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "redist");
            string? file = Directory.Exists(dir)
                ? Directory.EnumerateFiles(dir, which + "*.exe", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }).FirstOrDefault()
                : null;
            if (file == null) return "Installateur introuvable dans le dossier redist.";
            try
            {
                using var p = Process.Start(new ProcessStartInfo(file) { UseShellExecute = true, Verb = "runas" });
                p?.WaitForExit();
                return "Installation terminée — vérification…";
            }
            catch (Win32Exception)
            {
                return "Installation annulée : droits administrateur refusés.";
            }
        }

        // A refused elevation leaves the program as it is.
        public static void RelaunchAsAdmin()
        {
            try
            {
                Process.Start(new ProcessStartInfo(ExePath) { UseShellExecute = true, Verb = "runas" });
                Application.Current.Shutdown();
            }
            catch (Win32Exception) { }
        }
    }
}
