/*
 * Turns numeric result codes from device commands, web commands and the parameter validators into
 * text for the user. Each Show overload calls NormeVik.PlayExclamation, opens a message box titled
 * "BlueShell - Error" and writes the same text to the session log. The overload that takes a code,
 * like ErrorCompleteString, gets its text from DecodeErrorMessage. The static errarg is shared
 * state that callers fill before a message is built, and several cases insert it into their text.
 * Texts built through ll are translated; the others are fixed English.
 */
using System;
using System.Windows.Forms;


namespace BlueShell
{
    internal static class BlueErrors
    {
        /// <summary>
        /// Lookup for translated text, read from BlueShellGlobal once; only texts built through
        /// ll[...] follow the chosen language.
        /// </summary>
        private static readonly LocLanguage ll = BlueShellGlobal.Ll;

        /// <summary>
        /// The success code of the device commands (BB_OK) and of the web commands (ERROR_SUCCESS).
        /// </summary>
        internal const int BB_OK = 0;
        internal const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Holds the detail for the next message and is used by cases -10025, -10027, -10028,
        /// -10031, -10039, -10051 and 601 to 699. It keeps its value until a caller overwrites it,
        /// so it must be set before Show or DecodeErrorMessage runs.
        /// </summary>
        internal static string errarg = "?";
        /// <summary>
        /// Shows the reason alone; the session log gets the same text after "&gt;&gt; ERROR: ".
        /// </summary>
        public static void Show(string reason)
        {
            NormeVik.PlayExclamation();
            MessageBox.Show(reason, "BlueShell - Error");
            BlueShellGlobal.SessionLogLine(">> ERROR: " + reason);
        }


        /// <summary>
        /// The dialog puts errmsg on its own line under the reason, while the log joins both with a
        /// comma on one line.
        /// </summary>
        public static void Show(string reason, string errmsg)
        {
            NormeVik.PlayExclamation();
            MessageBox.Show(reason + ":\r\n" + errmsg, "BlueShell - Error");
            BlueShellGlobal.SessionLogLine(">> ERROR: " + reason + ", " + errmsg);
        }



        /// <summary>
        /// Decodes ecode first, so errarg must already hold any detail. Example: code 615 with
        /// errarg "2" shows the reason, then "(615) " and the "Unexpected Line in Channel #2" text.
        /// </summary>
        public static void Show(string reason, int ecode)
        {
            NormeVik.PlayExclamation();
            string msg = DecodeErrorMessage(ecode);

            MessageBox.Show(reason + ":\r\n(" + ecode.ToString() + ") " + msg, "BlueShell - Error");
            BlueShellGlobal.SessionLogLine(">> ERROR: " + reason + "(" + ecode.ToString() + "), " + msg);
        }


        /// <summary>
        /// Builds the decoded text as one string without showing or logging it: the translated word
        /// for Error, then ": (code): " and the message.
        /// </summary>
        public static string ErrorCompleteString(int ecode)
        {
            return ll["Error"] + ": (" + ecode.ToString() + "): " + DecodeErrorMessage(ecode);
        }



