/*
 * Tests drive TeldeRenClass in the same step order as the calling program: StepInitialize with
 * null-terminated byte strings, then an LSIHOST override, then StepRegistry,
 * StepReadVersionRelease and StepCompareMessage. Helpers build an instance, run the steps up to a
 * chosen point and pack its public result fields into arrays, so each assertion compares a whole
 * result at once. Registry values under KEYCOMPANY carry over between calls within a test, so
 * later assertions build on what earlier steps stored. A timer on the test thread reads and closes
 * the message boxes, which lets StepCompareMessage return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TeldeRen.Tests
{
    /// <summary>
    /// Drives TeldeRenClass as its caller does, against stubs/update-server.sh on localhost:8443.
    /// The tests share HKCU and the display, so they stay in this one class and run one at a time.
    /// </summary>
    public class TeldeRenClassTests
    {
        /// <summary>
        /// Registry path under HKCU that StoredValue and StoreValue read and write, and that the
        /// constructor deletes.
        /// </summary>
        private const string KEYCOMPANY = "SOFTWARE\\QUARANIA Systems, Inc.";
        /// <summary>
        /// Prefix that every expected download link starts with; the links come from the stub on
        /// the same host and port as LSIHOST.
        /// </summary>
        private const string LINKS = "https://localhost:8443/";

        public TeldeRenClassTests()
        {
            // xUnit builds a new instance for each test, so each test starts with no stored
            // choices or languages; false means no exception is thrown if the tree is already
            // gone.
            Registry.CurrentUser.DeleteSubKeyTree(KEYCOMPANY, false);
        }

        /// <summary>
        /// Mirrors Program.Main; the trailing "\0" gives each byte array a terminating zero, and
        /// fixed pins the arrays so the pointers stay valid during the call.
        /// </summary>
        private static unsafe TeldeRenClass Initialize(string product, string version, int bitness, int togglestatus)
        {
            byte[] productBytes = Encoding.Default.GetBytes(product + "\0");
            byte[] versionBytes = Encoding.Default.GetBytes(version + "\0");
            TeldeRenClass teldeRen = new TeldeRenClass();

            fixed (byte* productPointer = productBytes, versionPointer = versionBytes)
            {
                teldeRen.StepInitialize(togglestatus, (sbyte*)productPointer, (sbyte*)versionPointer, bitness);
            }

            // Set after StepInitialize, in the same order Program uses, so every later step talks
            // to the local stub.
            teldeRen.LSIHOST = "localhost:8443";
            return teldeRen;
        }

        /// <summary>
        /// Runs the steps that fill the update fields but stops before StepCompareMessage, so no
        /// message box opens.
        /// </summary>
        private static TeldeRenClass ReadVersionRelease(string product, string version, int bitness, int togglestatus)
        {
            TeldeRenClass teldeRen = Initialize(product, version, bitness, togglestatus);
            teldeRen.StepRegistry();
            teldeRen.StepReadVersionRelease();
            return teldeRen;
        }

        /// <summary>
        /// Order matches the expected arrays: major, minor, revision, build, zip link, exe link;
        /// boxing the values lets Assert.Equal compare ints and strings element by element.
        /// </summary>
        private static object[] UpdateVersion(TeldeRenClass teldeRen)
        {
            return new object[] { teldeRen.int_UpdateVersionMajor, teldeRen.int_UpdateVersionMinor, teldeRen.int_UpdateVersionRevision,
                                  teldeRen.int_UpdateVersionBuild, teldeRen.str_UpdateVersionLinkZip, teldeRen.str_UpdateVersionLinkExe };
        }

        private static object[] UpdateRelease(TeldeRenClass teldeRen)
        {
            return new object[] { teldeRen.int_UpdateReleaseMajor, teldeRen.int_UpdateReleaseMinor, teldeRen.int_UpdateReleaseRevision,
                                  teldeRen.int_UpdateReleaseBuild, teldeRen.str_UpdateReleaseLinkZip, teldeRen.str_UpdateReleaseLinkExe };
        }

        /// <summary>
        /// Expects the subkey to exist already; callers only read after StepRegistry has written
        /// it.
        /// </summary>
        private static string StoredValue(string subkey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEYCOMPANY + "\\" + subkey))
                return (string)key.GetValue(name);
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, so a value can be planted before StepRegistry
        /// has run.
        /// </summary>
        private static void StoreValue(string subkey, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEYCOMPANY + "\\" + subkey))
                key.SetValue(name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Runs StepCompareMessage with a timer on this thread that reads and closes every message
        /// box it opens, and returns the caption and text of each.
        /// </summary>
        private static List<string[]> ShowMessages(TeldeRenClass teldeRen)
        {
            // Keyed by form, so a form that is still open on a later tick is recorded once.
            Dictionary<Form, string[]> shown = new Dictionary<Form, string[]>();

            // A Windows Forms timer ticks on this thread's message loop, so ticks only run while a
            // message box inside StepCompareMessage pumps messages.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    // ToArray takes a snapshot because Close removes forms from OpenForms during
                    // the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // Every open form must declare an instance field named msgbox_text, or
                        // GetField returns null and GetValue throws.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        shown[form] = new[] { form.Text, (string)text.GetValue(form) };
                        form.Close();
                    }
                };
                timer.Start();
                teldeRen.StepCompareMessage();
            }

            // Empty when no box opened, which the checks-off test relies on.
            return shown.Values.ToList();
        }

        [Fact]
        public void StepRegistryStoresOrKeepsTheCheckForUpdatesChoice()
        {
            // Fresh registry, toggle 2: returns 0 and stores "N:". Toggle 1 stores "Y:" and
            // returns 1; toggle 2 then keeps "Y:"; toggle 0 overwrites it with "N:".
            Assert.Equal(0, Initialize("Lingo", "20.0.3.7", 64, 2).StepRegistry());
            Assert.Equal("N:", StoredValue("CheckUpdate", "LingoCheckUpdate"));

            Assert.Equal(1, Initialize("Lingo", "20.0.3.7", 64, 1).StepRegistry());
            Assert.Equal("Y:", StoredValue("CheckUpdate", "LingoCheckUpdate"));

            Assert.Equal(1, Initialize("Lingo", "20.0.3.7", 64, 2).StepRegistry());
            Assert.Equal("Y:", StoredValue("CheckUpdate", "LingoCheckUpdate"));

            Assert.Equal(0, Initialize("Lingo", "20.0.3.7", 64, 0).StepRegistry());
            Assert.Equal("N:", StoredValue("CheckUpdate", "LingoCheckUpdate"));

            // A stored value other than "Y:" counts as off and is rewritten as "N:".
            StoreValue("CheckUpdate", "LingoCheckUpdate", "yes");
            Assert.Equal(0, Initialize("Lingo", "20.0.3.7", 64, 2).StepRegistry());
            Assert.Equal("N:", StoredValue("CheckUpdate", "LingoCheckUpdate"));

            // The key exists now, but holds no choice for the other product yet.
            Assert.Equal(1, Initialize("WhatsBest", "18.2.0.3", 64, 1).StepRegistry());
            Assert.Equal("Y:", StoredValue("CheckUpdate", "WhatsBestCheckUpdate"));
        }

        [Fact]
        public void StepRegistryReadsThePreferredLanguage()
        {
            TeldeRenClass teldeRen = Initialize("Lingo", "20.0.3.7", 64, 2);
            // Stored after Initialize but before StepRegistry, which is the step that reads it.
            StoreValue("Language", "LingoLanguage", "3");
            teldeRen.StepRegistry();
            Assert.Equal(teldeRen.FRENCHLANGUAGE, teldeRen.sht_Language);

            teldeRen = Initialize("Lingo", "20.0.3.7", 64, 2);
            // Text that is not the expected number falls back to the English setting.
            StoreValue("Language", "LingoLanguage", "French");
            teldeRen.StepRegistry();
            Assert.Equal(teldeRen.ENGLISHLANGUAGE, teldeRen.sht_Language);
        }

        [Fact]
        public void StepInitializeReadsTheInstalledProductAndVersion()
        {
            // Each dot-separated part is parsed as its own integer, so "18.10.205.3046" gives 18,
            // 10, 205 and 3046.
            TeldeRenClass whatsBest = Initialize("WhatsBest", "18.10.205.3046", 32, 2);
            Assert.Equal(new object[] { "What'sBest!", "WhatsBestCheckUpdate", "WhatsBestLanguage", 18, 10, 205, 3046 },
                         new object[] { whatsBest.str_ActiveProduct_Title, whatsBest.NAMECHECKUPDATE, whatsBest.NAMELANGUAGE,
                                        whatsBest.int_ActiveMajor, whatsBest.int_ActiveMinor, whatsBest.int_ActiveRevision, whatsBest.int_ActiveBuild });

            // Product matching is case-sensitive: the lowercase spelling gets the other product's
            // title and value names.
            TeldeRenClass other = Initialize("whatsbest", "18.10.205.3046", 32, 2);
            Assert.Equal(new object[] { "Lingo", "LingoCheckUpdate", "LingoLanguage" },
                         new object[] { other.str_ActiveProduct_Title, other.NAMECHECKUPDATE, other.NAMELANGUAGE });

            // A non-numeric part makes StepInitialize throw FormatException out of Initialize.
            Assert.Throws<FormatException>(() => Initialize("Lingo", "20.x.3.7", 64, 2));
        }

        [Fact]
        public void StepReadVersionReleaseFindsTheNewestVersionAndTheReleaseOfTheInstalledMajor()
        {
            TeldeRenClass lingo = ReadVersionRelease("Lingo", "20.0.3.7", 64, 2);
            Assert.Equal(new object[] { 21, 0, 1, 4, LINKS + "lingo/21.0.1.4/lingo-win64.zip", LINKS + "lingo/21.0.1.4/lingo-win64.exe" },
                         UpdateVersion(lingo));
            Assert.Equal(new object[] { 20, 0, 5, 2, LINKS + "lingo/20.0.5.2/lingo-win64.zip", LINKS + "lingo/20.0.5.2/lingo-win64.exe" },
                         UpdateRelease(lingo));

            // The newest entry is also the first one with the installed major.
            TeldeRenClass sameMajor = ReadVersionRelease("Lingo", "21.0.0.9", 64, 2);
            Assert.Equal(new object[] { 21, 0, 1, 4, LINKS + "lingo/21.0.1.4/lingo-win64.zip", LINKS + "lingo/21.0.1.4/lingo-win64.exe" },
                         UpdateRelease(sameMajor));

            // No listed entry has major 17, so the release fields stay at zero and empty strings.
            TeldeRenClass whatsBest = ReadVersionRelease("WhatsBest", "17.0.1.2", 32, 2);
            Assert.Equal(new object[] { 18, 2, 0, 3, LINKS + "whatsbest/18.2.0.3/whatsbest-win32.zip", LINKS + "whatsbest/18.2.0.3/whatsbest-win32.exe" },
                         UpdateVersion(whatsBest));
            Assert.Equal(new object[] { 0, 0, 0, 0, "", "" }, UpdateRelease(whatsBest));
        }

        [Fact]
        public void StepReadVersionReleaseLeavesTheResultsEmptyForAnUnlistedProductOrASilentHost()
        {
            TeldeRenClass unlisted = ReadVersionRelease("Solver", "20.0.3.7", 64, 2);
            Assert.Equal(new object[] { 0, 0, 0, 0, "", "" }, UpdateVersion(unlisted));
            Assert.Equal(new object[] { 0, 0, 0, 0, "", "" }, UpdateRelease(unlisted));

            TeldeRenClass silent = Initialize("Lingo", "20.0.3.7", 64, 2);
            // Nothing answers on port 1; the step must return without throwing and leave every
            // result empty. StepRegistry is skipped here.
            silent.LSIHOST = "localhost:1";
            silent.StepReadVersionRelease();
            Assert.Equal(new object[] { 0, 0, 0, 0, "", "" }, UpdateVersion(silent));
            Assert.Equal(new object[] { 0, 0, 0, 0, "", "" }, UpdateRelease(silent));
        }

        [Fact]
        public void StepCompareMessageShowsOneBoxWhenChecksAreOnAndSomethingIsNewer()
        {
            List<string[]> shown = ShowMessages(ReadVersionRelease("Lingo", "20.0.3.7", 64, 1));

            // The expected text must match character for character, including the spaces before
            // each separator, the blank lines and the trailing dash in the caption.
            string separator = "                              ----------\n";
            Assert.Equal(new[] { new[] { "QUARANIA Systems, Inc. - Update Available - ",
                                         "Lingo curently installed: 20.0.3.7, 64-bit.\n" + separator +
                                         "New Version 21.0.1.4 available * Ask for a new license key *\n\n" +
                                         " " + LINKS + "lingo/21.0.1.4/lingo-win64.zip\nor\n " + LINKS + "lingo/21.0.1.4/lingo-win64.exe\n" + separator +
                                         "New Release 20.0.5.2 available with the existing license key:\n\n" +
                                         " " + LINKS + "lingo/20.0.5.2/lingo-win64.zip\nor\n " + LINKS + "lingo/20.0.5.2/lingo-win64.exe\n" } },
                         shown);

            // A newer entry with the installed major is offered under the existing license key.
            shown = ShowMessages(ReadVersionRelease("Lingo", "21.0.0.9", 64, 1));
            // Assert.Single fails unless exactly one box opened.
            Assert.Contains("New Release 21.0.1.4 available with the existing license key:", Assert.Single(shown)[1]);
        }

        [Fact]
        public void StepCompareMessageShowsNoBoxWhenChecksAreOffOrNothingIsNewer()
        {
            Assert.Empty(ShowMessages(ReadVersionRelease("Lingo", "20.0.3.7", 64, 0)));
            Assert.Empty(ShowMessages(ReadVersionRelease("Lingo", "21.0.1.4", 64, 1)));
        }
    }
}
