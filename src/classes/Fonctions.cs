/*
 * Gathers static helpers for a scale-reading program: it resolves and creates a shared data folder
 * under the machine-wide application-data directory, which holds the SQLite setup database, the
 * log and the licence key file. Setup rows are saved through the setup type and checked with
 * direct SQLite queries. Weight strings read from a balance are trimmed per manufacturer and
 * reformatted with the configured unit and decimal separator. SetManufacturerCommands must fill
 * the manufacturer table before GetManufacturerFromBase can find anything, and the licence part
 * ties the key file to the first processor identifier that WMI reports.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;

namespace bririZa.classes {
    class fonctions {

        /// <summary>
        /// Cache of the data folder; empty means it is not yet resolved, so GetAppDataPath computes
        /// it once and every later caller reuses it.
        /// </summary>
        public static string localPath = "";
        public static string GetAppDataPath() {
            // localPath is assigned before the folder is created, so a failure below is logged
            // once and not retried in this process; later calls return the same path.
            if(localPath == "" || localPath == null) {
                // Vista and later expose PROGRAMDATA, while older systems fall back to
                // ALLUSERSPROFILE.
                if(IsWinVistaOrHigher())
                    localPath = Environment.GetEnvironmentVariable("PROGRAMDATA") ?? "";
                else
                    localPath = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") ?? "";
                localPath += "\\ZENVOLIA\\COPYPASTE";
                try {
                    Directory.CreateDirectory(localPath);
                    // Ajout des droits sur le dossier.
                    DirectoryInfo dInfo = new DirectoryInfo(localPath);
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();
                    // Grants the Everyone SID full control, inherited by subfolders and files,
                    // with NoPropagateInherit limiting that inheritance to the folder's direct
                    // children, so any user account can read and write the setup, log and key
                    // files.
                    dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                    dInfo.SetAccessControl(dSecurity);
                }
                catch(Exception ex) {
                    // localPath is already set at this point, so the logger's own call to
                    // GetAppDataPath returns at once instead of coming back here.
                    fonctions.AddToLog("Erreur GetAppDataPath => " + ex.Message);
                    return localPath;
                }
            }
            return localPath;
        }

        /// <summary>
        /// Major version 6 is Vista; any NT version at or above it counts.
        /// </summary>
        public static bool IsWinVistaOrHigher() {
            OperatingSystem os = Environment.OSVersion;
            return (os.Platform == PlatformID.Win32NT) && (os.Version.Major >= 6);
        }
        /// <summary>
        /// The code argument goes straight to the logger: empty gives a plain timestamped line,
        /// NODATETIME gives a line with no timestamp, and any other value gives a timestamp
        /// followed by a dash.
        /// </summary>
        public static void AddToLog(string toLog, string code="") {
            logger.Log(toLog, code);
        }

        public static string GetSetupPath() {
            string baselocal = GetAppDataPath();
            return baselocal + "\\" + "setup.sqlite";
        }

        /// <summary>
        /// Each element of input is read dynamically and must expose ID and the five PARAM members,
        /// otherwise a runtime binder exception is caught below. Every row is attempted even after
        /// one fails. The result is false if any UpdateBase call returned something other than ok,
        /// or if an exception stopped the loop; rows already written stay written.
        /// </summary>
        public static bool SauvegardeSetup(dynamic input) {
            AddToLog("---------------------------------------------------------------");
            AddToLog("SauvegardeSetup");
            string resultat = "";
            bool sauvegarde = true;
            try {
                foreach(dynamic setup_line in input) {
                    setup newSetup = new setup();
                    newSetup.ID = setup_line.ID;
                    newSetup.PARAM_LIB = setup_line.PARAM_LIB;
                    newSetup.PARAM_TYPE = setup_line.PARAM_TYPE;
                    newSetup.PARAM_DESC = setup_line.PARAM_DESC;
                    newSetup.PARAM_VALEUR1 = setup_line.PARAM_VALEUR1;
                    newSetup.PARAM_VALEUR2 = setup_line.PARAM_VALEUR2;

                    resultat = newSetup.UpdateBase();
                    if(resultat != "ok") {
                        fonctions.AddToLog("Erreur dans la fonction SauvegardeSetup : les données sont incorrectes.");
                        sauvegarde = false;
                    }
                    newSetup = null;
                }
            }
            catch(Exception ex) {
                fonctions.AddToLog("Erreur SauvegardeSetup => " + ex.Message);
                sauvegarde = false;
            }
            return sauvegarde;
        }

        /// <summary>
        /// Opens its own connection to the setup database and binds the table name as a parameter
        /// against sqlite_master, so any string is matched literally. Nothing here is caught, so an
        /// unopenable database throws to the caller.
        /// </summary>
        public static bool TableAlreadyExists(String tableName) {
            bool result = false;
            SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + GetSetupPath() + ";Version=3;");
            m_dbConnection.Open();
            string cmd = "SELECT name FROM sqlite_master WHERE type='table' AND name=@tableName;";
            SQLiteCommand command = new SQLiteCommand(cmd, m_dbConnection);
            command.Parameters.AddWithValue("@tableName", tableName ?? "");
            SQLiteDataReader dReader = command.ExecuteReader();
            if(dReader.HasRows) {
                result = true;
            }

            dReader.Close();
            command.Dispose();
            m_dbConnection.Close();
            return result;
        }

        /// <summary>
        /// Despite its name, this checks for a row whose PARAM_LIB equals fieldName, not for a
        /// column. The table name is quoted by doubling embedded quotes. Any failure, such as an
        /// unknown table, a table without ID or PARAM_LIB, or a null tableName, is reported as
        /// false.
        /// </summary>
        public static bool isColumnExist(string tableName, string fieldName) {
            bool result = false;
            SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + GetSetupPath() + ";Version=3;");
            m_dbConnection.Open();
            try {
                string cmd = "SELECT ID FROM \"" + tableName.Replace("\"", "\"\"") + "\" WHERE PARAM_LIB = @fieldName;";
                SQLiteCommand command = new SQLiteCommand(cmd, m_dbConnection);
                command.Parameters.AddWithValue("@fieldName", fieldName ?? "");
                SQLiteDataReader dReader = command.ExecuteReader();
                if(dReader.HasRows) {
                    result = true;
                }

                dReader.Close();
                command.Dispose();
            }
            catch(Exception) {
                result = false;
            }
            m_dbConnection.Close();
            return result;
        }

        /// <summary>
        /// These static initialisers read the setup rows once, when the class is first used, so
        /// later changes to the setup do not reach these fields.
        /// </summary>
        public static string g_unite = (new setup("DISP_UNITE")).PARAM_VALEUR1;
        public static string g_separ = (new setup("DECIMAL_SEPARATOR")).PARAM_VALEUR1;
        public static string VERSION_LOGICIEL = "1.0.4";
        public static string CURRENT_LANGUAGE = "fr";
        /// <summary>
        /// Strips unit letters and the sign and status characters and turns dots into commas, then
        /// either converts the value to carats or appends the configured unit. With DisplayCarat,
        /// grams are multiplied by 5 and kilograms by 5000 (kilograms meaning input containing KG
        /// in any case). For example, "12.5 g" becomes "12,5", is parsed as 12.5, and times 5 gives
        /// "62.5 ct". A non-numeric remainder makes double.Parse throw.
        /// </summary>
        public static string CleanDataWeight(string dataIn, bool DisplayCarat) {
            string cleandData;
            string cleandata = dataIn.Replace('g', ' ').
                                Replace('k', ' ').
                                Replace('K', ' ').
                                Replace('+', ' ').
                                Replace('?', ' ').
                                Replace('^', ' ').
                                Replace('.', ',').
                                Trim();

            if(DisplayCarat) {
                int caratFactor = 5;
                if(dataIn.ToUpper().Contains("KG"))
                    caratFactor = 5000;

                // Commas go back to dots and parsing uses the invariant culture, so the value does
                // not depend on the machine's regional settings.
                double tmpValue = (double.Parse(cleandata.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * caratFactor);
                cleandData = Math.Round(tmpValue, 3) + " ct";
            }
            else {
                cleandData = cleandata + " " + g_unite;
            }
            // The final separator follows DECIMAL_SEPARATOR: the exact text "Point (.)" turns
            // commas into dots, and any other value turns dots into commas, which also normalises
            // the culture-dependent output of the rounding above.
            if(g_separ == "Point (.)")
                return cleandData.Replace(',', '.');
            else
                return cleandData.Replace('.', ',');
        }

        /// <summary>
        /// Splits a raw frame on single spaces, blanks the leading token or tokens and the last
        /// token according to the manufacturer, then joins what remains with no separator. For
        /// example, a Radwag frame "SI 12.5 g" gives ["SI","12.5","g"] and returns "12.5". Repeated
        /// spaces only add empty tokens. A frame with fewer tokens than the positions blanked makes
        /// the indexing throw. Unknown names and "Autre" return the input unchanged.
        /// </summary>
        public static string CleanDataArray(string dataIn, string constructeur) {
            string[] cleandData = null;
            switch(constructeur) {
                case ("Radwag"): {
                        cleandData = dataIn.Split(' ');
                        cleandData[0] = "";
                        cleandData[cleandData.Length - 1] = "";
                        break;
                    }
                case ("Mettler MMR"): {
                        cleandData = dataIn.Split(' ');
                        cleandData[0] = "";
                        cleandData[1] = "";
                        cleandData[cleandData.Length - 1] = "";
                        break;
                    }
                case ("Mettler SICS"): {
                        cleandData = dataIn.Split(' ');
                        cleandData[0] = "";
                        cleandData[1] = "";
                        cleandData[cleandData.Length - 1] = "";
                        break;
                    }
                case ("Sartorius"): {
                        cleandData = dataIn.Split(' ');
                        cleandData[0] = "";
                        cleandData[cleandData.Length - 1] = "";
                        break;
                    }
                case "Précisa": {
                        cleandData = dataIn.Split(' ');
                        cleandData[cleandData.Length - 1] = "";
                        break;
                    }
                default:
                case "Autre": {
                        cleandData = new string[] { dataIn };
                        break;
                    }
            }
            string resultat = "";
            foreach(string item in cleandData) {
                resultat += item;
            }
            return resultat;
        }

        /// <summary>
        /// Takes the first name GetPortNames reports, whose order is not guaranteed, or returns an
        /// empty string when no serial port exists.
        /// </summary>
        public static string GetPortComToUse() {
            string[] ports = SerialPort.GetPortNames();
            if(ports.Length == 0)
                return "";
            else
                return ports[0];
        }

        /// <summary>
        /// Stays empty until SetManufacturerCommands runs. A second call appends duplicates, but
        /// lookups return the first match, so results do not change.
        /// </summary>
        public static List<Commandes> ManufacturerList = new List<Commandes>();

        /// <summary>
        /// Returns null when the MANUFACTURER setting is empty or matches no entry; the comparison
        /// is exact, including case and accents.
        /// </summary>
        public static Commandes GetManufacturerFromBase() {
            string manufacturerName = (new setup("MANUFACTURER")).PARAM_VALEUR1;
            if(manufacturerName == "")
                return null;
            else {
                foreach(Commandes com in ManufacturerList) {
                    if(com.Name == manufacturerName)
                        return com;
                }
                return null;
            }
        }

        /// <summary>
        /// These names must equal the ones CleanDataArray switches on and the value stored under
        /// MANUFACTURER, or the lookup and the trimming will not find them.
        /// </summary>
        public static void SetManufacturerCommands() {
            ManufacturerList.Add(new Commandes("Radwag", "SI\r\n", "T\r\n", "Z\r\n"));
            ManufacturerList.Add(new Commandes("Mettler MMR", "SI\r\n", "T\r\n", "Z\r\n"));
            ManufacturerList.Add(new Commandes("Mettler SICS", "SI\r\n", "T\r\n", "Z\r\n"));
            ManufacturerList.Add(new Commandes("Sartorius", "ESC P\r\n", "ESC U\r\n", "ESC V\r\n"));
            ManufacturerList.Add(new Commandes("Précisa", "P0\r\n", "TQ\r\n", "ZERO\r\n"));
        }

        #region Licence ZENVOLIA
        /// <summary>
        /// Uses only the first processor WMI returns and rewrites its ProcessorId as three
        /// dash-separated parts: characters 0 to 4, 6 to 10, and everything from 11 on, so
        /// character 5 is dropped. For example, ABCDEFGHIJKLMNOP gives ABCDE-GHIJK-LMNOP. An id
        /// shorter than 11 characters throws, and with no processor the result is empty.
        /// </summary>
        public static string GetWin32ProcessorId() {
            string processorId = "";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select ProcessorId From Win32_processor");
            ManagementObjectCollection result = searcher.Get();
            foreach(ManagementObject mo in result) {
                var id = mo["ProcessorId"].ToString();
                string ptr1 = id.Substring(0, 5);   //First five-character partition of the ProcessorId
                string ptr2 = id.Substring(6, 5);   //Second five-character partition of the ProcessorId
                string ptr3 = id.Substring(11);     //Third five-character partition of the ProcessorId
                processorId = ptr1 + "-" + ptr2 + "-" + ptr3;
                break;
            }
            return processorId;
        }

        /// <summary>
        /// Returns the key file's second line, or an empty string when the file is missing,
        /// unreadable or has fewer than two lines, because the index error is caught.
        /// </summary>
        public static string GetSaveLicFromFileId() {
            string path = GetAppDataPath() + "\\AuthorizedKey";
            try {
                if(File.Exists(path)) {
                    string[] lines = File.ReadAllLines(path);
                    return lines[1];
                }
            }
            catch(Exception) {
                return "";
            }
            return "";
        }

        /// <summary>
        /// The licence holds only when the file's first line equals the current processor id and
        /// its second line equals the key decodeKey derives from that id, so a file copied to
        /// another machine fails. A short file or any other exception is logged and yields false.
        /// </summary>
        public static bool GetAppLicence() {
            string path = GetAppDataPath() + "\\AuthorizedKey";
            try {
                if(File.Exists(path)) {
                    // two lines => machineId Licence                    
                    string[] lines = File.ReadAllLines(path);
                    string machineId = GetWin32ProcessorId();
                    string licence = decodeKey(machineId);
                    if(machineId == lines[0] && licence == lines[1]) {
                        return true;
                    }
                }
            }
            catch(Exception ex) {
                AddToLog("Erreur GetAppLicence => " + ex.Message);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Drops the dashes, then multiplies each remaining character's code by the next character
        /// of the key string and by 37, appending each decimal product to one digit string. Four
        /// ten-digit slices of that string, starting at offsets 0, 31, 51 and 11, are joined with
        /// dashes. The digit string must reach 61 characters or Substring throws, which
        /// GetAppLicence catches.
        /// </summary>
        static string decodeKey(string machineId) {
            string lic = "";
            string key = "LICENCE_KEY_SALT";
            string wMacId = machineId.Replace('-', ' ').Trim();
            int index = 0;
            foreach(char c in wMacId) {
                if(c != ' ') {
                    int cChar = (int)c;
                    int cKey = (int)key[index++];
                    lic += (cChar * cKey * 37).ToString();
                }
            }
            return lic.Substring(0, 10) + "-" + lic.Substring(31, 10) + "-" + lic.Substring(51, 10) + "-" + lic.Substring(11, 10);
        }
        /// <summary>
        /// Enregistre l'identifiant machine et la licence dans le fichier AuthorizedKey. Retourne true en cas de succès.
        /// </summary>
        public static bool SetAppLicence(string paraLic) {
            // The current processor id becomes the first line and the given key the second,
            // replacing any previous file; the key is not checked here, so GetAppLicence decides
            // later whether it is valid.
            string path = GetAppDataPath() + "\\AuthorizedKey";
            try {
                string machineId = GetWin32ProcessorId();
                string writing = machineId + Environment.NewLine + paraLic;
                File.WriteAllText(path, writing);
                return true;
            }
            catch(Exception ex) {
                AddToLog("Erreur SetAppLicence => " + ex.Message);
                return false;
            }
        }
        #endregion

    }
}
