/*
 * Polls a scale for its weight on a background worker and shows the result through the bound
 * aff_Poids property, over a serial port or a TCP socket depending on a setup flag. Each poll
 * sends the manufacturer's weight command. The replies come back through Receive (the serial
 * event) or through ReceiveHttp, which the socket loop calls right after reading. Both clean the
 * reply with fonctions and publish it with MiseAJourPoids. Tare, zero and configuration set
 * OnSetWeight, so weight requests stop and the next reply counts as the command's answer. The
 * serial path also closes the _busy gate, which Receive or a 2 s timeout reopens.
 */
using bririZa.classes;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using WindowsInput;

namespace bririZa
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Command set of the configured scale, loaded in the constructor; while null, neither loop
        /// sends anything and the status bar shows an empty name.
        /// </summary>
        Commandes? manufacturer;
        ProcessWatcher watcher;
        /// <summary>
        /// Public setter, but only MiseAJourPoids raises PropertyChanged, so a direct assignment
        /// does not refresh the display.
        /// </summary>
        public string aff_Poids { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Used by three threads: the worker opens it and writes to it, SerialPort raises Receive
        /// on its own thread, and the tare and zero clicks write to it on the UI thread.
        /// </summary>
        SerialPort serial = new SerialPort();
        /// <summary>
        /// Created by askingHttpWeight; the HTTP tare and zero methods may replace it from the UI
        /// thread.
        /// </summary>
        Socket? sock;
        BackgroundWorker bw = new BackgroundWorker();
        /// <summary>
        /// Manual-reset gate: while it is reset, the serial polling loop waits up to 2 s in WaitOne
        /// before each poll.
        /// </summary>
        readonly ManualResetEvent _busy = new ManualResetEvent(false);
        static string licMsg = "Logiciel non enregistrer !";
        /// <summary>
        /// Starts 3 s in the future so the "---" check (lastReception &lt;= now - 2 s) first fires
        /// about 5 s after start-up when the scale has not replied.
        /// </summary>
        DateTime lastReception = DateTime.Now.AddSeconds(3); // Dernière reception de la série
        bool isRegisterMode = false;
        /// <summary>
        /// True while a tare, zero or configuration is pending; it suppresses weight requests and
        /// routes the next reply to the command branch of Receive or ReceiveHttp.
        /// </summary>
        bool OnSetWeight = false;
        /// <summary>
        /// Toggled by the unit button and passed to CleanDataWeight for every reply.
        /// </summary>
        bool DisplayCarat = false;

        /// <summary>
        /// Field initializers run before the constructor body, so these three values are read once
        /// when the window is built, ahead of the setup() call below. Changes made later in
        /// SetupWindow don't alter the mode or the address in this session.
        /// </summary>
        private bool g_useHttp = new bririZa.classes.setup("OPT_HTTP").PARAM_VALEUR1 == "OUI";
        private string g_AdrHttp = new bririZa.classes.setup("HTTP_IP").PARAM_VALEUR1;
        private string g_TcpHttp = new bririZa.classes.setup("HTTP_PORT").PARAM_VALEUR1;

        /// <summary>
        /// Used by the Copy button to bring the previously active window to the front before typing
        /// into it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int SetForegroundWindow(IntPtr hwnd);

        public MainWindow()
        {
            InitializeComponent();

            DataContext = this;

            #region Chargement des variables et position des fenêtres
            new bririZa.classes.setup();

            this.watcher = new ProcessWatcher();
            // The result gates the Zero, Tare and Copy buttons; when it is false they only show
            // licMsg.
            this.isRegisterMode = fonctions.GetAppLicence();

            fonctions.SetManufacturerCommands();
            this.manufacturer = fonctions.GetManufacturerFromBase();
            #endregion

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            fonctions.AddToLog("----------------- START -----------------", "");

            var desktopWorkingArea = SystemParameters.WorkArea;
            // Places the window at the top-right of the working area: Left = Right - Width, Top 5
            // px below its top.
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Top + 5;

            // BackGroundWorker
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            // The gate must be open before the worker starts, otherwise the first WaitOne would
            // hold polling back 2 s.
            _busy.Set();

            // The DoWork handler is chosen once, so only one of the two polling loops runs per
            // session.
            if (g_useHttp)
                bw.DoWork += new DoWorkEventHandler(askingHttpWeight);
            else
                bw.DoWork += new DoWorkEventHandler(askingWeight);

            bw.RunWorkerAsync();

            Thread.Sleep(200);
            StatutBarUpdateTexte("");
        }

        private void askingWeight(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // A tare or zero that was not sent, or got no reply within 2 s, no longer holds
                // the polls back.
                if (!_busy.WaitOne(2000))
                {
                    this.OnSetWeight = false;
                    _busy.Set();
                }

                // Definition du port à utiliser
                try
                {
                    // Read on every pass, so a port configured later is picked up; an empty name
                    // leaves the port closed and takes the 5 s wait below.
                    string col_name = fonctions.GetPortComToUse();

                    // Settings are applied only while the port is closed, since SerialPort rejects
                    // a PortName change on an open port.
                    if (col_name != "" && !this.serial.IsOpen)
                    {
                        this.serial.PortName = col_name;
                        // 9600 baud, 8 data bits, no parity, one stop bit, no handshake.
                        this.serial.BaudRate = 9600;
                        this.serial.Handshake = Handshake.None;
                        this.serial.Parity = Parity.None;
                        this.serial.DataBits = 8;
                        this.serial.StopBits = StopBits.One;
                        this.serial.Open();
                        // SerialPort raises DataReceived on a thread of its own, so Receive runs
                        // neither on this worker nor on the UI thread.
                        this.serial.DataReceived += new SerialDataReceivedEventHandler(Receive);
                    }

                    if (this.serial.IsOpen)
                    {
                        if (this.manufacturer != null)
                        {
                            string cmd = this.manufacturer.GetPoids;
                            var data = Encoding.ASCII.GetBytes(cmd);

                            // While a command is pending no weight request is sent, but the
                            // staleness check below still runs.
                            if (!OnSetWeight)
                                this.serial.Write(data, 0, data.Length);

                            // Example: last reply at 10:00:00 and now 10:00:02.5 gives 10:00:00 <=
                            // 10:00:00.5, so "---" is shown.
                            if (this.lastReception <= DateTime.Now.AddSeconds(-2))
                                this.MiseAJourPoids("---");
                        }
                    }
                    else
                    {
                        // No open port: about 5.5 s between attempts, counting the 500 ms sleep
                        // below.
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception ex)
                {
                    // Open and write failures are logged and the loop carries on; it has no exit
                    // and never checks for cancellation.
                    fonctions.AddToLog("Function askingWeight => " + ex.ToString(), "");
                }

                Thread.Sleep(500);
            }
        }

        private void askingHttpWeight(object sender, DoWorkEventArgs e)
        {
            // Each poll does one Receive into this buffer, so a reply is whatever arrived in that
            // single read, up to 2048 bytes.
            Byte[] recieved_data = new Byte[2048];
            // Parsed once, outside the loop's try; a malformed address or port ends this DoWork
            // instead of being logged.
            var ipAdd = System.Net.IPAddress.Parse(this.g_AdrHttp);
            var remoteEP = new System.Net.IPEndPoint(ipAdd, int.Parse(this.g_TcpHttp));

            sock = new Socket(ipAdd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            while (true)
            {
                try
                {
                    // Retries every 100 ms, and the staleness check inside shows "---" while the
                    // scale is unreachable.
                    while (!sock.Connected)
                    {
                        try
                        {
                            sock.Connect(remoteEP);
                        }
                        catch (Exception ex)
                        {
                            // A socket whose connection failed or dropped can't connect again: the
                            // next try uses a new one.
                            sock.Close();
                            sock = new Socket(ipAdd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        }

                        if (this.lastReception <= DateTime.Now.AddSeconds(-2))
                            this.MiseAJourPoids("---");

                        Thread.Sleep(100);
                    }

                    if (this.manufacturer != null)
                    {
                        string cmd = this.manufacturer.GetPoids;
                        var data = Encoding.ASCII.GetBytes(cmd);

                        // Socket.Receive blocks, so each poll waits for the scale's answer before
                        // going on.
                        if (!OnSetWeight)
                        {
                            sock.Send(data);
                            int bytes = sock.Receive(recieved_data);
                            string str = Encoding.ASCII.GetString(recieved_data, 0, bytes);

                            // Runs ReceiveHttp on this worker thread, unlike the serial path.
                            this.ReceiveHttp(str);
                        }
                    }
                }
                catch (Exception ex)
                {
                    fonctions.AddToLog("Function askingHttpWeight => " + ex.ToString(), "");
                }

                // The TCP path polls about once per second.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs on the UI thread from the Tare button. On return OnSetWeight stays true and the
        /// gate stays closed until Receive gets a line or the polling loop's 2 s WaitOne times out.
        /// </summary>
        private void setTareOfBalance()
        {
            this.OnSetWeight = true;
            // Blocks the polling loop at WaitOne until Receive gets the scale's reply, or for 2 s,
            // so no weight request interleaves with the command.
            this._busy.Reset();
            try
            {
                if (this.serial.IsOpen)
                {
                    if (this.manufacturer != null)
                    {
                        string cmd = this.manufacturer.SetTare;
                        var data = Encoding.ASCII.GetBytes(cmd);
                        this.serial.Write(data, 0, data.Length);

                        // Holds the UI thread for 250 ms after the write.
                        Thread.Sleep(250);
                    }
                }
                else
                {
                    // The flag and the gate stay set here; the polling loop's 2 s timeout clears
                    // them.
                    fonctions.AddToLog("Function setTareOfBalance => Port COM not open !", "");
                }
            }
            catch (Exception ex)
            {
                fonctions.AddToLog("Function setTareOfBalance => " + ex.ToString(), "");
            }
        }

        private void setHttpTareOfBalance()
        {
            // This variant never closes _busy, which the HTTP loop does not wait on; OnSetWeight
            // is true only while this call runs.
            this.OnSetWeight = true;
            try
            {
                // Parsed inside the try, so a bad address or port is logged here.
                var ipAdd = System.Net.IPAddress.Parse(this.g_AdrHttp);
                var remoteEP = new System.Net.IPEndPoint(ipAdd, int.Parse(this.g_TcpHttp));

                try
                {
                    // Closes and replaces the socket created by askingHttpWeight when it is not
                    // connected; the polling loop then uses the new one.
                    if (!sock.Connected)
                    {
                        sock.Close();
                        sock = new Socket(ipAdd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        // Connect blocks the UI thread until it succeeds or throws into the inner
                        // catch.
                        sock.Connect(remoteEP);
                    }
                    
                    if (this.manufacturer != null)
                    {
                        string cmd = this.manufacturer.SetTare;
                        var data = Encoding.ASCII.GetBytes(cmd);

                        sock.Send(data);

                        Thread.Sleep(250);
                    }
                }
                catch (Exception ex)
                {
                    fonctions.AddToLog("Function setHttpTareOfBalance => HTTP Connect error ! " + ex.ToString(), "");
                }
            }
            catch (Exception ex)
            {
                fonctions.AddToLog("Function setHttpTareOfBalance => " + ex.ToString(), "");
            }
            finally
            {
                // Also when the send failed or no manufacturer is set, so the polls go on.
                this.OnSetWeight = false;
            }
        }

        /// <summary>
        /// Same sequence as setTareOfBalance, sending the zero command.
        /// </summary>
        private void setZeroOfBalance()
        {
            this.OnSetWeight = true;
            this._busy.Reset();
            try
            {
                if (this.serial.IsOpen)
                {
                    if (this.manufacturer != null)
                    {
                        string cmd = this.manufacturer.SetZéro;
                        var data = Encoding.ASCII.GetBytes(cmd);
                        this.serial.Write(data, 0, data.Length);

                        Thread.Sleep(250);
                    }
                }
                else
                {
                    fonctions.AddToLog("Function setZeroOfBalance => Port COM not open !", "");
                }
            }
            catch (Exception ex)
            {
                fonctions.AddToLog("Function setZeroOfBalance => " + ex.ToString(), "");
            }
        }

        private void setHttpZeroOfBalance()
        {
            this.OnSetWeight = true;
            try
            {
                var ipAdd = System.Net.IPAddress.Parse(this.g_AdrHttp);
                var remoteEP = new System.Net.IPEndPoint(ipAdd, int.Parse(this.g_TcpHttp));

                try
                {
                    // Same socket replacement as in setHttpTareOfBalance.
                    if (!sock.Connected)
                    {
                        sock.Close();
                        sock = new Socket(ipAdd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        sock.Connect(remoteEP);
                    }

                    if (this.manufacturer != null)
                    {
                        string cmd = this.manufacturer.SetZéro;
                        var data = Encoding.ASCII.GetBytes(cmd);

                        sock.Send(data);

                        Thread.Sleep(250);
                    }
                }
                catch (Exception ex)
                {
                    fonctions.AddToLog("Function setHttpZeroOfBalance => HTTP Connect error ! " + ex.ToString(), "");
                }
            }
            catch (Exception ex)
            {
                fonctions.AddToLog("Function setHttpZeroOfBalance => " + ex.ToString(), "");
            }
            finally
            {
                // Also when the send failed or no manufacturer is set, so the polls go on.
                this.OnSetWeight = false;
            }
        }

        /// <summary>
        /// ReadLine blocks until SerialPort's NewLine (by default "\n") arrives or the read times
        /// out; an exception from it is not caught here.
        /// </summary>
        private void Receive(object sender, SerialDataReceivedEventArgs e)
        {
            string recieved_data = serial.ReadLine();

            // Any line, whether weight or command reply, counts as contact with the scale for the
            // "---" check.
            this.lastReception = DateTime.Now;

            if (!this.OnSetWeight)
            {
                try
                {
                    // When manufacturer is null, the resulting exception goes to the catch like
                    // any malformed line.
                    string a = fonctions.CleanDataArray(recieved_data, this.manufacturer.Name);
                    string b = fonctions.CleanDataWeight(a, this.DisplayCarat);

                    this.MiseAJourPoids(b);
                }
                catch (Exception ex)
                {
                    // "??" marks a line that could not be parsed; the raw line goes to the log.
                    this.MiseAJourPoids("??");
                    fonctions.AddToLog("Function Recieve => [" + recieved_data + "] :: " + ex.ToString(), "");
                }
            }
            else
            {
                // CR and LF become spaces and the result is trimmed, so "OK\r\n" becomes "OK".
                string etat = recieved_data.Replace('\n', ' ').Replace('\r', ' ').Trim();

                if (etat != "OK" && !etat.Contains("ERR0"))
                {
                }

                // Whatever the reply says, the pending command ends and the polling loop is
                // released.
                this.OnSetWeight = false;
                this._busy.Set();
            }

        }

        /// <summary>
        /// Same handling for socket replies. It is called only after a poll sent while OnSetWeight
        /// was false, so the command branch runs only if a tare or zero started in the meantime.
        /// </summary>
        private void ReceiveHttp(string recieved_data)
        {
            this.lastReception = DateTime.Now;

            if (!this.OnSetWeight)
            {
                try
                {
                    string a = fonctions.CleanDataArray(recieved_data, this.manufacturer.Name);
                    string b = fonctions.CleanDataWeight(a, this.DisplayCarat);

                    this.MiseAJourPoids(b);
                }
                catch (Exception ex)
                {
                    this.MiseAJourPoids("??");
                    fonctions.AddToLog("Function ReceiveHttp => [" + recieved_data + "] :: " + ex.ToString(), "");
                }
            }
            else
            {
                string etat = recieved_data.Replace('\n', ' ').Replace('\r', ' ').Trim();

                if (etat != "OK" && !etat.Contains("ERR0"))
                {
                }

                this.OnSetWeight = false;
                this._busy.Set();
            }

        }

        // Gestion du format a' afficher
        private void MiseAJourPoids(string str_poids)
        {
            this.aff_Poids = str_poids;
            this.OnPropertyChanged("aff_Poids");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // ------------    Event click boutons    ---------------------
        // Btn Configuration
        private void B_Config_Click(object sender, RoutedEventArgs e)
        {
            // Weight requests pause while the modal dialog is open; a serial line arriving
            // meanwhile goes to Receive's command branch and clears this flag early.
            this.OnSetWeight = true;

            var setupWin = new SetupWindow(this.Left, this.Top);
            setupWin.ShowDialog();

            this.OnSetWeight = false;
        }

        // Btn Zéro
        private void B_Zero_Click(object sender, RoutedEventArgs e)
        {
            // Unregistered copies get a message box instead of the command.
            if (this.isRegisterMode)
            {
                if (this.g_useHttp)
                {
                    this.setHttpZeroOfBalance();
                }
                else
                {
                    this.setZeroOfBalance();
                }
            }
            else
            {
                MessageBox.Show(licMsg, "Licence erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Btn Tare
        private void B_Tare_Click(object sender, RoutedEventArgs e)
        {
            if (this.isRegisterMode)
            {
                if (this.g_useHttp)
                {
                    this.setHttpTareOfBalance();
                }
                else
                {
                    this.setTareOfBalance();
                }
            }
            else
            {
                MessageBox.Show(licMsg, "Licence erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Btn Unité
        private void B_Unit_Click(object sender, RoutedEventArgs e)
        {
            if (this.DisplayCarat)
            {
                this.DisplayCarat = false;
            }
            else
            {
                this.DisplayCarat = true;
            }

            // Refreshes the status bar so it shows the new Carat value.
            this.StatutBarUpdateTexte("");
        }

        // Btn Copy
        private void B_Copy_Click(object sender, RoutedEventArgs e)
        {
            if (this.isRegisterMode)
            {
                // With OPT_UNITE set to "OUI" the number and its unit are typed, otherwise the
                // number only: "12.34 g" gives "12.34 g" or "12.34".
                var setup_unit = new bririZa.classes.setup("OPT_UNITE");
                bool substring_unit = setup_unit.PARAM_VALEUR1 == "OUI";

                string[] words = this.AffichagePoidsTxt.Text.Split(' ');
                string chaine_a_taper = substring_unit && words.Length > 1 ? words[0] + " " + words[1] : words[0];

                // The window given by the watcher is brought to the front, so the simulated
                // keystrokes go there instead of to this window.
                var intptr = this.watcher.GetPreviousHandle();

                SetForegroundWindow(intptr);

                var SimulatorKbd = new InputSimulator();
                // Types the string as keystrokes into whichever window has focus at that moment.
                SimulatorKbd.Keyboard.TextEntry(chaine_a_taper);
            }
            else
            {
                MessageBox.Show(licMsg, "Licence erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Mise à jour du texte de la barre de status
        void StatutBarUpdateTexte(string value)
        {
            // Shows the address:port in TCP mode and the port name otherwise, for example "COM3,
            // Name, Carat : False".
            var portToUse = bririZa.classes.fonctions.GetPortComToUse();
            string connectionLabel = this.g_useHttp ? this.g_AdrHttp + ":" + this.g_TcpHttp : portToUse;

            string manufacturerName = "";

            if (this.manufacturer != null)
            {
                manufacturerName = this.manufacturer.Name;
            }

            lblCursorPosition.Text = connectionLabel + ", " + manufacturerName + ", Carat : " + this.DisplayCarat;

            // Every call shown passes "", so nothing is appended.
            if (value != "")
            {
                lblCursorPosition.Text += ", " + value;
            }
        }
    }
}
