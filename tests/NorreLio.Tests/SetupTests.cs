using System.Data.SQLite;
using bririZa.classes;
using Xunit;

namespace NorreLio.Tests
{
    // fonctions keeps static state (its data folder, the unit and separator read once): no test runs beside another.
    [CollectionDefinition("fonctions", DisableParallelization = true)]
    public class FonctionsCollection { }

    [Collection("fonctions")]
    public class SetupTests
    {
        /// <summary>
        /// Removing the file makes setup build the database again, and CREATE_DB reports that it
        /// did.
        /// </summary>
        static void NewDatabase()
        {
            File.Delete(fonctions.GetSetupPath());
            Assert.True(new setup("DISP_UNITE").CREATE_DB);
        }

        /// <summary>
        /// Runs any statement with one parameter. Deletes and updates simply return an empty list.
        /// </summary>
        static List<string> Query(string sql, string param_lib)
        {
            var values = new List<string>();
            var conn = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
            conn.Open();
            var command = new SQLiteCommand(sql, conn);
            command.Parameters.AddWithValue("@param_lib", param_lib);
            var reader = command.ExecuteReader();
            while (reader.Read())
                values.Add(reader[0].ToString() ?? "");
            reader.Close();
            conn.Close();
            return values;
        }

        [Fact]
        public void SettingsStoreIsBuiltWithDefaultsAndUpgraded()
        {
            NewDatabase();
            // Once built, the database is not created a second time.
            Assert.False(new setup("DISP_UNITE").CREATE_DB);
            foreach (string name in setup.everyField)
                Assert.Single(Query("select ID from parametres where PARAM_LIB=@param_lib", name));
            Assert.Equal("kg", new setup("DISP_UNITE").PARAM_VALEUR1);
            Assert.Equal("OUI", new setup("OPT_UNITE").PARAM_VALEUR1);
            Assert.Equal("NON", new setup("OPT_HTTP").PARAM_VALEUR1);
            Assert.Equal("1", new setup("LOGICIEL_ID").PARAM_VALEUR1);
            Assert.Equal("FR", new setup("LANGUE").PARAM_VALEUR1);

            // A missing row and an older VERSION stand for a database from before an upgrade. Two
            // constructions in a row check that the row is added back once, not duplicated.
            Query("delete from parametres where PARAM_LIB=@param_lib", "HTTP_PORT");
            Query("update parametres set VALEUR1='0.9' where PARAM_LIB=@param_lib", "VERSION");
            new setup();
            new setup();
            Assert.Single(Query("select ID from parametres where PARAM_LIB=@param_lib", "HTTP_PORT"));
            Assert.Equal(fonctions.VERSION_LOGICIEL, new setup("VERSION").PARAM_VALEUR1);
        }

        [Fact]
        public void ConfigurationDialogSavesWhatItReadsBack()
        {
            NewDatabase();
            // The calls of SetupWindow.Sauvegarder, then the reads of SetupWindow.Window_Loaded.
            var saved = new Dictionary<string, string>
            {
                ["DECIMAL_SEPARATOR"] = "Point (.)", ["MANUFACTURER"] = "Mettler SICS", ["DISP_UNITE"] = "g",
                ["OPT_UNITE"] = "NON", ["OPT_HTTP"] = "OUI", ["HTTP_IP"] = "127.0.0.1", ["HTTP_PORT"] = "4305",
            };
            SQLiteConnection connSqlite = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
            connSqlite.Open();
            SQLiteCommand cmd = new SQLiteCommand();
            setup stp = new setup();
            foreach (var field in saved)
                stp.UpdateChamp(ref connSqlite, ref cmd, field.Key, field.Value);
            // LOGICIEL_ID is expected to keep its default of 1 through UpdateChamp.
            stp.UpdateChamp(ref connSqlite, ref cmd, "LOGICIEL_ID", "7");
            connSqlite.Close();

            foreach (var field in saved)
                Assert.Equal(field.Value, new setup(field.Key).PARAM_VALEUR1);
            Assert.Equal("1", new setup("LOGICIEL_ID").PARAM_VALEUR1);
        }

        [Fact]
        public void BulkSaveWritesRowsByTheirId()
        {
            NewDatabase();
            var rows = new List<setup> { new setup("HTTP_IP"), new setup("OUTPUT_REP") };
            rows[0].PARAM_VALEUR1 = "127.0.0.1";
            rows[1].PARAM_VALEUR2 = "C:\\pesees";
            // Rows are written by their ID, so each setup is first loaded by name from the base.
            Assert.True(fonctions.SauvegardeSetup(rows));
            Assert.Equal("127.0.0.1", new setup("HTTP_IP").PARAM_VALEUR1);
            Assert.Equal("C:\\pesees", new setup("OUTPUT_REP").PARAM_VALEUR2);

            // An unknown name loads with ID 0. UpdateBase still answers "ok" but neither writes
            // nor inserts a row.
            var missing = new setup("NO_SUCH_SETTING");
            missing.PARAM_VALEUR1 = "x";
            Assert.Equal(0, missing.ID);
            Assert.Equal("ok", missing.UpdateBase());
            Assert.Empty(Query("select ID from parametres where VALEUR1='x' or PARAM_LIB=@param_lib", "NO_SUCH_SETTING"));
        }

        [Fact]
        public void ScaleChoiceGivesTheCommandsOfTheSavedManufacturer()
        {
            NewDatabase();
            // The list is static, so it is emptied and filled again to avoid depending on what an
            // earlier test left.
            fonctions.ManufacturerList.Clear();
            fonctions.SetManufacturerCommands();
            // A fresh database has no manufacturer saved, which gives null.
            Assert.Null(fonctions.GetManufacturerFromBase());

            SQLiteConnection connSqlite = new SQLiteConnection("Data Source=" + fonctions.GetSetupPath() + ";Version=3;");
            connSqlite.Open();
            SQLiteCommand cmd = new SQLiteCommand();
            new setup().UpdateChamp(ref connSqlite, ref cmd, "MANUFACTURER", "Sartorius");
            Commandes? sartorius = fonctions.GetManufacturerFromBase();
            Assert.Equal(("Sartorius", "ESC P\r\n", "ESC U\r\n", "ESC V\r\n"), (sartorius?.Name, sartorius?.GetPoids, sartorius?.SetTare, sartorius?.SetZéro));

            // A name absent from ManufacturerList also gives null.
            new setup().UpdateChamp(ref connSqlite, ref cmd, "MANUFACTURER", "Ohaus");
            connSqlite.Close();
            Assert.Null(fonctions.GetManufacturerFromBase());
        }
    }
}
