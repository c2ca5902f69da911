/*
 * Shows a licence dialog that displays two values from fonctions helpers. On save, it passes one
 * to fonctions.SetAppLicence and writes the other as the LIC_KEY row of the SQLite setup database,
 * then asks for a restart.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using bririZa.classes;

namespace bririZa
{
    /// <summary>
    /// Logique d'interaction pour LicenceWindow.xaml
    /// </summary>
    public partial class LicenceWindow : Window
    {
        /// <summary>
        /// Placed at the given screen coordinates; SetupWindow passes its own Left and Top, so this
        /// dialog opens where that window stood.
        /// </summary>
        public LicenceWindow(Double motherLeft, Double motherTop)
        {
            InitializeComponent();
            this.DataContext = this;

            Left = motherLeft;
            Top = motherTop;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UniqueNumber.Text = fonctions.GetWin32ProcessorId();
            UniqueKey.Text = fonctions.GetSaveLicFromFileId();

            tbMultiLine.Text = "Afin de valider votre licence, veuillez vous rendre sur le site de la société zenvoLia, rubrique licence (  https://www.zenvolia.example/licence  )." + "\n\n" +
                               "Munisez vous de votre idendifiant (ci-dessous), et de votre adresse e-mail de validation de licence.";
        }

        /// <summary>
        /// UniqueKey goes to fonctions.SetAppLicence, while UniqueNumber is written as the LIC_KEY
        /// setup parameter over a connection opened and closed here; the message only announces the
        /// change as taking effect after a restart.
        /// </summary>
        private void Sauvegarder(object sender, RoutedEventArgs e)
        {
            fonctions.SetAppLicence(UniqueKey.Text);

            SQLiteConnection connSqlite = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
            connSqlite.Open();

            SQLiteCommand cmd = new SQLiteCommand();

            setup stp = new setup();
            stp.UpdateChamp(ref connSqlite, ref cmd, "LIC_KEY", UniqueNumber.Text);

            connSqlite.Close();

            MessageBox.Show("Licence sauvegardée" + Environment.NewLine + Environment.NewLine + "Redémarrer l'application pour sa prise en compte !", "Configuration",
                            MessageBoxButton.OK, MessageBoxImage.Warning);

            this.Close();
        }
        private void Fermeture(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
