// Stand-in for the laboratory scale, which no machine here has: a "Mettler SICS" scale on TCP,
// as MainWindow talks to it when OPT_HTTP is OUI. Usage: ScaleStandIn <port>; it listens on
// 127.0.0.1 and takes the gross weight in grams from its console, one number a line.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
object gate = new object();
double gross = 0, zero = 0, tare = 0;

_ = Task.Run(() =>
{
    while (true)
    {
        TcpClient client = listener.AcceptTcpClient();
        _ = Task.Run(() => Serve(client));
    }
});

Console.WriteLine("Balance sur 127.0.0.1:" + args[0] + " ; tapez le poids brut en grammes, un nombre par ligne.");
string? line;
while ((line = Console.ReadLine()) != null)
{
    if (double.TryParse(line.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
        lock (gate) gross = value;
}
// Without a console, it goes on answering with the last weight.
Thread.Sleep(Timeout.Infinite);

// Answers each command line: SI with the net weight, T takes the current weight as the tare,
// Z takes the gross as the zero point and clears the tare.
void Serve(TcpClient client)
{
    using (client)
    {
        NetworkStream stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        string? command;
        while ((command = reader.ReadLine()) != null)
        {
            string reply;
            lock (gate)
            {
                switch (command.Trim())
                {
                    case "SI":
                        reply = "S S " + (gross - zero - tare).ToString("0.0###", CultureInfo.InvariantCulture).PadLeft(10) + " g\r\n";
                        break;
                    case "T":
                        tare = gross - zero;
                        reply = "OK\r\n";
                        break;
                    case "Z":
                        zero = gross;
                        tare = 0;
                        reply = "OK\r\n";
                        break;
                    default:
                        continue;
                }
            }
            stream.Write(Encoding.ASCII.GetBytes(reply));
        }
    }
}
