/*
 * Runs a window that receives short text messages from paired Bluetooth devices over a serial-port
 * listener and writes each one to a text file chosen by three toggle buttons. At startup
 * CheckBTStatus checks the radio and caches paired device names in LocalSettings.
 * VerifyTradingTerminal then shows only the toggles whose target folders exist and restores or
 * picks the output path, and StartBluetoothServer loops forever accepting one client at a time.
 * The chosen path is shared through the KEY_CURRENT_PATH setting and the filePathToWrite field,
 * which the toggle handlers and HandleClientAsync use. A separate button fetches a JSON manifest
 * of download links and copies each linked file into the matching folders, and failures are
 * reported as app notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Devices.Bluetooth;
using Windows.Storage;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;


namespace VelneLix
{
  
    public sealed partial class MainWindow : Window
    {

        /// <summary>
        /// Settings key under which the selected output path is kept across launches; the toggle
        /// handlers write it and VerifyTradingTerminal reads it back at startup.
        /// </summary>
        private String KEY_CURRENT_PATH = "propery_key_current_path";
#pragma warning disable IDE1006
        /// <summary>
        /// Every path in these fields passes Environment.UserName first, but GetFolderPath returns
        /// a rooted path, so Path.Combine discards the user name and each result starts at the
        /// special folder itself.
        /// </summary>
        string metaDirectory = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetaQuotes", "Terminal", "Common", "Files");
        string cTraderDirectory = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "cAlgo", "Data", "cBots", "MagicKey");
        string mt4Path = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetaQuotes", "Terminal", "Common", "Files", "MKMT4.txt");
        string mt5Path = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetaQuotes", "Terminal", "Common", "Files", "MKMT5.txt");
        string ctrPath = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "cAlgo", "Data", "cBots", "JalreNor", "MKCTR.txt");
        /// <summary>
        /// Path that HandleClientAsync writes to; it stays null until a toggle is pressed or
        /// VerifyTradingTerminal copies the stored setting into it.
        /// </summary>
        string? filePathToWrite = null;
        /// <summary>
        /// Name of the last connected client; each accepted client is compared against it so the
        /// device label is rewritten only when a different name connects, and the first connection
        /// updates the label unless its name equals this initial value.
        /// </summary>
        private String remoteMachineName = "xyz";
        /// <summary>
        /// Created on the first StartBluetoothServer call and then kept, so later calls reuse the
        /// same listener instead of starting another.
        /// </summary>
        private BluetoothListener btListener;
        /// <summary>
        /// Read once when the type initializes; the ROBOTS_URL environment variable, when set,
        /// replaces the built-in default.
        /// </summary>
        private static readonly string RobotsJsonUrl = Environment.GetEnvironmentVariable("ROBOTS_URL") ?? "https://downloads.example/apps/robots/robots.json";
        /// <summary>
        /// Starts false, so the first press on showHideMessageRow shows the message row and the
        /// next one collapses it.
        /// </summary>
        private bool isMessageRowShown = false;


        public MainWindow()
        {
            this.InitializeComponent();

            this.AppWindow.Resize(new Windows.Graphics.SizeInt32 { Width = 550, Height = 420 });
            this.AppWindow.Title = "VelneLix";

            // The icon is resolved against the executable's base directory, so the Assets folder
            // must sit next to the binaries.
            string exePath = AppDomain.CurrentDomain.BaseDirectory;

            string combinedPath = Path.Combine(exePath, "Assets", "toolbar_logo.ico");
            this.AppWindow.SetIcon(combinedPath);


            toggleButtonCtrader.IsEnabled = true;
            toggleButtonMt4.IsEnabled = true;
            toggleButtonMt5.IsEnabled = true;


            // Handlers are attached to Click, so they run on every press whatever the toggle's
            // checked state.
            toggleButtonMt5.Click += ToggleButtonMt5_Checked;
            toggleButtonMt4.Click += ToggleButtonMt4_Checked;
            toggleButtonCtrader.Click += ToggleButtonCtrader_Checked;


            buttonDownloadRobots.Click += CheckUpdateClicked;

            btnRefresh.Click += OnRefreshClick;


            showHideMessageRow.PointerPressed += ShowHideMessageRow;

            // Starts the async setup without awaiting it; the constructor returns before the
            // Bluetooth and folder checks finish, and those checks may still exit the app.
            CheckBTStatus();
        }

        private void ShowHideMessageRow(object sender, PointerRoutedEventArgs e)
        {
            isMessageRowShown = !isMessageRowShown;

            if (isMessageRowShown)
                messageRow.Visibility = Visibility.Visible;
            else
                messageRow.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Gates the app on a working Bluetooth radio: no adapter, a radio that is not On, or any
        /// exception during the checks all raise a notification and exit the app.
        /// </summary>
        private async void CheckBTStatus()
        {
            try
            {
                BluetoothAdapter? bluetoothAdapter = await BluetoothAdapter.GetDefaultAsync();

                if (bluetoothAdapter != null)
                {
                    var bluetoothRadio = await bluetoothAdapter.GetRadioAsync();
                    if (bluetoothRadio != null && bluetoothRadio.State == Windows.Devices.Radios.RadioState.On)
                    {
                        // Paired device names are cached in LocalSettings keyed by
                        // DeviceAddress.ToString(), so StartBluetoothServer can later show a
                        // friendly name for a connecting client; the client is needed only for
                        // this lookup and is closed straight away.
                        var btClient = new BluetoothClient();
                        List<BluetoothDeviceInfo> pairedDevices = btClient.PairedDevices.ToList();
                        btClient.Close();
                        foreach (BluetoothDeviceInfo deviceInfo in pairedDevices)
                        {
                            string deviceAddress = deviceInfo.DeviceAddress.ToString();
                            ApplicationData.Current.LocalSettings.Values[deviceAddress] = deviceInfo.DeviceName;
                        }

                        // Folder detection runs before the listener starts, so the output path is
                        // resolved before the first message can arrive; StartBluetoothServer is
                        // not awaited, so this method finishes while its loop keeps running.
                        VerifyTradingTerminal();
                        StartBluetoothServer();
                    }
                    else
                    {
                        sendNotification("Bluetooth is OFF, Please Switch ON Bluetooth");
                        Application.Current.Exit();
                    }
                }
                else
                {
                    sendNotification("This System Does not have Bluetooth, Please Insert Bluetooth Adapter");
                    Application.Current.Exit();
                }
            }
            catch (Exception ex)
            {
                sendNotification(ex.Message + "This System Does not have Bluetooth, Please Insert Bluetooth Adapter");
                Application.Current.Exit();
            }
        }

        /// <summary>
        /// Relaunches the app through the Windows App SDK lifecycle API, which reruns the whole
        /// startup sequence and so rescans paired devices and target folders.
        /// </summary>
        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            AppInstance.Restart("Refresh clicked");
        }

        /// <summary>
        /// Selects ctrPath as the output: shows only its icon, stores it under KEY_CURRENT_PATH,
        /// points filePathToWrite at it and copies the path to the clipboard; the Mt4 and Mt5
        /// handlers below do the same for their own paths.
        /// </summary>
        private void ToggleButtonCtrader_Checked(object sender, RoutedEventArgs e)
        {
            symbolIconMt5.Visibility = Visibility.Collapsed;
            symbolIconMt4.Visibility = Visibility.Collapsed;
            symbolIconCtr.Visibility = Visibility.Visible;

            ApplicationData.Current.LocalSettings.Values[KEY_CURRENT_PATH] = ctrPath;
            filePathToWrite = ctrPath;

            DataPackage package = new ();
            package.SetText(ctrPath); 
            Clipboard.SetContent(package);

        }

        private void ToggleButtonMt4_Checked(object sender, RoutedEventArgs e)
        {
            symbolIconMt5.Visibility = Visibility.Collapsed;
            symbolIconMt4.Visibility = Visibility.Visible;
            symbolIconCtr.Visibility = Visibility.Collapsed;

            ApplicationData.Current.LocalSettings.Values[KEY_CURRENT_PATH] = mt4Path;
            filePathToWrite = mt4Path;

            DataPackage package = new ();
            package.SetText(mt4Path);
            Clipboard.SetContent(package);

        }

        private void ToggleButtonMt5_Checked(object sender, RoutedEventArgs e)
        {
            symbolIconMt5.Visibility = Visibility.Visible;
            symbolIconMt4.Visibility = Visibility.Collapsed;
            symbolIconCtr.Visibility = Visibility.Collapsed;

            ApplicationData.Current.LocalSettings.Values[KEY_CURRENT_PATH] = mt5Path;
            filePathToWrite = mt5Path;

            DataPackage package = new ();
            package.SetText(mt5Path); 
            Clipboard.SetContent(package);

        }


        /// <summary>
        /// The returned task is not awaited; CheckBotUpdate catches its own exceptions, so the
        /// handler returns at once and completion is reported by notification.
        /// </summary>
        private void CheckUpdateClicked(object sender, RoutedEventArgs e)
        {
            sendNotification("Robots Download Started");
            CheckBotUpdate();

        }


        /// <summary>
        /// Shows a toggle only when its folders exist, exits when none do, then settles the output
        /// path. toggleButtonCtrader needs both the cBots folder and the Sources/Robots folder,
        /// while the MQL4 and MQL5 toggles each need at least one Experts folder from
        /// FindExpertsDirectories.
        /// </summary>
        private void VerifyTradingTerminal()
        {
            bool isMt4Available = false;
            bool isMt5Available = false;
            bool isCtraderAvailable = false;

            string cBotsPath = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "cAlgo", "Data", "cBots");
            string offlineDirPath = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "cAlgo", "Sources", "Robots");
            bool isCtraderPresent = Directory.Exists(cBotsPath);
            bool isOfflineDirPresent = Directory.Exists(offlineDirPath);

            if (isCtraderPresent && isOfflineDirPresent)
            {
                toggleButtonCtrader.Visibility = Visibility.Visible;
                isCtraderAvailable = true;
            }
            else
            {
                toggleButtonCtrader.Visibility = Visibility.Collapsed;

            }

            // Each subfolder of this directory is searched on its own, so several installs can
            // each contribute an Experts folder.
            string baseDir = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetaQuotes", "Terminal");
            List<string> mql4ExpertsPaths = FindExpertsDirectories(baseDir, "MQL4");

            if (mql4ExpertsPaths.Count > 0)
            {
                toggleButtonMt4.Visibility = Visibility.Visible;
                isMt4Available = true;
            }
            else
            {
                toggleButtonMt4.Visibility = Visibility.Collapsed;

            }

            List<string> mql5ExpertsPaths = FindExpertsDirectories(baseDir, "MQL5");

            if (mql5ExpertsPaths.Count > 0)
            {
                toggleButtonMt5.Visibility = Visibility.Visible;
                isMt5Available = true;
            }
            else
            {
                toggleButtonMt5.Visibility = Visibility.Collapsed;

            }

            if (!isMt4Available && !isMt5Available && !isCtraderAvailable)
            {
                sendNotification("MT5, MT4 and cTrader none of them installed in this system");
                Application.Current.Exit();

            }

            // A stored choice takes priority over detection; the as cast yields null when the key
            // was never written.
            String? currentPath = ApplicationData.Current.LocalSettings.Values[KEY_CURRENT_PATH] as string;


            // With no stored choice the three checks run in order and later ones overwrite earlier
            // ones, so mt5Path beats mt4Path, which beats ctrPath. Example: with only the MQL4 and
            // ctr folders present, the first branch stores ctrPath, then the second replaces it
            // with mt4Path and shows the MT4 icon.
            if (currentPath == null)
            {
                if (isCtraderAvailable)
                {
                    ApplicationData.Current.LocalSettings.Values[KEY_CURRENT_PATH] = ctrPath;

                    symbolIconMt5.Visibility = Visibility.Collapsed;
                    symbolIconMt4.Visibility = Visibility.Collapsed;
                    symbolIconCtr.Visibility = Visibility.Visible;
                }

                if (isMt4Available)
                {
                    ApplicationData.Current.LocalSettings.Values[KEY_CURRENT_PATH] = mt4Path;

                    symbolIconMt5.Visibility = Visibility.Collapsed;
                    symbolIconMt4.Visibility = Visibility.Visible;
                    symbolIconCtr.Visibility = Visibility.Collapsed;
                }

                if (isMt5Available)
                {
                    ApplicationData.Current.LocalSettings.Values[KEY_CURRENT_PATH] = mt5Path;

                    symbolIconMt5.Visibility = Visibility.Visible;
                    symbolIconMt4.Visibility = Visibility.Collapsed;
                    symbolIconCtr.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Only the icons are restored here; a stored value matching none of the three
                // paths leaves the icons unchanged.
                if (currentPath == ctrPath)
                {
                    symbolIconMt5.Visibility = Visibility.Collapsed;
                    symbolIconMt4.Visibility = Visibility.Collapsed;
                    symbolIconCtr.Visibility = Visibility.Visible;

                }

                if (currentPath == mt4Path)
                {
                    symbolIconMt5.Visibility = Visibility.Collapsed;
                    symbolIconMt4.Visibility = Visibility.Visible;
                    symbolIconCtr.Visibility = Visibility.Collapsed;

                }
                if (currentPath == mt5Path)
                {
                    symbolIconMt5.Visibility = Visibility.Visible;
                    symbolIconMt4.Visibility = Visibility.Collapsed;
                    symbolIconCtr.Visibility = Visibility.Collapsed;

                }


            }



            // Read back from settings so both branches end with the same value in filePathToWrite.
            filePathToWrite = ApplicationData.Current.LocalSettings.Values[KEY_CURRENT_PATH] as string;



        }

        /// <summary>
        /// Accept loop: each blocking AcceptBluetoothClient call runs on a thread-pool thread,
        /// while the awaits resume on the calling UI context so the labels can be set directly.
        /// Clients are served one at a time because the loop awaits HandleClientAsync before
        /// accepting the next.
        /// </summary>
        private async Task StartBluetoothServer()
        {
            if (btListener == null)
            {
                // SerialPort selects the standard serial-port service class, so clients must
                // connect to that service to reach this listener.
                btListener = new BluetoothListener(BluetoothService.SerialPort);
                btListener.Start();
            }

            while (true)
            {
                try
                {
                    var client = await Task.Run(() => btListener.AcceptBluetoothClient());
                    if (client != null && client.Connected)
                    {
                        if (remoteMachineName != client.RemoteMachineName)
                        {
                            remoteMachineName = client.RemoteMachineName;
                            String actualAddress = client.RemoteMachineName;
                            // Strips separators so the name can match the address keys cached by
                            // CheckBTStatus, e.g. "00:11:22:33:44:55" becomes "001122334455"; with
                            // no cached match the raw name is shown instead.
                            String deviceAddress = actualAddress.Replace(":", "").Replace("(", "").Replace(")", "");
                            String? storedName = ApplicationData.Current.LocalSettings.Values[deviceAddress] as string;
                            if (string.IsNullOrEmpty(storedName))
                                deviceName.Text = actualAddress + " - Connected";
                            else
                                deviceName.Text = storedName + " - Connected";
                            
                            
                        }
                        await HandleClientAsync(client);
                    }
                   
                }
                catch (Exception ex)
                {
                    // Any failure is reported, and the loop waits one second before accepting
                    // again, so a repeating error cannot spin the loop or stack up notifications
                    // back to back.
                    sendExceptionNotification("Exception Line 381 - " + ex.Message);
                    await Task.Delay(1000);
                }
            }
        }




        /// <summary>
        /// Serves one connection: a single read of at most 1024 bytes is taken as the whole
        /// message, and the finally block closes the client whatever happens, so only what the
        /// first read returns is ever used.
        /// </summary>
        private async Task HandleClientAsync(BluetoothClient client)
        {
            try
            {
                 using (var stream = client.GetStream())
                 {
                    byte[] buffer = new byte[1024];
                    int bytesRead = await stream.ReadAsync(buffer);
                    // Only the first bytesRead bytes are decoded; a read of 0 bytes gives an empty
                    // string, which skips both the display and the file write.
                    string receivedText = Encoding.UTF8.GetString(buffer, 0, bytesRead);

                    // The file is recreated for each message because StreamWriter(path)
                    // overwrites, so it holds only the latest message followed by a line break; a
                    // null filePathToWrite makes the constructor throw, which the catch reports.
                    if (!string.IsNullOrEmpty(receivedText))
                    {
                        // The label drops commas, spaces and periods, e.g. "1,250.5 A" shows as
                        // "12505A", while the file receives the unmodified text.
                        lastMessage.Text = receivedText.Replace(",", "").Replace(" ", "").Replace(".", "");

                        // 12-hour clock with milliseconds, e.g. "03 : 07 : 09 : 045 PM".
                        messageTime.Text = DateTime.Now.ToString(@"hh : mm : ss : fff tt");

                        // Create a StreamWriter to write to the file
                        using (StreamWriter writer = new StreamWriter(filePathToWrite))
                        {
                            // Write the string contents to the file
                            writer.WriteLine(receivedText);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                sendExceptionNotification(ex.GetType().ToString() + " Exception Line 407 - " + ex.Message);
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// An async void wrapper that starts the accept loop from synchronous code; nothing can
        /// await it, so an exception escaping the loop is raised on the UI context instead of being
        /// returned.
        /// </summary>
        private async void StartServer()
        {
            await StartBluetoothServer();
        }


        /// <summary>
        /// Fetches the manifest, reads the path_mt4, path_mt5 and path_ctr string properties as
        /// links, then downloads the ctr, MT4 and MT5 files one after another. A failed request, a
        /// non-success status, bad JSON or a missing property throws and is reported instead of the
        /// success notification. The three download methods catch their own errors, so the success
        /// notification can still appear after one of them failed.
        /// </summary>
        public async Task CheckBotUpdate()
        {
            try
            {
                using HttpClient client = new();

                HttpResponseMessage response = await client.GetAsync(RobotsJsonUrl);
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();



                using JsonDocument jsonData = JsonDocument.Parse(content);

                string pathMT4 = jsonData.RootElement.GetProperty("path_mt4").GetString();
                string pathMT5 = jsonData.RootElement.GetProperty("path_mt5").GetString();
                string pathCT = jsonData.RootElement.GetProperty("path_ctr").GetString();


                await DownloadCTBot(pathCT);
                await DownloadMT4Bot(pathMT4);
                await DownloadMT5Bot(pathMT5);
                sendNotification("Latest Robots Downloaded");
            }
            catch (Exception ex)
            {
                sendExceptionNotification("452-Download-Robots : " + ex.Message);
            }
        }


        /// <summary>
        /// Writes the ctr file into Sources/Robots under Documents, creating the folder when
        /// missing; this is one of the two folders VerifyTradingTerminal requires before showing
        /// toggleButtonCtrader.
        /// </summary>
        private async Task DownloadCTBot(string link)
        {
            try { 
                string ctPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "cAlgo", "Sources", "Robots");
                if (!Directory.Exists(ctPath)) {
                    Directory.CreateDirectory(ctPath);
                }

                await DownloadFile(link, Path.Combine(ctPath , "JalreNor.algo"));

                Console.WriteLine("Latest cTrader Software Installed");
            }
            catch (Exception ex) {
                sendExceptionNotification(ex.ToString());
            }
            
        }

       
         /// <summary>
         /// Copies the MQL4 link into every Experts folder found, so each install gets its own
         /// copy; when none is found nothing is downloaded and only a console line is written.
         /// </summary>
         private async Task DownloadMT4Bot(string link)
           {
               try {
                        string mtPath = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetaQuotes", "Terminal");
                        List<string> mql4ExpertsPaths = FindExpertsDirectories(mtPath, "MQL4");

                        if (mql4ExpertsPaths.Count > 0)
                        {
                            foreach (string mql4ExpertsPath in mql4ExpertsPaths)
                            {
                                // The link is fetched again for each folder because DownloadFile
                                // streams a response straight to one destination.
                                await DownloadFile(link, Path.Combine(mql4ExpertsPath , "JalreNor.ex4"));
                            }
                            
                        }
                        else
                        {
                            Console.WriteLine("MQL4/Experts directories not found.");
                        }
                    } catch (Exception ex) {
                        sendExceptionNotification("Error occurred while downloading files: " + ex.Message + ".");
                        Console.WriteLine("Error occurred while downloading files: " + ex.Message + ".");
                    }
            }

        /// <summary>
        /// MQL5 counterpart of DownloadMT4Bot: the same search and per-folder download, logging to
        /// the debug output instead of the console.
        /// </summary>
        private async Task DownloadMT5Bot(string link)
        {
            try
            {
                string mtPath = Path.Combine(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetaQuotes", "Terminal");
                List<string> mql5ExpertsPaths = FindExpertsDirectories(mtPath, "MQL5");

                if (mql5ExpertsPaths.Count > 0)
                {
                           foreach (string mql5ExpertsPath in mql5ExpertsPaths)
                            {
                                await DownloadFile(link, Path.Combine(mql5ExpertsPath , "JalreNor.ex5"));
                            }
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine("MQL5/Experts directories not found.");
                        }
                }
                catch (Exception ex)
                {
                    sendExceptionNotification("Error occurred while downloading files: " + ex.Message + ".");
                    System.Diagnostics.Debug.WriteLine("Error occurred while downloading files: " + ex.Message + ".");
                }
            }
        

        /// <summary>
        /// Returns the Experts folder of each subfolder of baseDirectory. For each immediate
        /// subfolder it takes the first child whose name starts with prefix (case-sensitive) and
        /// keeps that child's Experts folder if it exists. Example: base\A1\MQL4\Experts is
        /// returned for prefix "MQL4", while base\B2 with no MQL4 child adds nothing. A missing
        /// base gives an empty list, and an I/O or access error ends the scan and returns what was
        /// collected so far.
        /// </summary>
        public static List<string> FindExpertsDirectories(string baseDirectory, string prefix)
        {
            List<string> expertsDirectories = new();

            try
            {

                if (Directory.Exists(baseDirectory))
                {
                    var subDirectories = Directory.GetDirectories(baseDirectory);
                    foreach (var dir in subDirectories)
                    {
                        var mql = Directory.GetDirectories(dir).FirstOrDefault(dir => Path.GetFileName(dir).StartsWith(prefix));
                        if (mql != null)
                        {
                            var expertDir = Path.Combine(mql, "Experts");
                            if (Directory.Exists(expertDir))
                            {
                                expertsDirectories.Add(expertDir);

                            }

                        }
                    }
                }
                else
                {
                    Console.WriteLine($"Base directory '{baseDirectory}' does not exist.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error finding {prefix}/Experts directories: {ex.Message}");
            }

            return expertsDirectories;

        }


        /// <summary>
        /// Streams the response body straight into destinationPath, truncating any existing file
        /// and locking it against other access while writing. Only HttpRequestException, which
        /// includes a non-success status from EnsureSuccessStatusCode, is handled here; file-system
        /// errors propagate to the calling download method.
        /// </summary>
        public static async Task DownloadFile(string url, string destinationPath)
        {
            using HttpClient client = new();

            try {
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                using Stream contentStream = await response.Content.ReadAsStreamAsync();
                using FileStream fileStream = new(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None);

                await contentStream.CopyToAsync(fileStream);

            }catch(HttpRequestException ex)
            {
                String msg = "Error downloading " + url + ": " + ex.Message;
               sendExceptionNotification(msg);
               Console.WriteLine(msg);

            }
        }


        /// <summary>
        /// Returns 0 when the key is missing, empty or not stored as a string; a non-numeric string
        /// makes int.Parse throw FormatException.
        /// </summary>
        private int getLocalStoredInt(String key)
        {
            String? rawValue = ApplicationData.Current.LocalSettings.Values[key] as string;
            if (!string.IsNullOrEmpty(rawValue))
            {
                return int.Parse(rawValue);
            }else return 0;
        
        
        }

        /// <summary>
        /// Shows a Windows App SDK notification whose only content is the message text.
        /// </summary>
        private void sendNotification(String message) {

            var builder = new AppNotificationBuilder()
               .AddText(message);
            var notificationManager = AppNotificationManager.Default;
            notificationManager.Show(builder.BuildNotification());

        }

        /// <summary>
        /// Static so static helpers such as DownloadFile can report errors; prefixes the text with
        /// "Exception : " to set it apart from ordinary notifications.
        /// </summary>
        private static  void sendExceptionNotification(String message)
        {

            var builder = new AppNotificationBuilder()
              .AddText("Exception : " + message);
            var notificationManager = AppNotificationManager.Default;
            notificationManager.Show(builder.BuildNotification());

        }
    }
}
