// Stand-in for the GUI front end, an outside program that can't be had here (no screen). It
// connects to the IPCManager's named pipe arkguisocket.Pipe, reads one command a line from stdin,
// sends it as a frame and prints the decoded reply ("reply ...") and every KG_ArtifactEvent
// ("event <artNum> <evt> ...") one a line on stdout. When its input ends it disconnects.
//   get <type> <id> [param]           KG_GetArtifacts
//   methods <artNum>                  KG_GetArtifactCommands
//   call <artNum> <method> [args...]  KG_CallArtifactMethod; method by index or name, the argument
//                                     types come from the artifact's method list; arrays as a,b,c
//   frame <packType> [hex payload]    any frame as it stands
// Frame (little-endian): u32 packNo, u16 type, i32 length, payload; string = i32 length + UTF-8.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GuiStandIn
{
    record Param(string Name, byte Type, byte Array);
    record Method(ushort Index, string Name, List<Param> Params);

    class Program
    {
        static readonly BlockingCollection<(ushort Type, byte[] Data)> replies = new();
        static readonly Dictionary<ushort, List<Method>> methods = new();
        static readonly object output = new();
        static NamedPipeClientStream pipe;
        static uint packNo;

        static int Main()
        {
            pipe = new NamedPipeClientStream(".", "arkguisocket.Pipe", PipeDirection.InOut);
            pipe.Connect(60000);
            Print("connected");
            new System.Threading.Thread(Reader) { IsBackground = true }.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
                try
                {
                    if (words.Count > 0)
                        Print(Command(words));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException)
                {
                    Print(e.Message);
                }
                catch (EndOfStreamException)
                {
                    Print("could not read the reply");
                }
            }
            pipe.Dispose();
            return 0;
        }

        static string Command(List<string> w)
        {
            var body = new BinaryWriter(new MemoryStream());
            switch (w[0])
            {
                case "get":
                    WriteString(body, w[2]);
                    WriteString(body, w[1]);
                    WriteString(body, w.Count > 3 ? w[3] : "");
                    var artifact = new BinaryReader(new MemoryStream(Request(10, body)));
                    if (artifact.BaseStream.Length == 0)
                        return "reply empty";
                    artifact.ReadBytes(6);
                    ushort artNum = artifact.ReadUInt16();
                    string id = ReadString(artifact), type = ReadString(artifact);
                    return $"reply artifact {artNum} {type}/{id} param={ReadString(artifact)}";
                case "methods":
                    var list = Methods(ushort.Parse(w[1]));
                    return list == null ? "reply empty" : $"reply methods {list.Count}" + string.Concat(list.Select(m =>
                        $" | {m.Index} {m.Name}({string.Join(", ", m.Params.Select(p => p.Name + " " + TypeName(p.Type) + (p.Array == 255 ? "[]" : "")))})"));
                case "call":
                    ushort art = ushort.Parse(w[1]);
                    if (!methods.ContainsKey(art))
                        Methods(art);
                    var method = methods.GetValueOrDefault(art)?.FirstOrDefault(m => m.Name == w[2] || m.Index.ToString() == w[2])
                        ?? throw new ArgumentException("usage: artifact " + art + " has no method " + w[2]);
                    if (w.Count - 3 != method.Params.Count)
                        throw new ArgumentException($"usage: {method.Name} takes {method.Params.Count} arguments");
                    body.Write(art);
                    body.Write(method.Index);
                    body.Write((ushort)(w.Count - 3));
                    for (ushort i = 0; i < w.Count - 3; i++)
                    {
                        var p = method.Params[i];
                        body.Write(i);
                        body.Write(p.Type);
                        body.Write(p.Array);
                        if (p.Array == 0)
                            WriteValue(body, p.Type, w[i + 3]);
                        else
                        {
                            var items = w[i + 3].Split(',', StringSplitOptions.RemoveEmptyEntries);
                            body.Write((uint)items.Length);
                            body.Write(p.Type);
                            foreach (var item in items)
                                WriteValue(body, p.Type, item);
                        }
                    }
                    return Reply(Request(12, body));
                case "frame":
                    body.Write(Convert.FromHexString(w.Count > 2 ? w[2] : ""));
                    return Reply(Request(ushort.Parse(w[1]), body));
                default:
                    throw new ArgumentException("usage: get <type> <id> [param] | methods <artNum> | call <artNum> <method> [args] | frame <packType> [hex]");
            }
        }

        static List<Method> Methods(ushort art)
        {
            var r = new BinaryReader(new MemoryStream(Request(11, new BinaryWriter(new MemoryStream()), art)));
            if (r.BaseStream.Length == 0)
                return null;
            r.ReadUInt32();
            var list = new List<Method>();
            for (int n = r.ReadUInt16(); n > 0; n--)
            {
                var method = new Method(r.ReadUInt16(), ReadString(r), new List<Param>());
                for (int k = r.ReadUInt16(); k > 0; k--)
                {
                    r.ReadUInt16();
                    method.Params.Add(new Param(ReadString(r), r.ReadByte(), r.ReadByte()));
                }
                list.Add(method);
            }
            return methods[art] = list;
        }

        /// <summary>Sends one frame and waits for its reply (type 1) or error (type 2).</summary>
        static byte[] Request(ushort type, BinaryWriter body, ushort? art = null)
        {
            if (art != null)
                body.Write(art.Value);
            byte[] data = ((MemoryStream)body.BaseStream).ToArray();
            var frame = new BinaryWriter(new MemoryStream());
            frame.Write(++packNo);
            frame.Write(type);
            frame.Write(data.Length);
            frame.Write(data);
            pipe.Write(((MemoryStream)frame.BaseStream).ToArray());
            pipe.Flush();
            if (!replies.TryTake(out var reply, 10000))
                throw new InvalidOperationException("reply timeout");
            if (reply.Type != 1)
                throw new InvalidOperationException(Reply(reply));
            return reply.Data;
        }

        static string Reply(byte[] data) => data.Length == 0 ? "reply empty" : "reply " + Convert.ToHexString(data);

        static string Reply((ushort Type, byte[] Data) reply) =>
            reply.Type == 2 ? "reply error " + BitConverter.ToUInt16(reply.Data) : $"reply type {reply.Type} {Convert.ToHexString(reply.Data)}";

        static void Reader()
        {
            var r = new BinaryReader(pipe);
            try
            {
                while (true)
                {
                    r.ReadUInt32();
                    ushort type = r.ReadUInt16();
                    byte[] data = r.ReadBytes(r.ReadInt32());
                    if (type == 13)
                        Print(Event(new BinaryReader(new MemoryStream(data))));
                    else
                        replies.Add((type, data));
                }
            }
            catch (EndOfStreamException)
            {
                Print("disconnected");
                Environment.Exit(0);
            }
        }

        static string Event(BinaryReader r)
        {
            string text = "event " + r.ReadUInt16();
            byte evt = r.ReadByte();
            text += " " + evt;
            if (evt == 6 || evt == 7)
                return text;
            byte mode = r.ReadByte();
            if (mode != 0)
                return text + $" shared-memory mode={mode} size={r.ReadInt32()}";
            switch (evt)
            {
                case 1:
                    for (int keys = r.ReadInt16(); keys > 0; keys--)
                    {
                        text += $" ({r.ReadInt16()},{r.ReadUInt32()}) =";
                        for (int items = r.ReadInt32(); items > 0; items--)
                            text += $" {r.ReadByte()}:{ReadValue(r, r.ReadUInt16())}";
                        text += ";";
                    }
                    return text;
                case 2:
                case 8:
                    return text + $" win={r.ReadUInt16()} json={ReadString(r)}";
                case 4:
                    return text + " json=" + ReadString(r);
                case 5:
                    return text + $" win={r.ReadUInt16()} style={r.ReadUInt16()} type={r.ReadInt16()} save={r.ReadBoolean()} filter={ReadString(r)} name={ReadString(r)}";
                default:
                    return text + " win=" + r.ReadUInt16();
            }
        }

        /// <summary>A value of an event 1 item: code 0 byte, 3 int, 4 uint, 16 double, 32 bool,
        /// 128 string; 0xFFxx an array of code xx (0xFFF0 an array of arrays).</summary>
        static string ReadValue(BinaryReader r, ushort code)
        {
            if (code >= 0xFF00)
            {
                var items = new List<string>();
                for (uint n = r.ReadUInt32(); n > 0; n--)
                    items.Add(ReadValue(r, code == 0xFFF0 ? r.ReadUInt16() : (ushort)(code & 0xFF)));
                return "[" + string.Join(",", items) + "]";
            }
            return code switch
            {
                0 => r.ReadByte().ToString(),
                3 => r.ReadInt32().ToString(),
                4 => r.ReadUInt32().ToString(),
                16 => r.ReadDouble().ToString(CultureInfo.InvariantCulture),
                32 => r.ReadBoolean().ToString(),
                128 => ReadString(r),
                _ => "?" + code
            };
        }

        static void WriteValue(BinaryWriter w, byte type, string value)
        {
            switch (type)
            {
                case 3: w.Write((uint)int.Parse(value)); break;
                case 16: w.Write(double.Parse(value, CultureInfo.InvariantCulture)); break;
                case 32: w.Write(value == "1" || value.ToLower() == "true"); break;
                case 128: WriteString(w, value); break;
            }
        }

        static string TypeName(byte type) => type switch { 3 => "int", 16 => "double", 32 => "bool", 128 => "string", 20 => "PhysicalValue", _ => type.ToString() };

        static void WriteString(BinaryWriter w, string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            w.Write(bytes.Length);
            w.Write(bytes);
        }

        static string ReadString(BinaryReader r) => Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));

        static void Print(string line)
        {
            lock (output)
                Console.WriteLine(line);
        }
    }
}
