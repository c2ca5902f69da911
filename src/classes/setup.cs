/*
 * Keeps the program's settings as rows of a SQLite table named parametres, one row per name in
 * everyField, each row holding a label, type, description and two text values. The parameterless
 * constructor brings an existing database up to date: it inserts rows for names that
 * fonctions.isColumnExist reports missing and rewrites the VERSION row. The string constructor
 * first builds the table when the file or table is absent, then loads the row matching one name
 * into the properties. The caller edits those properties and calls UpdateBase to write them back
 * by ID. CreateChamp holds each name's default insert, and UpdateChamp holds its per-name value
 * update.
 */
using System;
using System.IO;
using System.Data.SQLite;

namespace bririZa.classes
{
    /// <summary>
    /// An instance stands for one row of parametres; its properties mirror the table's columns,
    /// with VALEUR1 and VALEUR2 read into PARAM_VALEUR1 and PARAM_VALEUR2.
    /// </summary>
    internal class setup
    {
        /// <summary>
        /// Setting names in the order rows are created. A name added here also needs a case in
        /// CreateChamp, or no row is inserted for it, and a case in UpdateChamp if it is to be
        /// updated by name.
        /// </summary>
        public static string[] everyField = new string[] { "LOGICIEL_ID", "VERSION", "LANGUE", "BAUD_RATE1", "OUTPUT_REP", "DISP_UNITE", "OPT_UNITE", "MANUFACTURER", "DECIMAL_SEPARATOR", "LIC_KEY", "OPT_HTTP", "HTTP_IP", "HTTP_PORT" };
        public int ID { get; set; }
        public string? PARAM_LIB { get; set; }
        public string? PARAM_TYPE { get; set; }
        public string? PARAM_DESC { get; set; }
        public string? PARAM_VALEUR1 { get; set; }
        public string? PARAM_VALEUR2 { get; set; }
        /// <summary>
        /// Set to true by the string constructor only when it had to call Initialisation; the
        /// parameterless constructor never sets it.
        /// </summary>
        public bool CREATE_DB { get; set; }
        /// <summary>
        /// Does nothing when the file or table is absent, so a first run has to go through the
        /// string constructor to build the database.
        /// </summary>
        public setup()
        {
            if (File.Exists(fonctions.GetSetupPath()) && fonctions.TableAlreadyExists("parametres"))
            {
                // The path comes from fonctions.GetSetupPath, which every method here uses, so all
                // of them work on the same file; Version=3 selects the SQLite 3 format.
                SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
                m_dbConnection.Open();
                 // Each pass makes a fresh command. CreateChamp and UpdateChamp replace it through
                 // ref with the command they actually run, so the empty one only serves as a
                 // placeholder.
                 for (int i = 0; i <= everyField.Length - 1; i++)
                {
                    SQLiteCommand command = new SQLiteCommand();
                    // fonctions.isColumnExist decides which names count as present. For each name
                    // it reports missing, CreateChamp inserts the row with its default value, so
                    // settings added to everyField also reach older databases.
                    if (fonctions.isColumnExist("parametres", everyField[i]) == false)
                    {
                        CreateChamp(ref m_dbConnection, ref command, everyField[i]);
                    }
                    //S'il s'agit de la version mettre à jour en même temps
                    if (everyField[i] == "VERSION")
                    {
                        // The empty newValue is ignored for VERSION: UpdateChamp writes
                        // fonctions.VERSION_LOGICIEL, so the stored version follows the running
                        // program each time this constructor runs.
                        UpdateChamp(ref m_dbConnection, ref command, everyField[i], "");

                    }
                }
                m_dbConnection.Close();
            }
        }
        /// <summary>
        /// Loads one setting by its PARAM_LIB, creating the table and all default rows first if
        /// needed.
        /// </summary>
        public setup(string param_lib)
        {
            CREATE_DB = false;
            if (!File.Exists(fonctions.GetSetupPath()) || !fonctions.TableAlreadyExists("parametres"))
            {
                
                // The argument is the current result of TableAlreadyExists, and Initialisation
                // calls SQLiteConnection.CreateFile only when it receives true. Initialisation
                // then runs create table, which SQLite rejects if the table is already there.
                Initialisation(fonctions.TableAlreadyExists("parametres"));
                CREATE_DB = true;
            }

            SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
            m_dbConnection.Open();

            // The name is bound as @param_lib rather than pasted into the text, so any value,
            // quotes included, is matched literally.
            string sql = "select * from parametres where PARAM_LIB=@param_lib";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.Parameters.Add(new SQLiteParameter("@param_lib", param_lib));
            SQLiteDataReader reader = command.ExecuteReader();
            // If several rows share the name, the last one read wins. If none matches, the
            // properties keep their defaults, ID 0 and null strings, and a later UpdateBase
            // matches no row.
            while (reader.Read())
            {
                ID = Convert.ToInt32(reader["ID"]);
                // A NULL column comes back as DBNull, whose ToString gives an empty string, so
                // strings loaded here are empty rather than null.
                PARAM_LIB = reader["PARAM_LIB"].ToString() ?? "";
                PARAM_TYPE = reader["PARAM_TYPE"].ToString() ?? "";
                PARAM_DESC = reader["PARAM_DESC"].ToString() ?? "";
                PARAM_VALEUR1 = reader["VALEUR1"].ToString() ?? "";
                PARAM_VALEUR2 = reader["VALEUR2"].ToString() ?? "";
            }
            reader.Close();
            command.Dispose();
            m_dbConnection.Close();

        }
        /// <summary>
        /// Création de la table et des paramètres
        /// </summary>
        public void Initialisation(bool createFile)
        {
            if (createFile)
            {
                SQLiteConnection.CreateFile(fonctions.GetSetupPath());
            }

            SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
            m_dbConnection.Open();

            // ID is INTEGER PRIMARY KEY, so SQLite assigns each inserted row its ID; the inserts
            // in CreateChamp leave that column out.
            string sql = "create table parametres (ID INTEGER PRIMARY KEY, PARAM_LIB varchar(255), PARAM_TYPE varchar(255), PARAM_DESC varchar(255), VALEUR1 varchar(255), VALEUR2 varchar(255) )";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
            // Inserts one default row per name, in everyField order; for example, the LANGUE row
            // gets VALEUR1 'FR' and the OPT_HTTP row gets 'NON'.
            for (int i = 0; i <= everyField.Length - 1; i++)
            {
                // CreateChamp replaces the command through ref, so the one before it is disposed here.
                command.Dispose();
                CreateChamp(ref m_dbConnection, ref command, everyField[i]);
            }

            // Disposes the command from the last CreateChamp call, which ref left in this
            // variable.
            command.Dispose();
            m_dbConnection.Close();
        }
        /// <summary>
        /// Inserts the default row for toCreate and leaves the command it ran in the caller's
        /// variable; a name without a case inserts nothing and leaves command as it was. VALEUR1
        /// defaults: VERSION takes fonctions.VERSION_LOGICIEL, DISP_UNITE kg, OPT_UNITE OUI,
        /// LOGICIEL_ID 1, LANGUE FR, OPT_HTTP NON, the rest empty; PARAM_TYPE and VALEUR2 are empty
        /// in every case.
        /// </summary>
        public void CreateChamp(ref SQLiteConnection m_dbConnection, ref SQLiteCommand command, string toCreate)
        {
            string creatMe = "";
            // toCreate only reaches a statement when it equals one of these case labels. Nothing
            // checks for an existing row, so calling this twice for the same name inserts two
            // rows.
            switch (toCreate)
            {
                case "VERSION":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Version du logiciel', '" + fonctions.VERSION_LOGICIEL + "', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "LIC_KEY":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Code unique de la machine', '', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "HTTP_IP":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Adresse Ip pour la connexion de la balance en http', '', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "BAUD_RATE1":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'BaudRate pour le Port de connexion 1', '', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "OUTPUT_REP":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Répertoire de destination des fichiers', '', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "DISP_UNITE":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Unité de poids à affichage', 'kg', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "OPT_UNITE":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Option du copier/coller avec unité', 'OUI', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "LOGICIEL_ID":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Terminal ID', '1', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "LANGUE":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Langue du logiciel : Français (fr)', 'FR', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "MANUFACTURER":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Constructeur balance à utilisé', '', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "DECIMAL_SEPARATOR":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Séparateur de décimale (virgule ou point)', '', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "OPT_HTTP":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Option pour la connexion de la balance en http', 'NON', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "HTTP_PORT":
                    creatMe = "insert into parametres (PARAM_LIB, PARAM_TYPE, PARAM_DESC, VALEUR1, VALEUR2) values('" + toCreate + "', '', 'Port TCP utilisé pour la connexion de la balance en http', '', '')"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets the description and sets VALEUR1 of the row named toCreate, leaving PARAM_TYPE
        /// and VALEUR2 untouched. LOGICIEL_ID and LANGUE have no case, so nothing is written for
        /// them. For VERSION, newValue is ignored in favour of fonctions.VERSION_LOGICIEL.
        /// </summary>
        public void UpdateChamp(ref SQLiteConnection m_dbConnection, ref SQLiteCommand command, string toCreate, string newValue)
        {
            string creatMe = "";
            switch (toCreate)
            {
                case "VERSION":
                    creatMe = "update parametres set PARAM_DESC='Version du logiciel', VALEUR1 = '" + fonctions.VERSION_LOGICIEL + "' where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.ExecuteNonQuery();
                    break;
                case "LIC_KEY":
                    // newValue is bound as @valeur1, so any text, quotes included, is stored
                    // exactly as given.
                    creatMe = "update parametres set PARAM_DESC='Code unique de la machine', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                case "HTTP_IP":
                    creatMe = "update parametres set PARAM_DESC='Adresse Ip pour la connexion de la balance en http', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                case "OPT_UNITE":
                    creatMe = "update parametres set PARAM_DESC='Option du copier/coller avec unité', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                case "BAUD_RATE1":
                    creatMe = "update parametres set PARAM_DESC='BaudRate pour le Port de connexion 1', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                case "OUTPUT_REP":
                    creatMe = "update parametres set PARAM_DESC='Répertoire de destination des fichiers', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                case "DISP_UNITE":
                    creatMe = "update parametres set PARAM_DESC='Unité de poids à affichage', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                 case "MANUFACTURER":
                    creatMe = "update parametres set PARAM_DESC='Constructeur balance à utilisé', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                 case "DECIMAL_SEPARATOR":
                    creatMe = "update parametres set PARAM_DESC='Séparateur de décimale(virgule ou point)', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                case "OPT_HTTP":
                    creatMe = "update parametres set PARAM_DESC='Option pour la connexion de la balance en http', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                case "HTTP_PORT":
                    creatMe = "update parametres set PARAM_DESC='Port TCP utilisé pour la connexion de la balance en http', VALEUR1 = @valeur1 where PARAM_LIB='" + toCreate + "'"; ;
                    command = new SQLiteCommand(creatMe, m_dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@valeur1", newValue));
                    command.ExecuteNonQuery();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes every property back onto the row whose ID matches, PARAM_LIB included, so
        /// changing PARAM_LIB renames the setting. Returns "ok", or the exception's text instead of
        /// throwing. An ID that matches no row changes nothing and still returns "ok".
        /// </summary>
        public string UpdateBase()
        {
            string ret = "ok";
            try
            {
                using SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
                m_dbConnection.Open();

                string sql = "UPDATE parametres SET PARAM_LIB=@param_lib, PARAM_TYPE=@param_type, PARAM_DESC=@param_desc, VALEUR1=@valeur1, VALEUR2=@valeur2 where ID=@id";

                using SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                command.Parameters.Add(new SQLiteParameter("@param_lib", PARAM_LIB));
                command.Parameters.Add(new SQLiteParameter("@param_type", PARAM_TYPE));
                command.Parameters.Add(new SQLiteParameter("@param_desc", PARAM_DESC));
                command.Parameters.Add(new SQLiteParameter("@valeur1", PARAM_VALEUR1));
                command.Parameters.Add(new SQLiteParameter("@valeur2", PARAM_VALEUR2));
                command.Parameters.Add(new SQLiteParameter("@id", ID));
                command.ExecuteNonQuery();
                // The using declarations would dispose both objects at the end of the block; these
                // explicit calls only release them earlier.
                command.Dispose();
                m_dbConnection.Close();
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, becomes the return value, so
                // callers must compare the result with "ok" to detect failure.
                ret = ex.ToString();
            }
            return ret;
        }


    }
}
