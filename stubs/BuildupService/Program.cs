// Replacement of the buildup web service, which is not to be had here. Started with a listening prefix on
// 127.0.0.1 and a folder, it answers GET /api/v1/getWallType?guid=G with the buildup file G.json from that
// folder, and 404 for a guid it has no file for.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace BuildupService
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the listening prefix, such as http://127.0.0.1:8085/, and the folder of buildup files.
        /// </summary>
        public static void Main(string[] args)
        {
            Thread service = Program.Start(args[0], args[1]);
            Console.WriteLine("Serving " + args[1] + " on " + args[0]);
            service.Join();
        }

        /// <summary>
        /// Answers requests on a background thread until the process ends.
        /// </summary>
        public static Thread Start(string prefix, string folder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();

            Thread service = new Thread(() =>
            {
                while (true)
                {
                    Program.Answer(listener.GetContext(), folder);
                }
            });
            service.IsBackground = true;
            service.Start();
            return service;
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            string guid = context.Request.QueryString["guid"];
            string path = Path.Combine(folder, guid + ".json");

            if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/api/v1/getWallType" && !string.IsNullOrEmpty(guid) && File.Exists(path))
            {
                byte[] buildup = File.ReadAllBytes(path);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(buildup, 0, buildup.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }

            context.Response.Close();
        }
    }
}
