using bririZa.classes;
using Xunit;

namespace NorreLio.Tests
{
    /// <summary>
    /// Shares the "fonctions" collection so no other test touches the same data folder at the same
    /// time.
    /// </summary>
    [Collection("fonctions")]
    public class LicenceAndLogTests
    {
        [Fact]
        public void LicenceStaysRefusedWithoutAValidKey()
        {
            // Deleting the key file first means the refusal comes from a missing key, not from a
            // file left by an earlier run.
            string path = fonctions.GetAppDataPath() + "\\AuthorizedKey";
            File.Delete(path);
            Assert.False(fonctions.GetAppLicence());

            // The saved key is read from the second line of the file, and a key that does not
            // match still leaves the licence refused.
            File.WriteAllText(path, "BFEBF-FBFF0-00906EA" + Environment.NewLine + "1234567890-0000000000-1111111111-2222222222");
            Assert.False(fonctions.GetAppLicence());
            Assert.Equal("1234567890-0000000000-1111111111-2222222222", fonctions.GetSaveLicFromFileId());
        }

        [Fact]
        public void LogPutsTheNewestLineFirstAndMovesAWeekOldLog()
        {
            string log = fonctions.GetAppDataPath() + "\\log_copyPaste.txt";
            string old = fonctions.GetAppDataPath() + "\\log_copyPaste_old.txt";
            File.Delete(log);
            File.Delete(old);
            fonctions.AddToLog("premier");
            fonctions.AddToLog("second");
            Assert.EndsWith(";second", File.ReadAllLines(log)[0]);

            // With a creation time eight days back the log counts as a week old, so the next entry
            // moves it, closed by an end marker, to the old file and starts a fresh log.
            File.SetCreationTime(log, DateTime.Today.AddDays(-8));
            fonctions.AddToLog("troisieme");
            Assert.EndsWith("; - Fin du fichier de log", File.ReadAllText(old));
            Assert.Contains("premier", File.ReadAllText(old));
            Assert.EndsWith(";troisieme", File.ReadAllLines(log)[0]);
            Assert.DoesNotContain("premier", File.ReadAllText(log));
        }
    }
}
