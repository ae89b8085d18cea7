/*
 * Checks whether a newer build of the running product has been published and, when the user has
 * turned checking on, shows where to download it. StepInitialize takes the product title, a dotted
 * version string, the bitness and a toggle request from a native caller, and sets every field to
 * its starting value. StepRegistry reads or records the per-user on/off setting and the language
 * under HKEY_CURRENT_USER and stores its result in int_ReturnStatus. StepReadVersionRelease
 * downloads an XML list over HTTPS and fills the update-version and same-major release fields and
 * their download links. StepCompareMessage compares those fields with the active version, so the
 * steps must run in this order on one instance.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace TeldeRen
{
    /// <summary>
    /// State is kept in public fields so the caller can read results such as int_ReturnStatus and
    /// sht_Language after each step. Fields only get their starting values in StepInitialize, so
    /// every instance must go through it before the other steps.
    /// </summary>
    public class TeldeRenClass
    {
        /// <summary>
        /// These are set in StepInitialize rather than declared const. The TITLELINGO and
        /// TITLEWHATSBEST keys are compared with the caller's product string and with the XML title
        /// text; TITLEWHAT_SBEST_ is only the display form.
        /// </summary>
        public string LSICOMPANY;
        public string LSIHOST;
        public string FILEVERSIONXML;
        public string TITLELINGO;
        public string TITLEWHATSBEST;
        public string TITLEWHAT_SBEST_;
        /// <summary>
        /// StepInitialize picks these registry value names from the product, so each product keeps
        /// its own toggle entry and its own language entry.
        /// </summary>
        public string NAMECHECKUPDATE;
        public string NAMELANGUAGE;
        /// <summary>
        /// Language codes that match the strings "1" to "4" stored in the registry language value.
        /// </summary>
        public short ENGLISHLANGUAGE;
        public short CHINESELANGUAGE;
        public short FRENCHLANGUAGE;
        public short JAPANESELANGUAGE;

        /// <summary>
        /// Requested action for the update-check setting: 0 turns it off, 1 turns it on, and 2
        /// keeps whatever the registry holds (see StepRegistry).
        /// </summary>
        public int int_ToggleStatus;
        /// <summary>
        /// Raw product string from the caller, used in comparisons; str_ActiveProduct_Title is the
        /// form shown in the dialog.
        /// </summary>
        public string str_ActiveProductTitle;
        public string str_ActiveProduct_Title;
        public string str_ActiveVersion;
        public int int_ActiveBitness;

        /// <summary>
        /// Numeric parts of str_ActiveVersion; a part stays 0 when its dot is not found.
        /// </summary>
        public int int_ActiveMajor;
        public int int_ActiveMinor;
        public int int_ActiveRevision;
        public int int_ActiveBuild;

        /// <summary>
        /// Newest version listed for this product, taken from its first version element. The links
        /// come from the first bit element whose bitness matches int_ActiveBitness.
        /// </summary>
        public int int_UpdateVersionMajor;
        public int int_UpdateVersionMinor;
        public int int_UpdateVersionRevision;
        public int int_UpdateVersionBuild;
        public int int_UpdateVersionBitness;
        public string str_UpdateVersionLinkZip;
        public string str_UpdateVersionLinkExe;

        /// <summary>
        /// Newest release that shares int_ActiveMajor, taken from the first version element whose
        /// major attribute equals it. These stay 0 or empty when no version element matches.
        /// </summary>
        public int int_UpdateReleaseMajor;
        public int int_UpdateReleaseMinor;
        public int int_UpdateReleaseRevision;
        public int int_UpdateReleaseBuild;
        public int int_UpdateReleaseBitness;
        public string str_UpdateReleaseLinkZip;
        public string str_UpdateReleaseLinkExe;

        /// <summary>
        /// Result of StepRegistry. Only the value 1 (checking enabled) lets StepCompareMessage
        /// build and show a dialog.
        /// </summary>
        public int int_ReturnStatus;
        /// <summary>
        /// Language read from the registry; it stays English unless a known code is stored.
        /// </summary>
        public short sht_Language;



        /// <summary>
        /// Must run before the other steps. new string(sbyte*) copies each pointer's
        /// null-terminated 8-bit string into a managed string. The version string is expected to be
        /// dotted numbers.
        /// </summary>
        public unsafe void StepInitialize(int togglestatus, sbyte* product, sbyte* version, int bitness)
        {
            LSICOMPANY = "QUARANIA Systems, Inc.";
            LSIHOST = "www.quarania.com";
            FILEVERSIONXML = "CheckVersions.xml";
            TITLELINGO = "Lingo";
            TITLEWHATSBEST = "WhatsBest";
            TITLEWHAT_SBEST_ = "What'sBest!";
            ENGLISHLANGUAGE = 1;
            CHINESELANGUAGE = 2;
            FRENCHLANGUAGE = 3;
            JAPANESELANGUAGE = 4;

            int_ToggleStatus = togglestatus;

            str_ActiveProductTitle = new string(product);
            str_ActiveProduct_Title = new string(product);
            // Only an exact, case-sensitive match with TITLEWHATSBEST selects its names. Any other
            // product string falls back to the TITLELINGO display title and registry names, but
            // str_ActiveProductTitle keeps the raw string that is later matched against the XML.
            if (String.Compare(str_ActiveProductTitle, TITLEWHATSBEST) == 0)
            {
                str_ActiveProduct_Title = TITLEWHAT_SBEST_;
                NAMECHECKUPDATE = "WhatsBestCheckUpdate";
                NAMELANGUAGE = "WhatsBestLanguage";
            }
            else
            {
                str_ActiveProduct_Title = TITLELINGO;
                NAMECHECKUPDATE = "LingoCheckUpdate";
                NAMELANGUAGE = "LingoLanguage";
            }

            str_ActiveVersion = new string(version);
            int_ActiveBitness = bitness;

            // Parsed and downloaded values start at zero or empty, so a download or parse that
            // fails later leaves nothing behind from an earlier run on this instance.
            int_ActiveMajor = 0;
            int_ActiveMinor = 0;
            int_ActiveRevision = 0;
            int_ActiveBuild = 0;

            int_UpdateVersionMajor = 0;
            int_UpdateVersionMinor = 0;
            int_UpdateVersionRevision = 0;
            int_UpdateVersionBuild = 0;
            int_UpdateVersionBitness = 0;
            str_UpdateVersionLinkZip = String.Empty;
            str_UpdateVersionLinkExe = String.Empty;

            int_UpdateReleaseMajor = 0;
            int_UpdateReleaseMinor = 0;
            int_UpdateReleaseRevision = 0;
            int_UpdateReleaseBuild = 0;
            int_UpdateReleaseBitness = 0;
            str_UpdateReleaseLinkZip = String.Empty;
            str_UpdateReleaseLinkExe = String.Empty;

            // StepRegistry may overwrite these defaults; an int_ReturnStatus of 0 means no dialog
            // will be shown.
            sht_Language = ENGLISHLANGUAGE;
            int_ReturnStatus = 0;

            int index1 = str_ActiveVersion.IndexOf('.', 0);

            if (index1 != -1)
            {
                int_ActiveMajor = Convert.ToInt32(str_ActiveVersion.Substring(0, index1));
            }

            int index2 = index1 + 1;
            int index3 = str_ActiveVersion.IndexOf('.', index2);

            if (index3 != -1)
            {
                int_ActiveMinor = Convert.ToInt32(str_ActiveVersion.Substring(index2, index3 - index2));
            }

            int index4 = index3 + 1;
            int index5 = str_ActiveVersion.IndexOf('.', index4);

            if (index5 != -1)
            {
                int_ActiveRevision = Convert.ToInt32(str_ActiveVersion.Substring(index4, index5 - index4));
            }

            int index6 = index5 + 1;
            // The build is everything after the last dot found, so it is parsed even when earlier
            // dots are missing. With no dots at all, index5 is -1, index6 is 0, and the whole
            // string becomes the build.
            int_ActiveBuild = Convert.ToInt32(str_ActiveVersion.Substring(index6, str_ActiveVersion.Length - index6));
        }



        /// <summary>
        /// Returns 0 when update checking is off, 1 when it is on, 2 when the setting key cannot be
        /// reopened after it is created, and 3 when creating it throws. On 3 the method returns
        /// early, so int_ReturnStatus keeps the 0 from StepInitialize and the language is not read.
        /// </summary>
        public int StepRegistry()
        {
            int rc;

            RegistryKey rkToggle;

            RegistryKey rkLanguage;

            string rpath, namekey, namelang;
            RegistryKey rkey;

            bool flagtoggle;

            rc = 0;

            // Opens HKEY_CURRENT_USER in the view that matches the operating system's bitness, so
            // a 32-bit process on 64-bit Windows still uses the 64-bit view.
            if (Environment.Is64BitOperatingSystem)
                rkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            else
                rkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

            if (rkey != null)
            {
                flagtoggle = false;

                rpath = "SOFTWARE\\QUARANIA Systems, Inc.\\CheckUpdate";
                namekey = NAMECHECKUPDATE;

                // Opened writable because the code below may rewrite the toggle value.
                rkToggle = rkey.OpenSubKey(rpath, true);

                // When the key is missing, it is created, reopened writable and seeded with "N:"
                // (off) before the toggle logic runs.
                if (rkToggle == null)
                {
                    try
                    {
                        // CreateSubKey(path, false) creates the key without write access, so the
                        // handle is replaced by the writable reopen that follows.
                        rkToggle = rkey.CreateSubKey(rpath, false);
                    }
                    catch (Exception)
                    {
                        if (rkToggle != null)
                            rkToggle.Close();
                        return 3;
                    }

                    rkToggle = rkey.OpenSubKey(rpath, true);
                    if (rkToggle == null)
                        rc = 2;
                    else
                        rkToggle.SetValue(namekey, "N:", RegistryValueKind.String);
                }

                if (rc != 2)
                {
                    // Value names are matched by substring, so any name that contains
                    // NAMECHECKUPDATE counts. The value itself is read and written under the exact
                    // name in namekey, holding "N:" for off and "Y:" for on.
                    for (int r = 0; r < rkToggle.GetValueNames().Length; r++)
                    {
                        if (rkToggle.GetValueNames()[r].IndexOf(NAMECHECKUPDATE, 0) != -1)
                        {
                            flagtoggle = true;
                            string al = rkToggle.GetValue(namekey).ToString();
                            if (int_ToggleStatus == 0)
                            {
                                rkToggle.SetValue(namekey, "N:", RegistryValueKind.String);
                                rc = 0;
                            }
                            if (int_ToggleStatus == 1)
                            {
                                rkToggle.SetValue(namekey, "Y:", RegistryValueKind.String);
                                rc = 1;
                            }
                            // Toggle 2 only reads the setting: "N:" gives 0, "Y:" gives 1, and any
                            // other string is reset to "N:" and treated as off.
                            if (int_ToggleStatus == 2)
                            {
                                if (String.Compare(al, "N:") == 0)
                                    rc = 0;
                                else
                                if (String.Compare(al, "Y:") == 0)
                                    rc = 1;
                                else
                                {
                                    rkToggle.SetValue(namekey, "N:", RegistryValueKind.String);
                                    rc = 0;
                                }
                            }
                        }
                    }
                    // No matching value exists yet, so one is written from the request, and toggle
                    // 2 defaults to off. Any other toggle value writes nothing and leaves rc at 0.
                    if (!flagtoggle)
                    {
                        switch (int_ToggleStatus)
                        {
                            case 0:
                            case 2:
                                rkToggle.SetValue(namekey, "N:", RegistryValueKind.String);
                                rc = 0;
                                break;
                            case 1:
                                rkToggle.SetValue(namekey, "Y:", RegistryValueKind.String);
                                rc = 1;
                                break;
                        }
                    }
                }

                if (rkToggle != null)
                    rkToggle.Close();

                // The language key is only read, never created; if it is missing, sht_Language
                // stays English. Its value name is matched by substring, like the toggle, and
                // holds "1" to "4"; any other string maps to English.
                rpath = "SOFTWARE\\QUARANIA Systems, Inc.\\Language";
                namelang = NAMELANGUAGE;

                rkLanguage = rkey.OpenSubKey(rpath, true);

                if (rkLanguage != null)
                {
                    string language;

                    for (int r = 0; r < rkLanguage.GetValueNames().Length; r++)
                    {
                        if (rkLanguage.GetValueNames()[r].IndexOf(NAMELANGUAGE, 0) != -1)
                        {
                            language = rkLanguage.GetValue(namelang).ToString();

                            if (String.Compare(language, "1") == 0)
                                sht_Language = ENGLISHLANGUAGE;
                            else
                            if (String.Compare(language, "2") == 0)
                                sht_Language = CHINESELANGUAGE;
                            else
                            if (String.Compare(language, "3") == 0)
                                sht_Language = FRENCHLANGUAGE;
                            else
                            if (String.Compare(language, "4") == 0)
                                sht_Language = JAPANESELANGUAGE;
                            else
                                sht_Language = ENGLISHLANGUAGE;
                        }
                    }

                    rkLanguage.Close();
                }

                if (rkey != null)
                    rkey.Close();
            }

            // Stored so that StepCompareMessage can decide whether to show a dialog.
            int_ReturnStatus = rc;

            return rc;
        }



        /// <summary>
        /// Streams the XML list from the update host and tracks its position with flags instead of
        /// building a document. read, product and title mark being inside updates, product and
        /// title elements. flag_productlingo or flag_productwhatsbest is set once the title text
        /// equals str_ActiveProductTitle. version, state, zipread and exeread mark being inside a
        /// version element, a bit element and a zip or exe element. Any exception from the network,
        /// the XML or Convert.ToInt32 is caught and ends the read, leaving the fields as parsed so
        /// far.
        /// </summary>
        public void StepReadVersionRelease()
        {
            string request = "https://" + LSIHOST + "/" + FILEVERSIONXML;

            XmlTextReader reader;

            short read = 0;
            short title = 0;
            short product = 0;
            short version;
            short state;
            short zipread;
            short exeread;
            short flag_productlingo;
            short flag_productwhatsbest;

            version = 0;
            state = 0;
            zipread = 0;
            exeread = 0;
            flag_productlingo = 0;
            flag_productwhatsbest = 0;

            // The flagread flags start true and turn false once their value is taken, so the first
            // matching element wins. flagfoundversion and flagfoundrelease stop further bit
            // elements from supplying a bitness once a link has been stored.
            bool flagreadversionattributes,
                 flagreadreleaseattributes,
                 flagreadversion,
                 flagreadrelease,
                 flagreadversionexe,
                 flagreadreleaseexe,
                 flagfoundversion,
                 flagfoundrelease;

            flagreadversionattributes = true;
            flagfoundversion = true;
            flagreadversion = true;
            flagreadversionexe = true;
            flagreadreleaseattributes = true;
            flagfoundrelease = true;
            flagreadrelease = true;
            flagreadreleaseexe = true;

            reader = new XmlTextReader(request);
            // DTD declarations in the downloaded file are ignored rather than processed.
            reader.DtdProcessing = DtdProcessing.Ignore;
            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            // Because the checks are nested, version data is only read inside
                            // updates and inside a product whose title text has already matched
                            // the active product.
                            if (read == 1)
                            {
                                if (product == 1)
                                {
                                    if (title == 1)
                                    {
                                        if (flag_productlingo == 1 || flag_productwhatsbest == 1)
                                        {
                                            if (version == 1)
                                            {
                                                // Inside a version element, zip and exe mark which
                                                // link the next text node holds, and a bit element
                                                // supplies the bitness that the text must match.
                                                if (String.Compare(reader.Name, "exe") == 0)
                                                    exeread = 1;

                                                if (String.Compare(reader.Name, "zip") == 0)
                                                    zipread = 1;

                                                // Reads the bitness for the version links only while
                                                // no version link has been stored. Setting state to
                                                // 1 lets text inside this bit element be considered.
                                                if (String.Compare(reader.Name, "bit") == 0 && flagfoundversion == true)
                                                {
                                                    state = 1;
                                                    while (reader.MoveToNextAttribute())
                                                    {
                                                        if (String.Compare(reader.Name, "bitness") == 0)
                                                            int_UpdateVersionBitness = Convert.ToInt32(reader.Value);
                                                    }
                                                    reader.MoveToElement();
                                                }

                                                if (String.Compare(reader.Name, "bit") == 0 && flagfoundrelease == true)
                                                {
                                                    state = 1;
                                                    while (reader.MoveToNextAttribute())
                                                    {
                                                        if (String.Compare(reader.Name, "bitness") == 0)
                                                            int_UpdateReleaseBitness = Convert.ToInt32(reader.Value);
                                                    }
                                                }
                                            }

                                            // Only the first version element of the matching
                                            // product fills the update-version fields; later ones
                                            // are skipped because the flag turns false.
                                            if (String.Compare(reader.Name, "version") == 0 && flagreadversionattributes == true)
                                            {
                                                version = 1;
                                                while (reader.MoveToNextAttribute())
                                                {
                                                    if (String.Compare(reader.Name, "major") == 0)
                                                        int_UpdateVersionMajor = Convert.ToInt32(reader.Value);
                                                    if (String.Compare(reader.Name, "minor") == 0)
                                                        int_UpdateVersionMinor = Convert.ToInt32(reader.Value);
                                                    if (String.Compare(reader.Name, "revision") == 0)
                                                        int_UpdateVersionRevision = Convert.ToInt32(reader.Value);
                                                    if (String.Compare(reader.Name, "build") == 0)
                                                        int_UpdateVersionBuild = Convert.ToInt32(reader.Value);
                                                }
                                                reader.MoveToElement();
                                                flagreadversionattributes = false;
                                            }

                                            // The same version element is also tried as the
                                            // release. Attributes are read in document order, and
                                            // minor, revision and build are kept only after major
                                            // has matched int_ActiveMajor; a major that does not
                                            // match is reset to 0. With active major 18,
                                            // major="19" yields 0 and the flag stays true, so the
                                            // next version element is tried; major="18" keeps its
                                            // numbers and ends the search.
                                            if (String.Compare(reader.Name, "version") == 0 && flagreadreleaseattributes == true)
                                            {
                                                version = 1;
                                                while (reader.MoveToNextAttribute())
                                                {
                                                    if (String.Compare(reader.Name, "major") == 0)
                                                        int_UpdateReleaseMajor = Convert.ToInt32(reader.Value);

                                                    if (int_UpdateReleaseMajor == int_ActiveMajor)
                                                    {
                                                        if (String.Compare(reader.Name, "minor") == 0)
                                                            int_UpdateReleaseMinor = Convert.ToInt32(reader.Value);
                                                        if (String.Compare(reader.Name, "revision") == 0)
                                                            int_UpdateReleaseRevision = Convert.ToInt32(reader.Value);
                                                        if (String.Compare(reader.Name, "build") == 0)
                                                            int_UpdateReleaseBuild = Convert.ToInt32(reader.Value);
                                                    }
                                                    else
                                                        int_UpdateReleaseMajor = 0;
                                                }

                                                if (int_UpdateReleaseMajor == int_ActiveMajor)
                                                    flagreadreleaseattributes = false;
                                            }
                                        }
                                    }

                                    // title is set on the title start tag, so the following text
                                    // node is checked against the product. It stays set until the
                                    // product element closes.
                                    if (String.Compare(reader.Name, "title") == 0)
                                        title = 1;
                                }

                                if (String.Compare(reader.Name, "product") == 0)
                                    product = 1;
                            }

                            if (String.Compare(reader.Name, "updates") == 0)
                                read = 1;
                            break;


                        // Text is only considered inside a product after its title. The first two
                        // checks pick the product, and the rest store links.
                        case XmlNodeType.Text:

                            if (read == 1 && product == 1 && title == 1)
                            {
                                // A match needs str_ActiveProductTitle to equal both the product
                                // constant and the text. A product string that equals neither
                                // constant therefore never matches, and nothing is read for it.
                                if (String.Compare(str_ActiveProductTitle, TITLELINGO) == 0 && String.Compare(str_ActiveProductTitle, reader.Value) == 0)
                                {
                                    flag_productlingo = 1;
                                    flag_productwhatsbest = 0;
                                }

                                if (String.Compare(str_ActiveProductTitle, TITLEWHATSBEST) == 0 && String.Compare(str_ActiveProductTitle, reader.Value) == 0)
                                {
                                    flag_productlingo = 0;
                                    flag_productwhatsbest = 1;
                                }

                                // Links are stored only inside a version element and a bit
                                // element. The version link is taken when the bit element's
                                // bitness equals int_ActiveBitness and is 32 or 64. For a 64-bit
                                // install, a bit element with bitness 32 is skipped, its end tag
                                // resets the bitness, and a later one with bitness 64 supplies the
                                // link.
                                if (version == 1 && state == 1)
                                {
                                    if (zipread == 1)
                                    {
                                        if (flag_productlingo == 1 || flag_productwhatsbest == 1)
                                        {
                                            if (int_UpdateVersionBitness == 32 && int_ActiveBitness == 32 && flagreadversion == true ||
                                                int_UpdateVersionBitness == 64 && int_ActiveBitness == 64 && flagreadversion == true)
                                            {
                                                str_UpdateVersionLinkZip = reader.Value;
                                                flagreadversion = false;
                                                flagfoundversion = false;
                                            }

                                            if (int_UpdateReleaseBitness == 32 && int_ActiveBitness == 32 && flagreadrelease == true ||
                                                int_UpdateReleaseBitness == 64 && int_ActiveBitness == 64 && flagreadrelease == true)
                                            {
                                                // Release links also require int_UpdateReleaseMajor
                                                // to equal int_ActiveMajor, which is set when a
                                                // version element's major attribute matched.
                                                if (int_UpdateReleaseMajor == int_ActiveMajor)
                                                {
                                                    str_UpdateReleaseLinkZip = reader.Value;
                                                    flagreadrelease = false;
                                                    flagfoundrelease = false;
                                                }
                                            }
                                        }
                                    }

                                    // The exe link follows the same rules but uses its own flags,
                                    // so a zip link and an exe link under the same bit element are
                                    // both kept.
                                    if (exeread == 1)
                                    {
                                        if (flag_productlingo == 1 || flag_productwhatsbest == 1)
                                        {
                                            if (int_UpdateVersionBitness == 32 && int_ActiveBitness == 32 && flagreadversionexe == true ||
                                                int_UpdateVersionBitness == 64 && int_ActiveBitness == 64 && flagreadversionexe == true)
                                            {
                                                str_UpdateVersionLinkExe = reader.Value;
                                                flagreadversionexe = false;
                                                flagfoundversion = false;
                                            }

                                            if (int_UpdateReleaseBitness == 32 && int_ActiveBitness == 32 && flagreadreleaseexe == true ||
                                                int_UpdateReleaseBitness == 64 && int_ActiveBitness == 64 && flagreadreleaseexe == true)
                                            {
                                                if (int_UpdateReleaseMajor == int_ActiveMajor)
                                                {
                                                    str_UpdateReleaseLinkExe = reader.Value;
                                                    flagreadreleaseexe = false;
                                                    flagfoundrelease = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;


                        // End tags clear the matching state. Closing a product clears the product
                        // match, so the next product must match its own title. Closing a version
                        // or bit element clears both bitness fields, so a leftover bitness cannot
                        // admit the next element's links.
                        case XmlNodeType.EndElement:

                            if (String.Compare(reader.Name, "updates") == 0)
                                read = 0;

                            if (String.Compare(reader.Name, "product") == 0)
                            {
                                product = 0;
                                title = 0;
                                flag_productlingo = 0;
                                flag_productwhatsbest = 0;
                            }

                            if (String.Compare(reader.Name, "version") == 0)
                            {
                                version = 0;
                                state = 0;
                                zipread = 0;
                                exeread = 0;
                                int_UpdateVersionBitness = 0;
                                int_UpdateReleaseBitness = 0;
                            }

                            if (String.Compare(reader.Name, "bit") == 0)
                            {
                                state = 0;
                                int_UpdateVersionBitness = 0;
                                int_UpdateReleaseBitness = 0;
                            }

                            if (String.Compare(reader.Name, "zip") == 0)
                                zipread = 0;

                            if (String.Compare(reader.Name, "exe") == 0)
                                exeread = 0;

                            break;
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // The reader is closed whether or not parsing threw.
                if (reader != null)
                    reader.Close();
            }
        }



        /// <summary>
        /// Compares the active version with the downloaded data and, only when int_ReturnStatus is
        /// 1, shows one information dialog listing what is newer. The text pieces are built
        /// separately and joined, so any piece that does not apply stays empty.
        /// </summary>
        public void StepCompareMessage()
        {
            bool flagreadrelease = false;
            bool flagsetmessage_update = false;
            string messm;
            string messupdates;
            string messupdates1;
            string messupdates2;
            string messupdatesrelease;
            string messupdate;

            messupdate = String.Empty;
            messm = String.Empty;
            messupdates = String.Empty;
            messupdates1 = String.Empty;
            messupdates2 = String.Empty;
            messupdatesrelease = String.Empty;

            if (int_UpdateVersionMajor > int_ActiveMajor)
            {
                flagsetmessage_update = true;
            }
            else
                if (int_UpdateVersionMajor < int_ActiveMajor)
                {
                    flagsetmessage_update = false;
                }
                else
                {
                    flagsetmessage_update = false;

                    if (int_UpdateVersionMinor < int_ActiveMinor)
                    {
                        flagsetmessage_update = false;
                    }
                    else
                        if (int_UpdateVersionMinor > int_ActiveMinor)
                        {
                            flagsetmessage_update = true;
                        }
                        else
                        {
                            flagsetmessage_update = false;

                            if (int_UpdateVersionRevision < int_ActiveRevision)
                            {
                                flagsetmessage_update = false;
                            }
                            else
                                if (int_UpdateVersionRevision > int_ActiveRevision)
                                {
                                    flagsetmessage_update = true;
                                }
                                else
                                {
                                    flagsetmessage_update = false;

                                    if (int_UpdateVersionBuild < int_ActiveBuild)
                                    {
                                        flagsetmessage_update = false;
                                    }
                                    else
                                        if (int_UpdateVersionBuild > int_ActiveBuild)
                                        {
                                            flagsetmessage_update = true;
                                        }
                                }
                        }
                }

            if (int_UpdateReleaseMajor == int_ActiveMajor)
            {
                if (int_UpdateReleaseMinor < int_ActiveMinor)
                {
                    flagreadrelease = false;
                }
                else
                    if (int_UpdateReleaseMinor > int_ActiveMinor)
                    {
                        flagreadrelease = true;
                    }
                    else
                    {
                        flagreadrelease = false;

                        if (int_UpdateReleaseRevision < int_ActiveRevision)
                        {
                            flagreadrelease = false;
                        }
                        else
                            if (int_UpdateReleaseRevision > int_ActiveRevision)
                            {
                                flagreadrelease = true;
                            }
                            else
                            {
                                flagreadrelease = false;

                                if (int_UpdateReleaseBuild < int_ActiveBuild)
                                {
                                    flagreadrelease = false;
                                }
                                else
                                    if (int_UpdateReleaseBuild > int_ActiveBuild)
                                    {
                                        flagreadrelease = true;
                                    }
                            }
                    }
            }

            // The dialog title, the installed-version line and the separator are shared by both
            // kinds of notice.
            if (flagsetmessage_update == true || flagreadrelease == true)
            {
                if (int_ReturnStatus == 1)
                {
                    messupdate = LSICOMPANY + " - Update Available - ";
                    messupdates = string.Format("{0} curently installed: {1}.{2}.{3}.{4}, {5}-bit.\n",
                                          str_ActiveProduct_Title, int_ActiveMajor, int_ActiveMinor, int_ActiveRevision, int_ActiveBuild, int_ActiveBitness);
                    messm = "                              ----------\n";
                }
            }

            // A newer version with a different major asks for a new license key; one with the same
            // major is described as a release that works with the existing key. Both list the zip
            // link first, then the exe link.
            if (flagsetmessage_update == true)
            {
                if (int_UpdateVersionMajor != int_ActiveMajor)
                {
                    if (int_ReturnStatus == 1)
                        messupdates1 = string.Format("New Version {0}.{1}.{2}.{3} available * Ask for a new license key *\n\n" +
                                               " {4}\n" + "or\n" + " {5}\n",
                                               int_UpdateVersionMajor, int_UpdateVersionMinor, int_UpdateVersionRevision, int_UpdateVersionBuild,
                                               str_UpdateVersionLinkZip, str_UpdateVersionLinkExe);
                }

                if (int_UpdateVersionMajor == int_ActiveMajor)
                {
                    if (int_ReturnStatus == 1)
                        messupdates2 = string.Format("New Release {0}.{1}.{2}.{3} available with the existing license key:\n\n" +
                                               " {4}\n" + "or\n" + " {5}\n",
                                               int_UpdateVersionMajor, int_UpdateVersionMinor, int_UpdateVersionRevision, int_UpdateVersionBuild,
                                               str_UpdateVersionLinkZip, str_UpdateVersionLinkExe);
                }
            }

            // The same-major release found on its own gets a separate block, so one dialog can
            // show both a new version and a release.
            if (flagreadrelease == true)
            {
                if (int_ReturnStatus == 1)
                    messupdatesrelease = string.Format("New Release {0}.{1}.{2}.{3} available with the existing license key:\n\n" +
                                           " {4}\n" + "or\n" + " {5}\n",
                                           int_UpdateReleaseMajor, int_UpdateReleaseMinor, int_UpdateReleaseRevision, int_UpdateReleaseBuild,
                                           str_UpdateReleaseLinkZip, str_UpdateReleaseLinkExe);
            }

            // messupdate becomes the dialog title. In the body, the separator follows the
            // installed-version line and appears again between the version text and the release
            // text.
            if (flagsetmessage_update == true || flagreadrelease == true)
            {
                if (int_ReturnStatus == 1)
                    MessageBox.Show(messupdates + messm + messupdates1 + messupdates2 + messm + messupdatesrelease,
                                    messupdate, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
