/*
 * Edits application settings held as named parameters in the SQLite setup database. Loading copies
 * each parameter into a form field, and saving writes every field back under the same key over one
 * shared connection. Yes/no options are stored as the strings OUI and NON.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using bririZa.classes;
using System.Data.SQLite;

namespace bririZa
{
    /// <summary>
    /// Logique d'interaction pour SetupWindow.xaml
    /// </summary>
    public partial class SetupWindow : Window
    {
        /// <summary>
        /// Offset from the parent's corner by 8 to the right and 175 down, so a parent at (100, 50)
        /// gives (108, 225).
        /// </summary>
        public SetupWindow(Double motherLeft, Double motherTop)
        {
            InitializeComponent();
            this.DataContext = this;

            Left = motherLeft + 8;
            Top = motherTop + 175;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String SEPARATOR             = new setup("DECIMAL_SEPARATOR").PARAM_VALEUR1;
            String MANUFACTURER          = new setup("MANUFACTURER").PARAM_VALEUR1;
            String OPT_DISP_UNITE        = new setup("OPT_UNITE").PARAM_VALEUR1;
            String DISP_UNITE            = new setup("DISP_UNITE").PARAM_VALEUR1;
            String OPT_HTTP              = new setup("OPT_HTTP").PARAM_VALEUR1;
            String HTTP_IP               = new setup("HTTP_IP").PARAM_VALEUR1;
            String HTTP_PORT             = new setup("HTTP_PORT").PARAM_VALEUR1;

            separator.Text = SEPARATOR;
            constructeur.Text = MANUFACTURER;
      
            // Only the exact string OUI checks a box; NON, any other text or a null value leaves
            // it unchecked.
            option1.IsChecked = OPT_DISP_UNITE == "OUI";
            displayUnite.Text = DISP_UNITE;

            optHttp.IsChecked = OPT_HTTP == "OUI";
            adressIp.Text = HTTP_IP;
            tcpPort.Text = HTTP_PORT;
        }

        private void Sauvegarder(object sender, RoutedEventArgs e)
        {
            SQLiteConnection connSqlite = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
            connSqlite.Open();

            // The connection and this single command are passed by reference to every UpdateChamp
            // call, so all seven writes share them.
            SQLiteCommand cmd = new SQLiteCommand();

            setup stp = new setup();
            stp.UpdateChamp(ref connSqlite, ref cmd, "DECIMAL_SEPARATOR", separator.Text);
            stp.UpdateChamp(ref connSqlite, ref cmd, "MANUFACTURER", constructeur.Text);

            stp.UpdateChamp(ref connSqlite, ref cmd, "DISP_UNITE", displayUnite.Text);
            // IsChecked is a nullable bool, so an unset state is saved as NON just like an
            // unchecked box.
            stp.UpdateChamp(ref connSqlite, ref cmd, "OPT_UNITE", option1.IsChecked == true ? "OUI" : "NON");

            stp.UpdateChamp(ref connSqlite, ref cmd, "OPT_HTTP", optHttp.IsChecked == true ? "OUI" : "NON");
            stp.UpdateChamp(ref connSqlite, ref cmd, "HTTP_IP", adressIp.Text);
            stp.UpdateChamp(ref connSqlite, ref cmd, "HTTP_PORT", tcpPort.Text);

            connSqlite.Close();

            MessageBox.Show("Configuration sauvegardée" + Environment.NewLine + Environment.NewLine + "Redémarrer l'application pour la prise en compte des nouveaux paramètres !", "Configuration",
                            MessageBoxButton.OK, MessageBoxImage.Warning);

            this.Close();
        }

        private void Fermeture(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The settings window is closed first, but its Left and Top stay readable and still
        /// position the licence dialog, which is shown modally.
        /// </summary>
        private void Licence(object sender, RoutedEventArgs e)
        {
            this.Close();

            LicenceWindow licenceWin = new LicenceWindow(Left, Top);
            licenceWin.ShowDialog();
        }
    }
}
