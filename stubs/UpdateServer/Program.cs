// Stand-in for the update server that SwUpdateManager (017) asks, which can't be had here. It serves
// a folder of version zips, <folder>/<swId>/<version>.zip, on 127.0.0.1 only:
//   GET /ActiveVersion?swId=S              -> the highest <version> of S, as plain text
//   GET /DownloadSw?swId=S&swVersion=V     -> the bytes of <folder>/S/V.zip
// A request whose x-api-key header is not the given key gets 401.
// Usage: UpdateServer <zip folder> <api key> [port, default 5080]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace UpdateServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string folder = args[0], key = args[1];
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{(args.Length > 2 ? args[2] : "5080")}/");
            listener.Start();
            Console.WriteLine("Update server listening on " + listener.Prefixes.First());
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var response = context.Response;
                string swDir = Path.Combine(folder, Path.GetFileName(request.QueryString["swId"] ?? ""));
                string version = Path.GetFileName(request.QueryString["swVersion"] ?? "");
                Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery}");
                byte[] body;
                if (request.Headers["x-api-key"] != key)
                {
                    response.StatusCode = 401;
                    body = Encoding.UTF8.GetBytes("Invalid API key");
                }
                else if (request.Url.AbsolutePath == "/ActiveVersion" && Directory.Exists(swDir)
                    && Directory.GetFiles(swDir, "*.zip").Length > 0)
                {
                    body = Encoding.UTF8.GetBytes(Directory.GetFiles(swDir, "*.zip").Select(Path.GetFileNameWithoutExtension)
                        .OrderBy(v => Version.TryParse(v, out var parsed) ? parsed : new Version()).Last());
                }
                else if (request.Url.AbsolutePath == "/DownloadSw" && File.Exists(Path.Combine(swDir, version + ".zip")))
                {
                    body = File.ReadAllBytes(Path.Combine(swDir, version + ".zip"));
                }
                else
                {
                    response.StatusCode = 404;
                    body = Encoding.UTF8.GetBytes("Not found");
                }
                response.OutputStream.Write(body);
                response.Close();
            }
        }
    }
}
