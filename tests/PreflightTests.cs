/*
 * An in-memory double of the HidHide driver stands in for `Preflight.Hid` through the test class
 * constructor. The tests then drive the check and fix methods by flipping the double's flags.
 * xUnit builds a new test class instance for each fact, so every fact starts with an installed,
 * non-refusing driver and empty lists.
 */
using System;
using System.Collections.Generic;
using AimColor;
using Nefarius.Drivers.HidHide;
using Nefarius.Drivers.HidHide.Exceptions;
using Xunit;

namespace AimColor.Tests
{
    // Double of the HidHide driver: the lists live in memory (the access exception has only an internal constructor).
    class FakeHidHide : IHidHideControlService
    {
        /// <summary>
        /// One flag drives `IsInstalled`, `IsDriverNodePresent` and `IsOperational` together.
        /// </summary>
        public bool Installed = true;
        /// <summary>
        /// While set, reading either list or adding to it throws the access exception; the remove
        /// and clear methods ignore the flag.
        /// </summary>
        public bool Refuse;
        readonly List<string> _apps = new List<string>();
        readonly List<string> _blocked = new List<string>();

        /// <summary>
        /// The exception is built by reflection with its non-public constructor. Otherwise `Guard`
        /// returns the live list itself, so a reader also sees later additions.
        /// </summary>
        IReadOnlyList<string> Guard(List<string> l) => Refuse ? throw (HidHideDriverAccessFailedException)Activator.CreateInstance(typeof(HidHideDriverAccessFailedException), true)! : l;

        public bool IsActive { get; set; }
        public bool IsInstalled => Installed;
        public bool IsDriverNodePresent => Installed;
        public bool IsOperational => Installed;
        public Version LocalDriverVersion => new Version(1, 0);
        public bool IsAppListInverted { get; set; }
        public IReadOnlyList<string> BlockedInstanceIds => Guard(_blocked);
        public IReadOnlyList<string> ApplicationPaths => Guard(_apps);
        /// <summary>
        /// `Guard` runs before `Add`, so a refused add leaves the list unchanged.
        /// </summary>
        public void AddBlockedInstanceId(string instanceId) { Guard(_blocked); _blocked.Add(instanceId); }
        public void RemoveBlockedInstanceId(string instanceId) => _blocked.Remove(instanceId);
        public void ClearBlockedInstancesList() => _blocked.Clear();
        /// <summary>
        /// The path is stored in upper case to prove the lookup in `CheckExeAllowed` ignores case.
        /// `throwIfInvalid` is ignored.
        /// </summary>
        public void AddApplicationPath(string path, bool throwIfInvalid = true) { Guard(_apps); _apps.Add(path.ToUpperInvariant()); }
        public void RemoveApplicationPath(string path) => _apps.Remove(path);
        public void ClearApplicationsList() => _apps.Clear();
    }

    public class PreflightTests
    {
        readonly FakeHidHide _hid = new FakeHidHide();

        /// <summary>
        /// The static field is replaced before each fact, so no fact reaches the real driver.
        /// </summary>
        public PreflightTests() { Preflight.Hid = _hid; }

        [Fact]
        public void CheckHidHide_FollowsTheDriver()
        {
            // The fresh double reports the driver installed, so the result is `Ok` with no action.
            Assert.Equal((PfState.Ok, "Pilote HidHide installé.", (string?)null), Preflight.CheckHidHide());
            _hid.Installed = false;
            var (st, _, action) = Preflight.CheckHidHide();
            Assert.Equal(PfState.Fail, st);
            Assert.Equal("Installer", action);
        }

        [Fact]
        public void ExeAllowed_FailsThenFixIsOk()
        {
            // The empty application list gives `Fail` with the "Autoriser" action.
            var before = Preflight.CheckExeAllowed();
            Assert.Equal((PfState.Fail, "Autoriser"), (before.Item1, before.Item3));
            Assert.Equal(PfState.Ok, Preflight.FixExeAllowed().Item1);
            // The double stores the path in upper case: the comparison ignores case.
            var after = Preflight.CheckExeAllowed();
            Assert.Equal((PfState.Ok, (string?)null), (after.Item1, after.Item3));
        }

        [Fact]
        public void ExeAllowed_AccessRefusedAsksForAdmin_AndHidHideMissingHasNoAction()
        {
            _hid.Refuse = true;
            var refused = Preflight.CheckExeAllowed();
            Assert.Equal((PfState.Warn, "Relancer en admin"), (refused.Item1, refused.Item3));
            // `Refuse` stays set, but the installed check comes first and returns `NoHidHide` with
            // no action.
            _hid.Installed = false;
            var missing = Preflight.CheckExeAllowed();
            Assert.Equal((PfState.Fail, (string?)null), (missing.Item1, missing.Item3));
        }

        [Fact]
        public void PopupFor_PlayStationXboxAndOthers()
        {
            var ds4 = new[] { @"HID\VID_054C&PID_09CC&REV_0100" };
            var xbox = new[] { @"HID\VID_045E&PID_02FF&IG_00" };
            var xinputClone = new[] { @"HID\VID_0E6F&PID_02A1&IG_00" };
            var scuf = new[] { @"HID\VID_2E95&PID_7725" };
            // A DualShock alone has every pad with `VID_054C`, so no popup is needed.
            Assert.Equal(HidePopup.None, Preflight.PopupFor(new[] { ds4 }));
            // One Xbox pad is enough to win over the Sony one.
            Assert.Equal(HidePopup.XboxNotMaskable, Preflight.PopupFor(new[] { ds4, xbox }));
            // No Microsoft vendor ID here: the "IG_" interface alone marks the pad as XInput.
            Assert.Equal(HidePopup.XboxNotMaskable, Preflight.PopupFor(new[] { xinputClone }));
            // Not every pad is Sony, so a replug is asked.
            Assert.Equal(HidePopup.Replug, Preflight.PopupFor(new[] { ds4, scuf }));
        }

        [Fact]
        public void RunInstaller_WithoutInstallerSaysSo()
        {
            // This assumes no `vigem*.exe` file sits in a redist folder beside the test assembly.
            Assert.Equal("Installateur introuvable dans le dossier redist.", Preflight.RunInstaller("vigem"));
        }
    }
}
