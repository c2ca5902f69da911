using System.Globalization;
using bririZa.classes;
using Xunit;

namespace NorreLio.Tests
{
    [Collection("fonctions")]
    public class ScaleReplyTests
    {
        public ScaleReplyTests()
        {
            // The program's users run a French culture.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            // g_unite and g_separ are static, so each test sets them rather than relying on a
            // previous test.
            fonctions.g_unite = "g";
        }

        // As MainWindow.Receive and ReceiveHttp chain them.
        static string Read(string reply, string manufacturer, bool carat = false)
        {
            return fonctions.CleanDataWeight(fonctions.CleanDataArray(reply, manufacturer), carat);
        }

        [Theory]
        [InlineData("Radwag", "SI ?      12.35 g  \r\n")]
        [InlineData("Mettler MMR", "S S     12.35 g\r\n")]
        [InlineData("Mettler SICS", "S S     12.35 g\r\n")]
        [InlineData("Sartorius", "+    12.35 g  \r\n")]
        [InlineData("Précisa", "    12.35 g\r\n")]
        [InlineData("Autre", "12.35 g\r\n")]
        public void EachManufacturerReplyGivesTheWeight(string manufacturer, string reply)
        {
            fonctions.g_separ = "Virgule (,)";
            // Each manufacturer's framing (status prefix, sign, padding) reduces to the same
            // weight, written with the chosen comma.
            Assert.Equal("12,35 g", Read(reply, manufacturer));
        }

        [Fact]
        public void SeparatorCaratsAndUnreadableReplies()
        {
            fonctions.g_separ = "Virgule (,)";
            // Carats are grams divided by 0.2, whatever the unit of the reply: 1.2 kg = 1200 g =
            // 6000 ct.
            Assert.Equal("6000 ct", Read("1.2 kg\r\n", "Autre", true));
            fonctions.g_separ = "Point (.)";
            Assert.Equal("12.35 g", Read("S S     12.35 g\r\n", "Mettler SICS"));
            // A reply without a unit, or without a number, throws rather than giving a weight.
            Assert.ThrowsAny<Exception>(() => Read("12.35\r\n", "Mettler SICS"));
            Assert.ThrowsAny<Exception>(() => Read("ERREUR\r\n", "Autre", true));
            // A culture whose decimal separator is a point reads carats the same.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // 12.5 g / 0.2 = 62.5 ct.
            Assert.Equal("62.5 ct", Read("S S     12.5 g\r\n", "Mettler SICS", true));
        }
    }
}
