/*
 * Checks and edits the parameter lists that the program holds as one string per line. The channel
 * list iparam is a header followed by 14-line channel blocks that each start with an "@n" marker,
 * and sysparam is the system list. The two validators read fixed positions with Nverify_int,
 * Nisfloat and ParseInt and return 0 or an error code, which CheckLocEditdata passes to
 * BlueErrors.Show. AddChannels appends blocks by copying the last one, CompactIParam drops
 * trailing blocks whose ACTION line is 0 or unreadable, and CheckParameterChanges counts the lines
 * that differ between two lists. The channel validator leaves the channel number in the shared
 * BlueErrors.errarg so the error text can name it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace BlueShell
{
    internal static class BlueBlx
    {

        private static readonly LocLanguage ll = BlueShellGlobal.Ll;


        // iparam
        public const int offKan0 = 19;
        public const int anzKanLines = 14;
        /// <summary>
        /// The system list needs indices 0 to 18; index 19 is optional.
        /// </summary>
        public const int anzSysLines = 19;


        // ===============================================================================
        // =============== BASIC READ/WRITE OPERATION ====================================
        // ===============================================================================




        // Hinzufügen weiterer Kanalparameter aus !VALUESEL-Würfel
        internal static int AddChannels(ref List<string> edlist, int anznc)
        {
            if (edlist.Count <= 2)
                return -1;

            if (!int.TryParse(edlist[2], out int maxchan))
                return -2;

            // This scan keeps the last line that starts with '@' and parses as an int. A later "@"
            // line that does not parse changes neither lastchan nor x.
            int x = -1;
            int lastchan = -1;
            for (int i = 0; i < edlist.Count; i++)
            {
                if (edlist[i].Length > 0)
                {
                    if (edlist[i][0] == '@')
                    {
                        if (int.TryParse(edlist[i].Substring(1, edlist[i].Length - 1), out int chan))
                        {
                            lastchan = chan;
                            x = i;
                        }
                    }
                }
            }

            if (lastchan < 0)
                return -3;
            // Each pass appends one block numbered one above the current last channel. Channels
            // are numbered from 0, so with a limit of 4 nothing is added once channel 3 exists,
            // and fewer than anznc blocks may be added.
            for (int c = 0; c < anznc; c++)
            {
                if (lastchan >= maxchan - 1)
                    break;

                // anzold counts every line from the last marker to the end of the list, so it is
                // the length of the block being copied: 14 in a well-formed list.
                int anzold = edlist.Count - x;
                lastchan++;
                x += 2;
                edlist.Add("@" + lastchan.ToString());
                edlist.Add("0");
                for (int i = 2; i < anzold; i++)
                {
                    edlist.Add(edlist[x]);
                    x++;
                }
            }
            // Returns the number of the last channel now in the list; if the limit stopped the
            // loop at once, this is the previous last channel.
            return lastchan;
        }



        /// <summary>
        /// Returns true when the value fails: it is not an integer, or it lies outside the
        /// inclusive range limlow to limhigh. For example, with 10 to 86400, "0" and "abc" give
        /// true and "600" gives false.
        /// </summary>
        internal static bool Nverify_int(string valstr, int limlow, int limhigh)
        {
            if (!int.TryParse(valstr, out int v))
                return true;

            if (v < limlow)
                return true;

            if (v > limhigh)
                return true;

            return false;
        }



        /// <summary>
        /// As with Nverify_int, true means the value fails. float.Parse with the invariant culture
        /// accepts ',' as a thousands separator, so "1,5" would read as 15; the comma test rejects
        /// it first. "1.5" and "-2" pass.
        /// </summary>
        internal static bool Nisfloat(string valstr)
        {
            if (valstr.Contains(','))               // Decimalpunkt und keine Kommas!
                return true;

            try
            {
                float.Parse(valstr, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return true;
            }

            return false;
        }




        public static int BlxFindIparamIdx(ref List<string> iparam, int chan)
        {
            for (int i = 0; i < iparam.Count; i++)
                if (iparam[i] == "@" + chan.ToString())
                    return i;

            return -1;
        }



        /// <summary>
        /// The validator uses this only to derive limits from lines it has already checked as
        /// integers, so the fallback of 0 is not reached in that order.
        /// </summary>
        private static int ParseInt( string val )
        {
            try
            {
                return int.Parse(val);
            }
            catch
            {
                return 0;
            }
        }


        // Die Gesamte (L)ite(T)e (X)ML-Parameterüberprüfung
        internal static int IparamValidateLTX_V1(ref List<string> iparam)
        {
            int deviceTyp = BlueShellGlobal.BlueBlue.blxId.deviceTyp;  // >0 if set

            // Every list read below sits inside this try, so an exception at any step ends in code
            // 699 with errarg "?".
            try
            {
                if (iparam.Count == 0)
                    return 399;

                if(iparam.Count<offKan0)
                    return 300;

                if (iparam[0] != "@100")
                    return 301;

                if (deviceTyp > 0)
                {
                    if (Nverify_int(iparam[1], deviceTyp, deviceTyp))
                        return 302;
                }
                else
                {
                    if (Nverify_int(iparam[1], 1, 999999))
                        return 302;
                }

                if (Nverify_int(iparam[2], 1, 90))
                    return 303;

                if (Nverify_int(iparam[3], 0, 255))
                    return 304;

                if (iparam[4].Length != 10)
                    return 305;

                if (iparam[5].Length>41)        // Device Name
                    return 306;

                if (Nverify_int(iparam[6], 10, 86400))  // Period_Measure
                    return 307;

                if (Nverify_int(iparam[7], 0, ParseInt(iparam[6]) - 1))  // Period_offset
                    return 308;

                if (Nverify_int(iparam[8], 0, ParseInt(iparam[6])))     // PeriodAlarm
                    return 309;

                if (Nverify_int(iparam[9], 0, 604799))          // Periode_Internet
                    return 310;

                if (Nverify_int(iparam[10], 0, ParseInt(iparam[9])))        // Periode_Internet_Alarm
                    return 311;

                if (Nverify_int(iparam[11], -43200, 43200))       // UTC_Offset
                    return 312;

                if (Nverify_int(iparam[12], 0, 255))               // Record Flags
                    return 313;

                if (Nverify_int(iparam[13], 0, 255))      // HK Flags
                    return 314;

                if (Nverify_int(iparam[14], 0, 255))        // HK Reload
                    return 315;

                if (Nverify_int(iparam[15], 0, 255))            // Internet Mode
                    return 316;

                if (Nverify_int(iparam[16], 0, 255))            // Error Policy
                    return 317;

                if (Nverify_int(iparam[17], -40, 10))           // Internet Min Temp
                    return 318;

                if (Nverify_int(iparam[18], 0, Int32.MaxValue))    // U31_Unused
                    return 319;

                int indeg = BlxFindIparamIdx(ref iparam, 0);
                if (indeg > offKan0)
                {
                    if (iparam[19].Length > 79)                // Internet Config
                        return 320;
                }
                if (indeg < offKan0)
                {
                    return 600;
                }


                // Now the Channels

                int lastchan = 0;

                // Checks one block per pass and then requires the line after it to be the next
                // marker, so channels must be contiguous and numbered 0, 1, 2 in order.
                for (; ; )
                {
                    // Set before the checks so that codes 601 to 615 can name this channel.
                    BlueErrors.errarg = lastchan.ToString();

                    // This needs the 14 lines from the marker up to +13 (Extra).
                    if (iparam.Count - indeg < anzKanLines)          // indeg + 0 4 8 12
                        return 601;

                    if (Nverify_int(iparam[indeg + 1], 0, 255))       // ACTION
                        return 602;

                    if (Nverify_int(iparam[indeg + 2], 0, 65535))     // PHYS_CHAN
                        return 603;

                    if (iparam[indeg + 3].Length > 8)               // KanCaps
                        return 604;

                    if (Nverify_int(iparam[indeg + 4], 0, 255))       // SrcIndex
                        return 605;

                    if (iparam[indeg + 5].Length > 8)               // Unit
                        return 606;

                    if (Nverify_int(iparam[indeg + 6], 0, 255))       // Numberformat
                        return 607;

                    if (Nverify_int(iparam[indeg + 7], 0, Int32.MaxValue))  // DB_ID
                        return 608;

                    if (Nisfloat(iparam[indeg + 8]))                   // OFFSET
                        return 609;

                    if (Nisfloat(iparam[indeg + 9]))                   // MULTI
                        return 610;

                    if (Nisfloat(iparam[indeg + 10]))                   // AlarmHi
                        return 611;

                    if (Nisfloat(iparam[indeg + 11]))                   // AlarmLo
                        return 612;

                    if (Nverify_int(iparam[indeg + 12], 0, 65535))     // Device-Defined
                        return 613;

                    if (iparam[indeg + 13].Length > 32)               // Extra
                        return 614;

                    if (indeg + anzKanLines >= iparam.Count)   // Channel completed OK
                        break;

                    if (iparam[indeg + anzKanLines] != "@" + (lastchan + 1).ToString())     // no more data and no new channel
                        return 615;

                    indeg += anzKanLines;
                    lastchan++;
                }
            }
            catch
            {
                BlueErrors.errarg = "?";
                return 699;
            }

            return 0;       // no error
        }





        // Die (L)ite(T)e (X)ML-System-Parameterüberprüfung
        internal static int SysParamValidateLTX_V1(ref List<string> sysparam)
        {

            if (sysparam.Count == 0)
                return 299;

            // This method has no try, so this count check is what keeps indices 0 to 18 in range.
            if (sysparam.Count < anzSysLines)
                return 200;

            if (sysparam[0] != "@200")
                return 201;

            if (sysparam[1].Length > 41)        // APN
                return 202;

            if (sysparam[2].Length > 41)        // Server
                return 203;

            if (sysparam[3].Length > 41)        // Script
                return 204;

            if (sysparam[4].Length > 41)        // ApiKey
                return 205;

            if (Nverify_int(sysparam[5], 0, 255))      // ConFlags
                return 206;

            if (Nverify_int(sysparam[6], 0, 65535))    // PIN
                return 207;

            if (sysparam[7].Length > 41)        // User
                return 208;

            if (sysparam[8].Length > 41)        // Password
                return 209;

            if (Nverify_int(sysparam[9], 10, 255))         // MAX_CREG
                return 210;

            if (Nverify_int(sysparam[10], 1, 65535))       // Port
                return 211;

            if (Nverify_int(sysparam[11], 1000, 65535))    // VerifyTimeout_0
                return 212;

            if (Nverify_int(sysparam[12], 1000, 65535))    // VerifyTimeout_run
                return 213;

            if (Nverify_int(sysparam[13], 60, 3600))      // ReloadTime_sec
                return 214;

            if (Nverify_int(sysparam[14], 0, 100000))      // BatNiMH_Capacity_mAh
                return 215;

            if (Nisfloat(sysparam[15]))                     // BatVolt_0
                return 216;

            if (Nisfloat(sysparam[16]))                     // BatVolt_100
                return 217;

            if (Nverify_int(sysparam[17], 1000, Int32.MaxValue))    // MAX_RING_SIZE
                return 218;

            if (Nverify_int(sysparam[18], 0, 1000000000))      // mAmsec_per_SampleGsm      
                return 219;

            // Index 19 is checked only when present; any lines after it are not checked.
            if (sysparam.Count > anzSysLines)
            {
                if (Nverify_int(sysparam[19], 0, 255))      // Mobile Protocol      
                    return 220;
            }

            return 0;       // no error
        }



        // Plausibilitätstest

        public enum ParamType { Iparam, Sysparam };

        /// <summary>
        /// Runs the validator that matches ptype. A nonzero code opens an error dialog with the
        /// translated "Invalid Parameter" reason and the decoded code, and the method returns
        /// false. Channel errors include the channel number the validator left in
        /// BlueErrors.errarg.
        /// </summary>
        public static bool CheckLocEditdata(ref List<string> locEdit, ParamType ptype)
        {
            int errn;

            if (ptype == ParamType.Iparam)
                errn = IparamValidateLTX_V1(ref locEdit);
            else
                errn = SysParamValidateLTX_V1(ref locEdit);

            if (errn != 0)
            {
                BlueErrors.Show(ll["Invalid Parameter"], errn);
                return false;
            }
            return true;
        }



        // Vergleich der Parameter: gibt die Anz. der unterschiedlichen Zeilen zurück
        public static int CheckParameterChanges(ref List<string> edited, ref List<string> original)
        {
            int unequal = 0;
            int i = 0;
            foreach (var line in edited)
            {
                if (i < original.Count)
                {
                    if (line != original[i])
                        unequal++;
                }
                else
                {
                    unequal++;
                }
                i++;
            }

            if (edited.Count < original.Count)
                unequal += original.Count - edited.Count;

            return unequal;
        }





        // Compress iparam: Remove unused Channels
        public static int CompactIParam(ref List<string> iparam)
        {
            for (; ; )
            {
                // For each Channel, the last two Fields are fix
                int anzc = iparam.Count - offKan0;      // anz lines of channeldata
                int kanl = offKan0 + anzc - anzKanLines;  // Anfang der letzten Kanalzeile

                if (int.TryParse(iparam[kanl + 1], out int action))   // ACTION or PHYS_CHAN
                {
                    if (action != 0)
                        break;
                }
                // Stops with 0 and removes nothing more when only one block is left or the channel
                // lines are not a whole number of blocks.
                if (anzc <= anzKanLines || anzc % anzKanLines != 0)
                    return 0;

                iparam.RemoveRange(kanl, anzKanLines);
            }

            // Reached only when the last block has a nonzero ACTION; returns the block count, e.g.
            // (47 - 19) / 14 = 2.
            int nofc = (iparam.Count - offKan0) / anzKanLines;

            return nofc;
        }

    }
}