        /// <summary>
        /// The switch handles the listed codes. Any other code reaches the range checks after it,
        /// and each of those returns text that contains the code's number.
        /// </summary>
        internal static string DecodeErrorMessage(int err)
        {

            switch (err)
            {
                // Codes -10000 to -10058 each have their own case. Some share one text, as -10021
                // to -10023 do, and a few, such as -10029, are fixed English rather than
                // translated.
                case -10000:
                    return ll["Command cancelled"];
                case -10001:
                    return ll["EXCEPTION / Connection broken"];
                case -10021:
                case -10022:
                case -10023:
                    return ll["Protocol Error"];
                case -10024:
                    return ll["Not Connected"];
                case -10025:
                    return ll["Write Error"] + " (" + errarg + ")"; 
                case -10026:
                    return ll["No Device Selected"];
                case -10027:
                    return ll["Invalid Scan Characteristic"] + " (" + errarg + ")";
                case -10028:
                    return ll["Connect failed / Unreachable"] + " (" + errarg + ")";
                case -10029:
                    return "InternalWorker is Busy";
                case -10030:
                    return ll["Unknown Command in Worker"];
                case -10031:
                    return ll["BLE-Connection Test Error"] + " (" + errarg + ")";
                case -10032:
                    return ll["Command Timeout / Device currently Busy"];
                case -10033:
                    return "NUS Commando still Busy (Fatal!)";
                case -10034:
                    return ll["Still connected"];
                case -10035:
                    return ll["PIN not OK oder missing / Access Denied"];
                case -10036:
                    return "bleTemp.resultCode pending";
                case -10037:
                    return ll["Set FastSpeed failed"];
                case -10038:
                    return "'(end)OK/Error' Format Error";
                case -10039:
                    // The sign of errarg picks the suffix. A detail such as "-5" adds the critical
                    // note, while "5" or any text not starting with '-' adds the uncritical one.
                    string msg = string.Format(ll["FlashDisk Check Error({0})"], errarg);
                    if (errarg.StartsWith('-'))
                        return msg + ll["(Critical)"];
                    return msg + ll["(Uncritical)"];
                case -10040:
                    return ll["Filename missing or too long"];
                case -10041:
                    return ll["FileLen is Zero"];
                case -10042:
                    return ll["File has changed since last Directory Scan"];
                case -10043:
                    return ll["Outside of File"];
                case -10044:
                    return ll["BLE-Read Len wrong"];
                case -10045:
                    return ll["FlashDisk WriteError"];
                case -10046:
                    return ll["CRC Corrupt"];
                case -10047:
                    return ll["File Read (not found)"];
                case -10048:
                    return ll["File Size is Zero"];
                case -10049:
                    return ll["'put' not accepted"];
                case -10050:
                    return ll["TransferLen 'put' wrong"];
                case -10051:
                    // The detail from errarg goes into the {0} slot of the translated pattern,
                    // between the quotes.
                    return string.Format(ll["File '{0}' not on Device"], errarg);
                case -10052:
                    return ll["Can't read Parameter File 'iparam.lxp'"];
                case -10053:
                    return ll["Can't read System Parameter File 'sys_param.lxp'"];
                case -10054:
                    return ll["Cache larger than Disk"];
                case -10055:
                    return ll["Ilegal BLE-Addres"];
                case -10056:
                    return "Unknown CPU";
                case -10057:
                    return "Size too large";
                case -10058:
                    return "Exit Modem Terminal ('~')";


                // Only the listed web command codes have cases. An unlisted one such as -20005
                // lies below -9999 and ends in the generic "Unknown Error(-20005)" text.
                case -20000:
                    return "WebWorker Command cancelled";
                case -20001:
                    return "EXCEPTION WebWorker";
                case -20002:
                    return "UpdateCheck failed";
                case -20003:
                    return "Generate PIN failed";
                case -20004:
                    return "WebSleep failed";
                case -20029:
                    return "WebWorker is Busy";
                case -20030:
                    return "WebWorker unknown Command";
                case -20031:
                    return "WebWorker Command Error";


                // Codes -1000 to -1002 and the -2000 group map connection, modem and network
                // results to texts, most of them fixed English.
                case -1000:
                    return "Timeout";
                case -1001:
                    return "Disconnected";
                case -1002:
                    return ll["Bad Gateway(400)"];
                case -2000:
                    return ll["No Reply from Modem"];
                case -2001:
                    return ll["No SIM Card"];
                case -2002:
                    return "SIM PIN Failure";
                case -2003:
                    return "SIM Card Problem";
                case -2005:
                    return "Roaming disabled";
                case -2006:
                    return "Net denied";
                case -2007:
                    return "APN Problem (APN correct?)";


                // -2007 and -2008 both point to the APN setting in their text.
                case -2008:
                    return "No IP (APN correct?)";

                case -2010:
                    return "Modem not OK";
                case -2011:
                    return "Modem already Off";
                case -2024:
                    return "Modem connection lost, Battery low?";


                case -2025:
                    return "No allowed Network";

                // Ten consecutive codes share one text. Labels match exactly, so -2026 and -2037
                // have no case and end in the "Unknown Error from Device" text with their number.
                case -2027:
                case -2028:
                case -2029:
                case -2030:
                case -2031:
                case -2032:
                case -2033:
                case -2034:
                case -2035:
                case -2036:
                    return ll["No Network found"];

                // Case labels need not be in numeric order; these three are grouped only because
                // they share one text.
                case -2208:
                case -2209:
                case -2303:
                    return ll["Server not found"];

                case -2100:
                    return ll["Script not found"];


                case -2210:
                    return "Chunk Trailer (SIM/APN Configuration wrong)";

                // -2300 to -2302 share one text, and -2201 to -2203 share another.
                case -2300:
                case -2301:
                case -2302:
                    return "Socket Setup (Modem)";
                case -2101:
                    return "Socket Close (Modem)";
                case -2201:
                case -2202:
                case -2203:
                    return "Send Request Header";

                case -2205:
                    return "Send Request Trailer";


                // The -4000 group uses fixed English texts, mostly prefixed "Content(internal)";
                // -4000 and -4005 share one text.
                case -4000:
                case -4005:
                    return "Content(internal): NPad full";

                case -4001:
                    return "Content(internal): Illegal NPad CMD";

                case -4002:
                    return "Content(internal): filename len <1 or too long (GET)";

                case -4003:
                    return "Content(internal): filename len <1 or too long (SET)";

                case -4004:
                    return "Content(internal): unknown block";

                case -4006:
                    return "(Maybe) FlashDisk not enough space";

                case -4007:
                    return "Content(internal): filename len";

                case -4008:
                    return "Content(internal): filename illegale chars";

                case -4009:
                    return "Content(internal): CRC2 Error (file)";

                case -4010:
                    return "Content(internal): Interface";

                case -4011:
                    return "Content(internal): Device refused file";

                case -4998:
                    return "Content(internal): Interface not set";


                // (LXP)  copy form LEX_global.h
                case -7001:      // device driver has no valid bus in iparam
                    // Translated texts for codes -7001 and -7002; no other code in the -7000 range
                    // has a case.
                    return ll["Invalid Bus in Parameters"];

                case -7002:  // No (valid) physical type assigned in iparam
                    return ll["Invalid Phys.Type in Parameters"];



                // 2-WIRE    // Achtung alle Bereiche ggf. brauchen noch ein ff-ff-ff-ff// 


                // Signale am 2-Wire Bus direkt vom Sensorkabel
                case -1:
                    // Codes -1 to -12 cover the 2Wire, SDI-12 and GPS texts; -2 alone names two
                    // situations in one message.
                    return "No Sensor (2Wire)";
                case -2:
                    return "No Reply (SDI-12) / Short Circuit (2Wire)";
                case -3:
                    return "Bit Error (2Wire)";
                case -4:
                    return "Too many Sensors (2Wire)";

                // Meldungen vom aktiven 2Wire Manager im Device
                case -5:
                    return "CRC Error, Data corrupt (2Wire)";
                case -6:
                    return "Unkown Type (2Wire)";
                case -7:
                    return "CRC wrong, Coefficients corrupt (2Wire)";
                case -8:
                    return "Timeslot Busy (2Wire)";

                // -9 to -11 name, in their text, the driver call that failed.
                case -9:
                    return "DeviceDriver 'Send'";
                case -10:
                    return "DeviceDriver 'WriteNoReply'";
                case -11:
                    return "DeviceDriver 'ReadNoRpely'";


                // GPS
                case -12:
                    return "No GPS Value";

                // The listed codes from -256 to -283 each get their own text, with -259 to -261
                // sharing one. Gaps such as -277 to -280 and -282 have no case and fall to the
                // device range check.
                case -256:
                    return "Command unknown";

                case -257:    // e.g. GPS-Command without Init
                    return "Driver not initialized";

                case -258:   // passed buffersize was too small
                    return "Too much data";

                case -259:
                case -260:
                case -261:
                    return "Driver Error";

                case -262:    // No Modem Reply
                    return "No Reply from Modem (defect or Battery low?)";

                case -263:    // Modem Power Failure
                    return "Modem Power Failure (defect or Battery low?)";



                // -264 to -270 are SDI-12 texts, each with its own case.
                case -264:
                    return "SDI12 Parity";

                case -265:
                    return "SDI12 Short Circuit";

                case -266:
                    return "SDI12 Too many Channels";

                case -267:
                    return "SDI12 Reply too long";

                case -268:
                    return "SDI12 Illegal Channel";

                case -269:
                    return "SDI12 Command not implemented on Sensor";

                case -270:
                    return "SDI12 Reply too short";

                // -271 to -276 cover sensor, memory and battery states, with -275 and -276 telling
                // low from empty.
                case -271:
                    return "Sensor not ready";

                case -272:
                    return "Sensor illegal Command";

                case -273:
                    return "Sensor (No FlashDisk)";

                case -274:
                    return "Memory access";

                case -275:
                    return "Battery low!";

                case -276:
                    return "Battery empty!";

                case -281:
                    return "No reply from unit!";

                case -283:
                    return "BLE plus Modem disabled!";


                // Codes -100 to -148 all have cases, so the "Device File System" range check after
                // the switch only catches -149 to -199.
                case -100:
                    return "SPI Init (Hardware)";

                case -101:
                    return "Flash Timeout WaitBusy";

                case -102:
                    return "SPI Can not set WriteEnableBit (Flash locked?)";

                case -103:
                    return "FlashID:Unknown/illegal, readable but unknown Flash Density";

                case -104:
                    return "FlashID:Unknown Flash ID, readable but unknown";

                case -105:
                    return "Illegal flash addr";

                case -106:
                    return "Block crosses sector border";

                case -107:
                    return "fs_start found problems in the filesystem structure (case > run recover)";

                case -108:
                    return "Device Unformated FlashDisk: Unknown MAGIC, this Flash is either unformated or contains other data";

                case -109:
                    return "Flashcase ID in the Flash Index does not match Hardwarecase ID (case > run recover)";

                case -110:
                    return "Filename to long/short";

                case -111:
                    return "Too many files, Index full!";

                case -112:
                    return "Sector border violated";

                case -113:
                    return "Device Flash full! No free sectors available or Flash not formatted";

                case -114:
                    return "Index corrupted (case > run recover) (or FS in deepsleep)";

                case -115:
                    return "Number out of range Index";

                case -116:
                    return "No active file at this entry";

                case -117:
                    return "Illegal descriptor or file not open";

                case -118:
                    return "File not open for writing";

                case -119:
                    return "Index out of range";

                case -120:
                    return "Illegal sector address";

                case -121:
                    return "Short circle in sector list (case > run recover)";

                case -122:
                    return "sector list contains illegal file owner (case > run recover)";

                case -123:
                    return "Illegal sector type (case > run recover)";

                case -124:
                    return "File not found";

                case -125:
                    return "Illegal file flags (e.g. trying to delete a file opened for write)";

                case -126:
                    return "Illegal file system structure (case > run recover)";

                case -127:
                    return "Closed files can not be continued (for writing)";

                case -128:
                    return "Sector defect ('Header with owner') (case > run recover)";

                case -129:
                    return "File descriptor corrupted.";

                case -130:
                    return "Try to write to (unclosed) file in RAW with unknown end position";

                case -131:
                    return "Sector corrupted: Empty marked sector not empty";

                case -132:
                    return "File is empty";

                case -133:
                    return "Rename not possible with Files open as READ or RAW";

                case -134:
                    return "Rename requires an empty File as new Filename";

                case -135:
                    return "Both files must be open for Rename";

                case -136:
                    return "Erase Sector failed";

                case -137:
                    return "Write to Flash Failed";

                case -138:
                    return "Verify Failed";

                case -139:
                    return "Format parameter";

                case -140:
                    return "Command Deepsleep: Filesystem already sleeping(only informative)";

                case -141:
                    return "Other Commands: Filesystem sleeping!";

                case -142:
                    return "Illegal file system structure (case > run recover)";

                case -143:
                    return "Illegal file system structure (case > run recover, Index defect)";




                case -144:
                    return "Device Flash ID: read as 0x000000 (Short Circuit on SPI or Flash still Sleepmode)";

                case -145:
                    return "Device Flash ID: read as 0xFFFFFF (SPI unconnected or Flash corrupt)";

                case -146:
                    return "Illegal MagicHeader: Invalid Value found (and not 0xFFFFFFFF)";


                case -147:
                    return "Device Voltage too low!";


                case -148:
                    return "Device Voltage too low / Flash Memory locked";


                // Positive codes 200 to 220 and 299 are the results of SysParamValidateLTX_V1;
                // each text names the failed field or condition and is translated.
                case 200:
                    return ll["File Size 'sys_param.lxp' (too small)"];

                case 201:
                    return ll["File Format (No valid 'sys_param.lxp', ID must be '@200')"];

                // 202 to 205, 208 and 209 come from length checks that allow at most 41
                // characters; 216 and 217 come from Nisfloat.
                case 202:
                    return ll["APN Len"];

                case 203:
                    return ll["Server Len"];

                case 204:
                    return ll["Script Len"];

                case 205:
                    return ll["API Key Len"];

                // 206 and 207 come from range checks, 0 to 255 and 0 to 65535.
                case 206:
                    return ll["ConFlags"];

                case 207:
                    return ll["SIM PIN"];

                case 208:
                    return ll["User Len"];

                case 209:
                    return ll["Password Len"];

                case 210:
                    return ll["Max_creg"];

                case 211:
                    return ll["Port"];

                case 212:
                    return ll["Timeout_0"];

                case 213:
                    return ll["Timeout_run"];

                case 214:
                    return ll["Reload"];

                case 215:
                    return ll["Bat. Capacity"];

                case 216:
                    return ll["Bat. Volt 0%"];

                case 217:
                    return ll["Bat. Volt 100%"];

                case 218:
                    return ll["Max Ringsize"];

                case 219:
                    return ll["mAmsec/Measure"];

                case 220:
                    return ll["Mobile Protocol"];

                case 299:
                    return ll["No System Parameters 'sys_param.lxp'"];

                // 399 and 300 to 320 are the header results of IparamValidateLTX_V1. Case order
                // does not matter, so 399 may stand before 300.
                case 399:
                    return ll["No Parameters 'iparam.lxp'"];

                case 300:
                    return ll["File Size 'iparam.lxp' (too small)"];

                case 301:
                    return ll["File Format (No valid 'iparam.lxp', ID must be '@100')"];

                // 302 covers both a mismatch with the selected device type and a value outside 1
                // to 999999.
                case 302:
                    return ll["Illegal DEVICE_TYP"];

                case 303:
                    return ll["MAX_CHANNELS out of range"];

                case 304:
                    return ll["HK_FLAGS out of range"];

                case 305:
                    return ll["Cookie (must be exactly 10 Digits)"];

                case 306:
                    return ll["Device Name Len"];

                case 307:
                    return ll["Period Measure out of range"];

                // 308 and 311 are the checks whose limits come from other lines, Period_Measure
                // and Periode_Internet.
                case 308:
                    return ll["Period Measure Offset (must be < than Period)"];

                case 309:
                    return ll["Period Measure Alarm out of range"];

                case 310:
                    return ll["Period Internet out or range"];

                // 311 allows the Internet alarm up to and including the Internet period, while 308
                // requires the offset to be below the measure period.
                case 311:
                    return ll["Period Internet Alarm (must be <= than Internet Period)"];

                case 312:
                    return ll["UTC Offset out or range"];

                case 313:
                    return ll["Record Flags out of range"];

                case 314:
                    return ll["HK Flags out of range"];

                case 315:
                    return ll["HK Reload out of range"];

                case 316:
                    return ll["Internet Mode out of range"];

                case 317:
                    return ll["Error Policy out of range"];

                case 318:
                    return ll["Min. Internet Temp. out of range"];

                // 319 uses the field name itself as its text.
                case 319:
                    return ll["U31_Unused"];

                case 320:
                    return ll["Config(FTP) too long"];

                case 321:
                    return ll["Too many Channels"];

                // 600 takes no detail. From 601 on, String.Format puts errarg, the channel being
                // checked, into the {0} slot.
                case 600:
                    return ll["Missing Channel #0 (at least 1 channel required)"];

                case 601:
                    return String.Format(ll["No of Params for Channel #{0}"], errarg);

                case 602:
                    return String.Format(ll["Action for Channel #{0}"], errarg);

                case 603:
                    return String.Format(ll["PhysChan for Channel #{0}"], errarg);

                case 604:
                    return String.Format(ll["KanCaps Len for Channel #{0}"], errarg);

                case 605:
                    return String.Format(ll["SrcIndex for Channel #{0}"], errarg);

                case 606:
                    return String.Format(ll["Unit Len for Channel #{0}"], errarg);

                case 607:
                    return String.Format(ll["Number Format for Channel #{0}"], errarg);

                case 608:
                    return String.Format(ll["DB_ID for Channel #{0}"], errarg);

                // 609 to 612 come from Nisfloat, which rejects commas and any text float.Parse
                // cannot read.
                case 609:
                    return String.Format(ll["Offset for Channel #{0} (Format requires Decimal Point)"], errarg);

                case 610:
                    return String.Format(ll["Multi for Channel #{0} (Format requires Decimal Point)"], errarg);

                case 611:
                    return String.Format(ll["Alarm_Hi for Channel #{0} (Format requires Decimal Point)"], errarg);

                case 612:
                    return String.Format(ll["Alarm_Low for Channel #{0} (Format requires Decimal Point)"], errarg);

                case 613:
                    return String.Format(ll["MeasBits for Channel #{0}"], errarg);

                case 614:
                    return String.Format(ll["XBytes Len for Channel #{0}"], errarg);

                case 615:
                    return String.Format(ll["Unexpected Line in Channel #{0}"], errarg);

                // 699 is reached through the validator's catch, which sets errarg to "?", so the
                // text shows channel "#?".
                case 699:
                    return String.Format(ll["Format Error in Channel #{0}"], errarg);
            }

            // Unlisted codes from -100 to -199 are tested before the wider range so they get the
            // file system wording; e.g. -150 gives the translated "Device File System" followed by
            // "(-150)".
            if (err <= -100 && err >= -199)
                return ll["Device File System"] + "(" + err.ToString() + ")";


            // Any other unlisted code from -1 to -9999, such as -277 or -2026, is reported as an
            // unknown device error with its number.
            if (err <= -1 && err >= -9999)
            {
                return ll["Unknown Error from Device"] + "(" + err.ToString() + ")";
            }


            // Everything else gets the generic text with its number. This includes 0, unlisted
            // positive codes such as 221, and values below -9999.
            return ll["Unknown Error"] + "(" + err.ToString() + ")";
        }
    }
}
