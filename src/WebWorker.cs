/*
 * Runs web commands for the shell on a BackgroundWorker thread, so the caller is not blocked. A
 * caller starts a space-separated command with WebWorkerDirectCmd, polls
 * WebWorkerGetBusyOrTimeleft until it returns 0, then reads WebWorkerGetResult.
 * BackgroundWebCom_DoWork dispatches the command to UpdateChecker, GetPin or WebSleep. Each of
 * these posts a JSON request through WebCommunicate, using one shared HttpClient and the URI in
 * BlueGlobals["WebWorker"]. Failures become negative result codes and terminal lines, and
 * WorkerResult, WorkerTimeleft and getPinResult are written on the worker thread and read by the
 * caller.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Net.Http.Json;
using System.Net.Http;
using System.Threading;

namespace BlueShell
{
    // this class must match to 'blueworker.php'
    class WebWorker
    {        
        // Make static Web call.
        // NOTE: "HttpClient will be using HttpClientHandler, which will use HttpWebRequest. 
        // just use a single instance of HttpClient - the connection is then kept active and it's performant way to send multiple requests.
        // Thread-Safe: "public static readonly"
        private static readonly HttpClient webClient = new();

        /// <summary>
        /// When above 0, each incoming command line is echoed to the terminal before it runs.
        /// </summary>
        internal int debugLevel;
        readonly BackgroundWorker backgroundWebCom;
        /// <summary>
        /// Holds -20029 while a command runs and gets the final code when DoWork ends.
        /// </summary>
        int WorkerResult;
        /// <summary>
        /// Set to 1 on start, replaced by the millisecond count for a sleep, and set to 0 when
        /// DoWork ends.
        /// </summary>
        int WorkerTimeleft;

        /// <summary>
        /// Cleared at the start of GetPin and filled only when the reply carries a string.
        /// </summary>
        internal string getPinResult = "";

        public WebWorker()
        {
            backgroundWebCom = new BackgroundWorker();
            backgroundWebCom.DoWork += new DoWorkEventHandler(BackgroundWebCom_DoWork);
        }

        /// <summary>
        /// A positive time left is returned as is, for example 3000 during "!sleep 3000". At 0 it
        /// gives 1 while the thread is still busy and 0 when idle, so only 0 means the result is
        /// ready.
        /// </summary>
        public int WebWorkerGetBusyOrTimeleft()
        {
            if (WorkerTimeleft<=0)
            {
                if (backgroundWebCom.IsBusy)
                    return 1;
                return 0;
            }

            return WorkerTimeleft;
        }

        public int WebWorkerGetResult()
        {
            return WorkerResult;
        }

        public void WebWorkerDirectCmd(string cmd)
        {
            if (backgroundWebCom.IsBusy)
                throw new Exception("WebWorker still Busy");
            // Both fields are set before the thread starts, so a poll made at once already sees a
            // nonzero value and a running-state code.
            WorkerResult = -20029;
            WorkerTimeleft = 1;
            backgroundWebCom.RunWorkerAsync(cmd);
        }

       
        // Helper: Terminal with automatic Busy->EndAddLine
        private static void BleTerminal(string line)
        {
            BlueShellGlobal.BleTerminal.AsyncTerminalWriteLine(line);
        }

        internal class BlueShellWebRequestReply
        {
            public String? Cmdmsg { get; set; }
            public String? Argstringresult { get; set; }
            public int Resfunccode { get; set; }
        }

        internal static async Task<BlueShellWebRequestReply> WebCommunicate(BlueShellWebRequestReply req)
        {
            string uri = BlueShellGlobal.BlueGlobals["WebWorker"];
            HttpResponseMessage response = await webClient.PostAsync(uri, JsonContent.Create(req));
            _ = response.EnsureSuccessStatusCode();

            // The reply may have text in front of the JSON, so it is cut at the first '{'; a reply
            // with no brace throws.
            string t = await response.Content.ReadAsStringAsync();
            // Null-Check necessary for Compiler
            string t1 = ((t.IndexOf('{') is int x and >= 0) ? t[x..] : throw new Exception("No Reply from Server"))!;
            // Case-insensitive matching lets lowercase JSON keys fill the PascalCase properties.
            BlueShellWebRequestReply wr = JsonSerializer.Deserialize<BlueShellWebRequestReply>(t1, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
            return wr;
        }

        internal static async Task<int> UpdateChecker()
        {
            try
            {
                BlueShellWebRequestReply wr = await WebCommunicate(new BlueShellWebRequestReply() { Cmdmsg = "CmdGetVersion", Argstringresult = BlueShellGlobal.VERSION, Resfunccode = 0 });
                // The new version is recorded only when the server returns a positive code other
                // than success together with a version string.
                if (wr.Resfunccode != BlueErrors.ERROR_SUCCESS && wr.Resfunccode>0 && wr.Argstringresult!=null)
                {
                    BlueShellGlobal.ACT_VERSION = wr.Argstringresult;
                    BlueShellGlobal.newversion = true;
                }
                BleTerminal("Update Check: " + wr.Argstringresult);
                return BlueErrors.ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                BleTerminal("Update Check failed: " + ex.Message);
                return -20002;
            }
        }

        internal async Task<int> GetPin(string[] cparams)
        {
            getPinResult = "";
            // Needs exactly three tokens: the command, the MAC, and one further value; the last
            // two are sent joined by a space.
            if (cparams.Length != 3)
                return -20031;

            try
            {
                BleTerminal("Generate PIN for MAC:"+cparams[1]);
                BlueShellWebRequestReply wr = await WebCommunicate(new BlueShellWebRequestReply() { Cmdmsg = "CmdGetPin", Argstringresult = cparams[1]+" "+cparams[2], Resfunccode = 0 });
                BleTerminal("PIN: " + wr.Argstringresult+"(Result:" + wr.Resfunccode.ToString()+")");
                if (wr.Argstringresult!=null)
                    getPinResult = wr.Argstringresult;

                return BlueErrors.ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                BleTerminal("Generate PIN failed: " + ex.Message);
                return -20003;
            }
        }

        internal static async Task<int> WebSleep(int sec)
        {
            try
            {
                BleTerminal("WebSleep: " + sec.ToString() + " sec");
                _ = await WebCommunicate(new BlueShellWebRequestReply() { Cmdmsg = "CmdSleep", Argstringresult = sec.ToString(), Resfunccode = 0 });
                BleTerminal("Sleep OK");
                return BlueErrors.ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                BleTerminal("Sleep: " + ex.Message);
                return -20004;
            }
        }


        /// <summary>
        /// Runs on the worker thread, so blocking on .Result of the async helpers does not freeze
        /// the UI.
        /// </summary>
        void BackgroundWebCom_DoWork(object? sender, DoWorkEventArgs e)
        {            
            try
            {
                int ret;
                string? arg = (string)e.Argument!;
                string[] cparams = arg.Split(' ');
                if (debugLevel > 0)
                {
                    BleTerminal("WebWorker: '"+ arg+"'");
                }

                switch (cparams[0])
                {
                    case "!updatecheck":
                        ret = UpdateChecker().Result;
                        break;
                    case "!getpin":
                        ret = GetPin(cparams).Result;
                        break;
                    case "!sl":
                    case "!sleep":
                        // For example, "!sleep 2500" sets WorkerTimeleft to 2500 and calls
                        // WebSleep(2) through integer division. An unparsable value gives 0 and
                        // leaves WorkerTimeleft at 1. With no argument, cparams[1] throws, and the
                        // catch below turns it into -20001.
                        _ = int.TryParse(cparams[1], out int msec);
                        if (msec > 0)
                            WorkerTimeleft = msec;
                        ret = WebSleep(msec / 1000).Result;
                        break;

                    default:
                        ret = -20030;
                        break;
                }

                // Only a non-success code is written to the terminal, as its full error text.
                if (ret != BlueErrors.ERROR_SUCCESS)
                {
                    string retx = BlueErrors.ErrorCompleteString(ret);
                    BleTerminal("WebWorker RESULT: " + retx);
                }
                WorkerTimeleft = 0;
                WorkerResult = ret;
            }
            catch (Exception ex)
            {
                string txt = ex.Message;
                if (ex.InnerException != null)
                    txt += ", InnerException: " + ex.InnerException;
                BleTerminal("WebWorker EXCEPTION: Do_Work (" + txt + ")");
                WorkerTimeleft = 0;
                WorkerResult = -20001;
            }
        }// Dowork()
    }// WebWorker
}// Namespace
