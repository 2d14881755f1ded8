/*
 * Drives an external card-payment process through local TCP sockets and files. Initialise starts a
 * background thread that checks for KCremeExe, uploads pending offline transactions, runs a setup
 * tool when the configuration is not yet marked Configured, launches the process, and then polls
 * MessagePort every 500 ms. Each pass of that loop also handles progress text, pending receipts,
 * configuration changes and synchronisation requests. DoTransaction sends one request on
 * RequestPort through a fresh YesPayClient and copies the parsed YesPayResponse into iTransaction,
 * while receipt files that appear at MainReceiptPath and CustomerReceiptPath are printed by the
 * poll loop. The flags iPrintMerchantReceipt, iPrintCustomerReceipt and iSynchroniseTransactions
 * are set from callers' threads and cleared by the poll thread.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Zaltelio.Core;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Threading;
using Zaltelio.Debug;
using Zaltelio.Locales;

namespace Zaltelio.Devices
{
    public class YesPayCardHandler : ExternalCardHandler
    {
        // YesPay CPS is run from \Intel\creme and listens on fixed request and message ports.
        private const string KCremeExe = @"\Intel\creme\bin\creme.exe";
        /// <summary>
        /// Prefix placed before every argument string passed to KCremeExe, in both SetupEmboss and
        /// StartYesPay.
        /// </summary>
        private const string KCremeArgs = @"-sp:0 ";
        /// <summary>
        /// Its first line holds an executable and its arguments split at the first space;
        /// UploadTransactions runs it, and its existence is one condition for offline uploads.
        /// </summary>
        private const string KUploadTxt = @"\Intel\YESEFT\upload.txt";
        /// <summary>
        /// Sent whole by SendOfflineTransactions; after a successful send it is copied to
        /// KTransactionBackupPath and replaced by a copy of KEmptyTransactionLogPath.
        /// </summary>
        private const string KTransactionLogPath = @"\Intel\YESEFT\CONF\YESEFTTransactionLog.xml";
        private const string KEmptyTransactionLogPath = @"\Intel\YESEFT\CONF\YESEFTTransactionLogEmpty.xml";
        private const string KTransactionBackupPath = @"\Intel\YESEFT\CONF\ZaltelioTransactionBackup.xml";
        /// <summary>
        /// Opened by a new client for each transaction to send the request and read the result.
        /// </summary>
        private const int RequestPort = 10000;
        /// <summary>
        /// Held open by the init thread for the life of the handler to receive progress messages.
        /// </summary>
        private const int MessagePort = 11000;

        // The receipt format files are hard-coded because the YesPay software appends a two-digit revision
        // suffix to whatever format file name we specify, and I don't trust it to keep the same revision with
        // later software upgrades.
        private const string MainReceiptPath = @"\MainReceipt.txt";
        private const string CustomerReceiptPath = @"\CustomerReceipt.txt";
        /// <summary>
        /// Width used for the dashed rule and for padding each amount breakdown line.
        /// </summary>
        private const int KReceiptLineLength = 21;

        // Log files no larger than this are treated as holding no transactions.
        private const long KEmptyTransactionLogMaxLength = 1000;

        private ZaltelioThread iInitThread;
        private DebugLogger iLogger;
        /// <summary>
        /// Starts at 1 and is incremented by MakeRequest and DoDummyTransaction; it goes into the
        /// zero-padded transaction reference.
        /// </summary>
        private int iTransactionId = 1;
        private IOfflineTransactionSender iTransactionSender;
        private TransactionsSynchronisedDelegate iTransactionsSynchronisedHandler;
        /// <summary>
        /// Written on the transaction thread and read when receipts print, so it is only touched
        /// under iReceiptBreakdownLock.
        /// </summary>
        private string iReceiptBreakdown;
        private object iReceiptBreakdownLock = new object();
        private bool iUploadEnabled;
        /// <summary>
        /// Set by a transaction or reprint and cleared by the poll loop only after a receipt has
        /// actually been printed.
        /// </summary>
        private bool iPrintMerchantReceipt = false;
        private bool iPrintCustomerReceipt = false;
        /// <summary>
        /// Set by SynchroniseTransactions and cleared by the poll loop just before it calls
        /// iTransactionsSynchronisedHandler.
        /// </summary>
        private bool iSynchroniseTransactions = false;

        public YesPayCardHandler(String aPort, bool aUploadEnabled, IOfflineTransactionSender aTransactionSender)
            : base(aPort)
        {
            // Keeps the GPS code away from the serial port the card reader uses.
            Device.Current.AddSerialPortToIgnoreForGps(aPort);
            iUploadEnabled = aUploadEnabled;
            iTransactionSender = aTransactionSender;
            iLogger = new DebugLogger();
            iLogger.Open("\\YesPayCardHandler.log");
        }

        /// <summary>
        /// CheckOfflineTransactions has to run first, because UploadTransactions on the new thread
        /// loops for as long as iOfflineTransactionsPending is true.
        /// </summary>
        public override void Initialise()
        {
            CheckOfflineTransactions();

            iInitThread = new ZaltelioThread("YesPayInit", new ThreadStart(InitialiseThreadFunc));
            iInitThread.Start();
        }

        /// <summary>
        /// Receipt files are only deleted at the start of DoTransaction, so setting both flags
        /// makes the poll loop print the last transaction's files again.
        /// </summary>
        public override void ReprintReceipts()
        {
            iPrintMerchantReceipt = true;
            iPrintCustomerReceipt = true;
        }

        /// <summary>
        /// The handler is not called here; the poll loop calls it later on the init thread with the
        /// result of SendOfflineTransactions.
        /// </summary>
        public override void SynchroniseTransactions(TransactionsSynchronisedDelegate aHandler)
        {
            iTransactionsSynchronisedHandler = aHandler;
            iSynchroniseTransactions = true;
        }

        protected override void DoTransaction()
        {
            iLogger.Log("New transaction started: ID={0}", iTransactionId);

            // In ExternalCardHandler.DoTransaction() we force the handler status will revert to
            // 'Ready' if there's an unexpected exception, so clear out any old receipts that might
            // cause us to print the same receipt twice.
            DeleteOldReceipt(MainReceiptPath);
            DeleteOldReceipt(CustomerReceiptPath);

            // Built before the request so the breakdown is ready when the poll loop appends it to
            // the receipts.
            FormatAmountBreakdown();
            // PrintReceiptFile returns false while a receipt file is absent, so these flags stay
            // set and the loop retries every 500 ms until the files appear.
            iPrintMerchantReceipt = true;
            iPrintCustomerReceipt = true;

            // We could maintain a YesPayClient connection for the lifetime of the handler, but this
            // seems to have some problems if the card machine is power-cycled. As we only have one
            // transaction in progress at a time there shouldn't be any contention over the port, so
            // better to create a new one each transaction.
            YesPayResponse response = null;
            // If Init or Send fails, the loop is skipped and response stays null. Otherwise the
            // client is polled once a second until a complete response arrives or Read finds the
            // connection closed.
            using (YesPayClient client = new YesPayClient(iLogger))
                if (client.Init(RequestPort) && client.Send(MakeRequest()))
                    while (response == null && client.Connected)
                    {
                        Thread.Sleep(1000);
                        response = client.Read();
                    }

            // When no response arrived, iTransaction keeps the status and fields it already had.
            if (response != null)
            {
                iTransaction.Status = response.TransactionResult;
                iTransaction.ReceiptNumber = response.ReceiptNumber;
                iTransaction.PartialPan = response.PartialPan;
                iTransaction.GatewayReference = response.GatewayRef;
            }
            iLogger.Log("End of transaction\n\n");
        }

        /// <summary>
        /// Simulates a card transaction with fixed three-second steps and prints specimen receipts
        /// directly, so no receipt files or sockets are involved.
        /// </summary>
        protected override void DoDummyTransaction()
        {
            iLogger.Log("Dummy transaction started: ID={0}", iTransactionId);
            // The current id is kept for the receipts before the counter moves on, just as
            // MakeRequest does for real requests.
            int id = iTransactionId++;

            FormatAmountBreakdown();

            OnProgressMessage("PLEASE INSERT/SWIPE CARD", false);
            Thread.Sleep(3000);
            OnProgressMessage("PLEASE WAIT...", false);
            Thread.Sleep(3000);
            OnProgressMessage("REMOVE CARD", false);

            iTransaction.Status = CardStatus.Authorised;
            PrintDummyReceipt("MERCHANT RECEIPT", false, id);
            PrintDummyReceipt("CUSTOMER RECEIPT", true, id);
            iLogger.Log("End of transaction\n\n");
        }

        private void InitialiseThreadFunc()
        {
            if (File.Exists(KCremeExe))
            {
                Directory.CreateDirectory(@"\Intel\YESEFT\LOGS");

                // Blocks until CheckOfflineTransactions finds nothing left to upload.
                UploadTransactions();

                // The setup tool runs only on a configuration not yet marked Configured, and only
                // after it is valid or has changed; a shutdown while waiting ends the thread with
                // no status change.
                if (!iConfig.Configured)
                {
                    WaitForValidConfig();

                    if (iShutDown)
                        return;

                    SetupEmboss();
                }

                // The process is started even when setup was skipped; if it fails to start or stay
                // running, the handler is reported as NotInstalled.
                if (!StartYesPay())
                {
                    iLogger.Log("Failed to start YesPay");
                    OnHandlerStatusChanged(HandlerStatus.NotInstalled);
                    return;
                }

                // A configuration change arriving after SetupEmboss cleared iConfigChanged leaves
                // Configured false, and the loop below then reports RestartRequired.
                lock(iConfigLock)
                {
                    if (!iConfig.Configured && !iConfigChanged) 
                    {
                        iConfig.Configured = true;
                        iConfig.Save();
                    }
                }

                using (YesPayClient yesPayCli = new YesPayClient(iLogger))
                {
                    while (!iShutDown)
                    {
                        // Until Init succeeds on MessagePort, each pass retries the connection;
                        // the first success reports Ready once.
                        if (iInitialised)
                        {
                            YesPayResponse response = yesPayCli.Read();
                            if (response != null && response.ProgressMessage.Length > 0)
                                OnProgressMessage(response.ProgressMessage, false);
                        }
                        else if (yesPayCli.Init(MessagePort))
                        {
                            iInitialised = true;
                            OnHandlerStatusChanged(HandlerStatus.Ready);
                        }

                        // The else-if prints at most one receipt per pass, and the customer
                        // receipt only after the merchant receipt has printed.
                        if (iPrintMerchantReceipt)
                        {
                            if (PrintReceiptFile(MainReceiptPath, false))
                                iPrintMerchantReceipt = false;
                        }
                        else if (iPrintCustomerReceipt)
                        {
                            if (PrintReceiptFile(CustomerReceiptPath, true))
                                iPrintCustomerReceipt = false;
                        }

                        // Clearing the flag after reporting means RestartRequired is raised once
                        // per change.
                        if (iConfigChanged)
                        {
                            OnHandlerStatusChanged(HandlerStatus.RestartRequired);
                            iConfigChanged = false;
                        }

                        if (iSynchroniseTransactions)
                        {
                            // The flag is cleared before the call, so a request made while the
                            // handler runs is served on a later pass.
                            iSynchroniseTransactions = false;
                            iTransactionsSynchronisedHandler(SendOfflineTransactions());
                        }

                        Thread.Sleep(500);
                    }
                }
            }
            else
            {
                iLogger.Log("Initialisation aborted - cannot find creme.exe");
                OnHandlerStatusChanged(HandlerStatus.NotInstalled);
            }
        }

        /// <summary>
        /// Runs the setup tool with the merchant and terminal id, but only once iConnectedOnGprs is
        /// true; until then it blocks without checking for shutdown.
        /// </summary>
        private void SetupEmboss()
        {
            // Wait for GPRS connectivity before running the setup tool
            while (!iConnectedOnGprs)
                Thread.Sleep(1000);

            Process cpsInstall;
            string args;
            // Reading the configuration and clearing iConfigChanged under one lock means any
            // change made after this point is still seen by InitialiseThreadFunc.
            lock (iConfigLock)
            {
                args = string.Format("-cp \\Intel\\YESEFT -DYESPAY_HOME=\\Intel\\YESEFT EVTSetup {0} {1}", iConfig.Merchant, iConfig.TerminalId);
                cpsInstall = Process.Start(KCremeExe, KCremeArgs + args);
                iConfigChanged = false;
            }

            // Waits outside the lock so configuration changes are not blocked while the tool runs.
            cpsInstall.WaitForExit();
        }

        /// <summary>
        /// Writes the serial port into terminal.properties, starts the process, and counts it as
        /// started if it is still running five seconds later.
        /// </summary>
        private bool StartYesPay()
        {
            // Normalises the port name to end in a colon, e.g. "COM1" becomes "COM1:" and "COM1:"
            // is left as is.
            string portName = iPort.EndsWith(":") ? iPort : iPort + ":";
            if (!UpdateYesPayProperty("terminal.properties", "smartCardReader.port", portName))
                return false;

            string yesPayArgs = @"-cp \Intel\creme\lib\javaxcomm.zip;\Intel\yeseft\jvt.jar;";
            yesPayArgs += @"\Intel\yeseft\yespay-cps.jar -DYESPAY_HOME=\Intel\YESEFT ";
            yesPayArgs += @"-Djavax.net.ssl.trustStore=\Intel\YESEFT\properties\truststore ";
            yesPayArgs += @"-Djava.protocol.handler.pkgs=com.sun.net.ssl.internal.www.protocol ";
            yesPayArgs += @"-Djavax.net.ssl.trustStoreType=JKS -Djavax.net.ssl.trustStorePassword=TRUSTSTORE_PASSWORD ";
            yesPayArgs += @"yes.yeseft.server.pos.POSServer";

            Process yesPayProcess = Process.Start(KCremeExe, KCremeArgs + yesPayArgs);
            if (yesPayProcess != null)
            {
                Thread.Sleep(5000);
                return !yesPayProcess.HasExited;
            }
            return false;
        }

        /// <summary>
        /// Rewrites every line whose key equals aProperty as "aProperty=aValue", appends the line
        /// if the key is missing, and writes the file only when the value differs. For example,
        /// "smartCardReader.port = COM2:" with aValue "COM1:" gives propVal "COM2:", so the file is
        /// rewritten. Any exception, such as a missing file, is logged and gives false.
        /// </summary>
        private bool UpdateYesPayProperty(string aFilename, string aProperty, string aValue)
        {
            string filePath = @"\Intel\YESEFT\properties\" + aFilename;
            string propVal = null;
            StringBuilder contents = new StringBuilder();

            try
            {
                // Read current value to check whether the file needs updating
                using (FileStream file = File.OpenRead(filePath))
                using (TextReader reader = new StreamReader(file, Encoding.ASCII))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int equalPos = line.IndexOf('=');
                        // equalPos > 0 skips lines with no '=' or an empty key; when the key
                        // occurs more than once, propVal ends up holding the last value.
                        if (equalPos > 0 && line.Substring(0, equalPos).Trim() == aProperty)
                        {
                            propVal = line.Substring(equalPos + 1).Trim();
                            line = aProperty + "=" + aValue;
                        }
                        contents.Append(line).Append(Environment.NewLine);
                    }
                }

                // An unchanged value leaves the file alone and still returns true.
                if (propVal != aValue)
                {
                    if (propVal == null)
                        contents.Append(aProperty + "=" + aValue).Append(Environment.NewLine);
                    using (FileStream file = File.Open(filePath, FileMode.Create))
                    using (TextWriter writer = new StreamWriter(file, Encoding.ASCII))
                    {
                        writer.Write(contents.ToString());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                iLogger.Log("Failed to update {0} property in {1}: {2}", aProperty, aFilename, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns at once if the configuration is valid; otherwise it waits for any configuration
        /// change or shutdown, without checking validity again.
        /// </summary>
        private void WaitForValidConfig()
        {
            lock (iConfigLock)
            {
                if (iConfig.Valid)
                    return;
            }

            while (!iConfigChanged && !iShutDown)
                Thread.Sleep(500);
        }

        private string MakeRequest()
        {
            // Amount not localised - we have to use '.' as decimal delimiter regardless
            string amount = Locale.Current.InsertDecimalPoint(
                                iFare, Locale.Current.MoneyDecimalPlaceCount, false);

            // For example, iTransactionId 7 and iReference "ABC" give "0007-ABC"; the counter then
            // moves to 8.
            string reference = string.Format("{0:D4}-{1}", iTransactionId++, iReference);

            // Key-numbered lines end with key 99, which is the same key YesPayResponse treats as
            // the end of a message.
            return string.Format("1={0}\n2=0\n3={1}\n\n99=0\n", reference, amount);
        }

        /// <summary>
        /// Failures are only logged, so a receipt that cannot be deleted may be printed again by
        /// the poll loop.
        /// </summary>
        private void DeleteOldReceipt(String aReceiptPath)
        {
            try
            {
                File.Delete(aReceiptPath);
            }
            catch (Exception ex)
            {
                iLogger.Log("Error deleting receipt: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a dashed rule followed by amount, surcharge and total lines; the text is built
        /// outside the lock and only the assignment is locked.
        /// </summary>
        private void FormatAmountBreakdown()
        {
            string amountBreakdown = new string('-', KReceiptLineLength) + "\n";

            string amountLine = FormatBreakdownItem("CreditCardScreen.Amount", iTransaction.Fare);
            string surchargeLine = FormatBreakdownItem("ExternalCreditCard.Surcharge", iTransaction.Surcharge);
            string subTotalLine = FormatBreakdownItem("ExternalCreditCard.Total", iTransaction.Subtotal);

            lock (iReceiptBreakdownLock)
                iReceiptBreakdown = amountBreakdown+amountLine+surchargeLine+subTotalLine;
        }

        /// <summary>
        /// Pads between the translated label and the amount so the line fills KReceiptLineLength.
        /// For example, "Total:" (6 characters) and "12.50" (5) get 10 spaces, making 21. When the
        /// two together reach 21 or more, one space is used and the line runs past the width.
        /// </summary>
        private string FormatBreakdownItem(string aName,  uint aValue)    
        {
            string name =  Locale.Current.Translations[aName] + ":";
            string value = Locale.Current.InsertDecimalPoint(aValue.ToString(), Locale.Current.MoneyDecimalPlaceCount, false);
            int n = KReceiptLineLength - name.Length - value.Length;
            if (n<1)
                n=1;
            return name + new string(' ', n) + value + "\n";
        }

        /// <summary>
        /// Returns true only when non-empty text was printed; a missing file, an empty file or a
        /// read failure returns false, leaving the flag set for a retry.
        /// </summary>
        private bool PrintReceiptFile(String aReceiptPath, bool aCustomerReceipt)
        {
            if (File.Exists(aReceiptPath))
            {
                string receipt = string.Empty;
                iLogger.Log("Reading receipt {0}", aReceiptPath);
                try
                {
                    using (StreamReader receiptFile = new StreamReader(aReceiptPath))
                    {
                        string line;
                        while ((line = receiptFile.ReadLine()) != null)
                        {
                            iLogger.Log(line);
                            // Lines read before an exception are kept, so that text is still
                            // printed.
                            receipt += PostProcessReceiptline(line);
                            receipt += '\n';
                        }
                    }
                }
                catch (Exception ex)
                {
                    iLogger.Log("Error reading receipt: " + ex.Message);
                }

                if (receipt.Length > 0)
                {
                    PrintReceipt(aCustomerReceipt, receipt);
                    return true;
                }
            }
            return false;
        }

        private void PrintDummyReceipt(string aTitle, bool aCustomerReceipt, int aTransactionId)
        {
            const int KReceiptNoOffset = 456;
            const int KReceiptNoModulo = 1000;

            string receipt = "SPECIMEN " + aTitle + "\n";
            string amount = Locale.Current.InsertDecimalPoint(iFare.ToString(),
                                Locale.Current.MoneyDecimalPlaceCount, false);

            receipt += Locale.Current.ToDateTimeString(iTransaction.Time.ToLocalTime()) + "\n";
            // For example, aTransactionId 1 gives (1 + 456) % 1000 = 457; the result always lies
            // between 0 and 999.
            receipt += string.Format("RECEIPT NO.:{0}\n", (aTransactionId+KReceiptNoOffset)%KReceiptNoModulo);
            receipt += string.Format("TXN REF.:{0:D4}-{1}\n", aTransactionId, iReference);
            receipt += "XXXXXXXXXXXX1234\n";
            receipt += "SALE        GBP " + amount + "\n";
            receipt += "TOTAL       GBP " + amount + "\n";

            PrintReceipt(aCustomerReceipt, receipt);
        }

        /// <summary>
        /// Every printed receipt, real or specimen, ends with the current amount breakdown; the
        /// logo goes on customer receipts only.
        /// </summary>
        private void PrintReceipt(bool aCustomerReceipt, string aText)
        {
            string titleLabel =  aCustomerReceipt ? "PrintJob.CustomerReceipt" : "PrintJob.MerchantReceipt";
            PrintJob printInfo = new PrintJob(titleLabel);

            if (aCustomerReceipt && iReceiptLogo != null)
                printInfo.Append(iReceiptLogo);

            lock (iReceiptBreakdownLock)
                aText += iReceiptBreakdown;

            printInfo.Append(aText);
            OnReceiptAvailable(printInfo);
        }

        /// <summary>
        /// Adds a space after "GBP" on SALE or TOTAL lines when a '.' follows it and no space does.
        /// For example, "TOTAL   GBP12.50" becomes "TOTAL   GBP 12.50", while "SALE GBP 12.50" is
        /// unchanged.
        /// </summary>
        private string PostProcessReceiptline(string aLine)
        {
            // Insert a space between the currency code and the amount where there is none
            if(aLine.StartsWith("SALE") || aLine.StartsWith("TOTAL"))
            {
                int gbpPos = aLine.IndexOf("GBP");
                if (gbpPos > 0 && aLine.IndexOf('.', gbpPos) > 0 && aLine.IndexOf(' ', gbpPos) < 0)
                {
                    gbpPos += "GBP".Length;
                    return aLine.Substring(0, gbpPos) + " " + aLine.Substring(gbpPos);
                }
            }
            return aLine;
        }

        /// <summary>
        /// Returns the log only when it exists and is larger than KEmptyTransactionLogMaxLength
        /// bytes, otherwise null.
        /// </summary>
        private FileInfo GetTransactionLogFileInfo()
        {
            // YesPay CPS doesn't delete the transaction log file when it is uploaded,
            // so a small file is treated as holding no transactions
            if (File.Exists(KTransactionLogPath))
            {
                FileInfo xmlFile = new FileInfo(KTransactionLogPath);
                if (xmlFile.Length > KEmptyTransactionLogMaxLength)
                    return xmlFile;
            }
            return null;
        }

        /// <summary>
        /// Offline transactions are pending only when uploads are enabled, KUploadTxt exists and
        /// the log holds transactions.
        /// </summary>
        private void CheckOfflineTransactions()
        {
            // Upload.txt helper file is non-standard but supplied for us to append
            // necessary arguments to CPS's HttpPost utility to connect over GPRS
            iOfflineTransactionsPending = iUploadEnabled &&
                                          File.Exists(KUploadTxt) &&
                                          GetTransactionLogFileInfo() != null;
        }

        /// <summary>
        /// Every 10 s it runs the command from KUploadTxt once GPRS is up, waits for it to exit,
        /// then re-checks the log; the loop ends only once the log counts as empty or the upload
        /// file is gone.
        /// </summary>
        private void UploadTransactions()
        {
            while (iOfflineTransactionsPending)
            {
                Thread.Sleep(10000);

                try
                {
                    using (StreamReader upload = File.OpenText(KUploadTxt))
                    {
                        string line = upload.ReadLine();
                        // An empty file makes ReadLine return null; the resulting exception is
                        // swallowed by the empty catch and the loop tries again.
                        int spaceIdx = line.IndexOf(' ');
                        if (spaceIdx > 0)
                        {
                            // For example, the line "prog -a b" runs "prog" with arguments "-a b";
                            // a line without a space runs nothing.
                            string process = line.Substring(0, spaceIdx);
                            string args = line.Substring(spaceIdx + 1);

                            while (!iConnectedOnGprs)
                                Thread.Sleep(1000);

                            Process proc = Process.Start(process, args);
                            if (proc != null)
                            {
                                proc.WaitForExit();
                                proc.Close();
                            }
                        }
                    }
                }
                catch
                { }

                CheckOfflineTransactions();
            }
        }

        /// <summary>
        /// Returns true when there is nothing to send. It returns false when the sender is
        /// disabled, the send fails or an exception occurs; in each of those cases the log is left
        /// in place.
        /// </summary>
        private bool SendOfflineTransactions()
        {
            FileInfo xmlFile = GetTransactionLogFileInfo();
            if (xmlFile != null)
            {
                bool success = false;
                try
                {
                    if (iTransactionSender.IsEnabled())
                    {
                        byte[] save = new byte[xmlFile.Length];

                        using (FileStream xmlStream = xmlFile.OpenRead())
                            xmlStream.Read(save, 0, save.Length);

                        if (iTransactionSender.SendTransaction(save))
                        {
                            // The sent data is saved as a backup before the log is replaced with
                            // the empty template, so it is not lost if the replacement fails.
                            using (FileStream bakStream = File.Open(KTransactionBackupPath, FileMode.Create))
                                bakStream.Write(save, 0, save.Length);

                            File.Delete(KTransactionLogPath);
                            File.Copy(KEmptyTransactionLogPath, KTransactionLogPath);
                            success = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    iLogger.Log("DoSendOfflineTransactions error: " + ex.Message);
                }
                return success;
            }
            return true; // Nothing to send
        }
    }

    /// <summary>
    /// Wraps one TCP connection to localhost, turning incoming text into complete YesPayResponse
    /// objects. Connected stays true until Read finds the peer closed or Init never connected.
    /// </summary>
    internal class YesPayClient : IDisposable
    {
        private const int BufferLen = 512;

        private DebugLogger iLogger;
        private TcpClient iClient;
        private NetworkStream iStream;
        private string iLines = string.Empty;
        private YesPayResponse iResponse = new YesPayResponse();
        private byte[] iBuffer = new byte[BufferLen];

        public YesPayClient(DebugLogger aLogger)
        {
            iLogger = aLogger;
        }

        public bool Connected
        {
            get { return iStream != null; }
        }

        /// <summary>
        /// Any connection error is only logged, and the result is whether a stream was obtained.
        /// </summary>
        public bool Init(int aPort)
        {
            try
            {
                iLogger.Log("Connecting to TCP port {0}", aPort);
                iClient = new TcpClient("localhost", aPort);
                iStream = iClient.GetStream();
            }
            catch (Exception ex)
            {
                iLogger.Log("Init failed: {0}", ex.Message);
            }
            return iStream != null;
        }

        public bool Send(string aRequest)
        {
            try
            {
                if (iStream != null)
                {
                    iLogger.Log("Sending request {0}", aRequest.Replace("\n", " "));
                    byte[] msg = System.Text.Encoding.ASCII.GetBytes(aRequest);
                    iStream.Write(msg, 0, msg.Length);
                    return true;
                }
            }
            catch (Exception ex)
            {
                iLogger.Log("Send failed: {0}", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Never blocks. It reads at most one 512-byte buffer, and only if data is waiting; it then
        /// parses every complete line and returns a response once a line with key 99 arrives.
        /// Partial lines and lines after the end marker stay in iLines for the next call.
        /// </summary>
        public YesPayResponse Read()
        {
            try
            {
                if (iStream != null && iStream.DataAvailable)
                {
                    int count = iStream.Read(iBuffer, 0, iBuffer.Length);
                    iLogger.Log("Read {0} bytes", count);
                    iLines += System.Text.Encoding.ASCII.GetString(iBuffer, 0, count);
                }
                else if (iStream != null && iClient.Client.Poll(0, SelectMode.SelectRead) && iClient.Available == 0)
                {
                    iLogger.Log("Connection closed");
                    iStream.Close();
                    iStream = null;
                }

                int endline = iLines.IndexOf('\n');
                while (endline >= 0)
                {
                    string line = iLines.Substring(0, endline);
                    iLines = iLines.Substring(endline + 1);
                    iLogger.Log("Received line '{0}'", line);

                    // A line that makes ParseLine throw has already been removed from iLines, so
                    // it is skipped rather than retried.
                    if (iResponse.ParseLine(line))
                    {
                        YesPayResponse response = iResponse;
                        // Starts a fresh response so fields from one message never carry into the
                        // next.
                        iResponse = new YesPayResponse();
                        return response;
                    }

                    endline = iLines.IndexOf('\n');
                }
            }
            catch (Exception ex)
            {
                iLogger.Log("Read failed: {0}", ex.Message);
            }
            return null;
        }

        public void Dispose()
        {
            if (iStream != null)
                iStream.Close();

            if (iClient != null)
                iClient.Close();
        }
    }

    /// <summary>
    /// Collects the fields of one message from key=value lines, where the key constants name the
    /// numeric keys and the K-prefixed result codes give the value of key 3.
    /// </summary>
    internal class YesPayResponse
    {
        private const int KProgressMessage = 1;
        private const int KTransactionResult = 3;
        private const int KPrimaryAccountNumber = 5;
        private const int KGatewayTransactionReference = 28;
        private const int KReceiptNumber = 36;
        private const int KGratuityAmount = 40;
        private const int KEndOfMessage = 99;

        private const int KApprovedOnline = 1;
        private const int KApprovedOffline = 2;
        private const int KApprovedManual = 3;
        private const int KDeclinedOffline = 5;
        
        int iResult;
        string iReceiptNumber = string.Empty;
        string iProgressMessage = string.Empty;
        string iPartialPan = string.Empty;
        string iGatewayRef =string.Empty;      

        public YesPayResponse()
        {
        }

        /// <summary>
        /// Codes 1, 2 and 3 map to Authorised and 5 to OfflineNotAuthorised; any other code,
        /// including 0 when key 3 never arrived, maps to NotAuthorised.
        /// </summary>
        public ExternalCardHandler.CardStatus TransactionResult
        {
            get
            {
                switch (iResult)
                {
                    case KApprovedOnline:
                    case KApprovedOffline:
                    case KApprovedManual:
                        return ExternalCardHandler.CardStatus.Authorised;
                    case KDeclinedOffline:
                        return ExternalCardHandler.CardStatus.OfflineNotAuthorised;
                    default:
                        return ExternalCardHandler.CardStatus.NotAuthorised;
                }
            }
        }

        public string ProgressMessage
        {
            get { return iProgressMessage; }
        }

        public string ReceiptNumber
        {
            get { return iReceiptNumber; }
        }

        public string PartialPan
        {
            get { return iPartialPan; }
        }

        public string GatewayRef
        {
            get { return iGatewayRef; }
        }

        public bool ParseLine(string aLine)
        {
            bool finalLine = false;
            // Only parts[1] is used, so a value containing '=' is cut at it; lines without '=' are
            // ignored.
            string[] parts = aLine.Split('=');
            if (parts.Length >= 2)
            {
                // A non-numeric key makes int.Parse throw, which YesPayClient.Read catches and
                // logs; unknown numeric keys are ignored.
                switch (int.Parse(parts[0]))
                {
                    case KProgressMessage:
                        iProgressMessage = parts[1]; break;

                    case KTransactionResult:
                        iResult = int.Parse(parts[1]); break;

                    case KPrimaryAccountNumber:
                    {
                        string pan = parts[1];
                        int len = pan.Length;
                        // Keeps only the last four characters, e.g. "123456" becomes "3456";
                        // values of four characters or fewer are kept whole.
                        iPartialPan = (len > 4) ? pan.Substring(len-4) : pan;
                        break;
                    }
                    case KGatewayTransactionReference:
                    {
                        string gatewayRef = parts[1];
                        // Drops a leading "PGTR", e.g. "PGTR789" becomes "789".
                        iGatewayRef = gatewayRef.StartsWith("PGTR") ? gatewayRef.Substring(4) : gatewayRef;
                        break;
                    }
                    case KReceiptNumber:
                        iReceiptNumber = parts[1]; break;

                    case KEndOfMessage:
                        finalLine = true; break;
                }
            }
            return finalLine;
        }
    }
}
