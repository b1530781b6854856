// Stand-in for the analog path's serial units (heterodyne and shelf manager), which can't be had
// here. It answers gethet, sethet, calsetstate, calgetstate, gett, getpmon, setoscdp,
// storevalueoscdp and getoscdp in their command protocol on stdin/stdout: a command is a line
// ending in "\r", a reply is "\r\n", its data lines each followed by "\r\n", then "OK\r\n"; a
// command it doesn't know gets "\r\nERROR\r\n". Put it behind a pseudo-terminal with socat (see
// README):
//   socat pty,raw,echo=0,link=/tmp/apcu EXEC:"dotnet APCUUnits.dll"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace APCUUnits
{
    static class Program
    {
        static void Main()
        {
            // gethet fields: third mix refout refoutfreq refout1 extrefin extrefinfreq
            // stat_extrefin refin2 locker1 locker2 locktime pausetime.
            string[] het = "thirdoff intmix refoutoff 10mhz refout1off extrefinoff 10 stat_extrefinoff refin2off locked1 locked2 1000 1".Split(' ');
            // sethet sets these gethet fields, in its own order.
            int[] setHetFields = { 0, 1, 2, 3, 5, 6, 11, 12 };
            string calState = "pwrswoff spdt1off spdt2off snsoff led[NNNNN]";
            // The unit's readings: gett's seven temperatures t1 t2 t3 t4 tuno1 tuno2 tcpu, getpmon's
            // voltage of each of the four power channels.
            string temperatures = "25.5 26.0 27.5 24.0 31.0 30.5 45.0", voltages = "5.02 3.31 12.05 -5.01";
            // The oscillator trims of channels 1 and 2: rdac is the working value, eemem the stored one.
            var trims = new Dictionary<string, uint[]> { ["rdac"] = new uint[2], ["eemem"] = new uint[2] };
            int Channel(string word) => word == "1" ? 0 : word == "2" ? 1 : -1;
            Stream input = Console.OpenStandardInput(), output = Console.OpenStandardOutput();
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                    continue;
                }
                string[] words = line.ToString().Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                line.Clear();
                string[] data = null;
                switch (words.FirstOrDefault()?.ToLowerInvariant())
                {
                    case "gethet":
                        data = new[] { string.Join(" ", het) };
                        break;
                    case "sethet" when words.Length == setHetFields.Length + 1:
                        for (int i = 0; i < setHetFields.Length; i++)
                            het[setHetFields[i]] = words[i + 1];
                        data = new string[0];
                        break;
                    case "calsetstate" when words.Length == 6:
                        calState = string.Join(" ", words.Skip(1));
                        data = new string[0];
                        break;
                    case "calgetstate":
                        data = new[] { calState };
                        break;
                    case "gett":
                        data = new[] { temperatures };
                        break;
                    case "getpmon":
                        data = new[] { voltages };
                        break;
                    case "setoscdp" when words.Length == 5 && Channel(words[1]) >= 0 && trims.ContainsKey(words[2])
                        && uint.TryParse(words[4], NumberStyles.HexNumber, null, out uint trim):
                        trims[words[2]][Channel(words[1])] = trim;
                        data = new string[0];
                        break;
                    case "storevalueoscdp" when words.Length == 2 && Channel(words[1]) >= 0:
                        trims["eemem"][Channel(words[1])] = trims["rdac"][Channel(words[1])];
                        data = new string[0];
                        break;
                    case "getoscdp" when words.Length == 4 && Channel(words[1]) >= 0 && trims.ContainsKey(words[2]):
                        data = new[] { trims[words[2]][Channel(words[1])].ToString("x") };
                        break;
                }
                string reply = data == null ? "\r\nERROR\r\n" : "\r\n" + string.Concat(data.Select(d => d + "\r\n")) + "OK\r\n";
                output.Write(Encoding.ASCII.GetBytes(reply));
                output.Flush();
            }
        }
    }
}
