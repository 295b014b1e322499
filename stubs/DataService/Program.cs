// Stand-in for the back end's data and file services, which run named queries on the company's SQL
// server and can't be had here. It answers global.models' ClientService from JSON tables in data/:
// POST Service runs each petition's "script" on data/<script>.json, POST Files sends data/<file>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using global.helper.Api;
using global.models.Models;
using Newtonsoft.Json;

namespace DataService
{
    public static class Program
    {
        static readonly string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            Start(prefix);
            Console.WriteLine("Data service stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on the prefix, such as http://127.0.0.1:5080/, on a background thread.</summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true) Answer(listener.GetContext());
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            try
            {
                if (path.EndsWith("/Service")) AnswerQueries(context.Response, JsonConvert.DeserializeObject<ClientRequest>(body));
                else if (path.EndsWith("/Files")) AnswerFile(context.Response, (string)JsonConvert.DeserializeObject<Dictionary<string, object>>(body)["file"]);
                else Write(context.Response, 404, new byte[0]);
            }
            catch (Exception ex)
            {
                Write(context.Response, 500, System.Text.Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        static void AnswerQueries(HttpListenerResponse response, ClientRequest request)
        {
            var answers = new List<ClientResponse>();
            foreach (ClientRequest.Petition petition in request.petitions)
            {
                string script = Convert.ToString(petition.items.First(item => item.name == "script").value);
                string table = Path.Combine(dataFolder, script + ".json");
                if (!File.Exists(table))
                {
                    var error = new ErrorResult.Error { number = 404, type = "script", origin = script, message = "No table for script " + script };
                    HttpResponseMessage errorResponse = new ErrorResult(error, new HttpRequestMessage()).ExecuteAsync(CancellationToken.None).Result;
                    Write(response, (int)errorResponse.StatusCode, errorResponse.Content.ReadAsByteArrayAsync().Result);
                    return;
                }
                var rows = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(File.ReadAllText(table));
                foreach (ClientRequest.Petition.ItemPetition filter in petition.items.Where(item => item.name != "script"))
                {
                    rows = rows.Where(row => row.ContainsKey(filter.name) && Convert.ToString(row[filter.name]) == Convert.ToString(filter.value)).ToList();
                }
                var answer = new ClientResponse { token = petition.token, endTime = DateTime.Now };
                answer.result.rows = rows;
                answer.result.rowsCount = rows.Count;
                answers.Add(answer);
            }
            Write(response, 200, System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answers)));
        }

        static void AnswerFile(HttpListenerResponse response, string name)
        {
            string file = Path.Combine(dataFolder, name);
            if (File.Exists(file)) Write(response, 200, File.ReadAllBytes(file));
            else Write(response, 404, new byte[0]);
        }

        static void Write(HttpListenerResponse response, int status, byte[] body)
        {
            response.StatusCode = status;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
