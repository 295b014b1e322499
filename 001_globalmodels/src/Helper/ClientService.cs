/*
 * Sends requests as JSON over HTTP and turns the replies into row lists, writing failures to daily
 * text logs under the application folder. GetDataFromService does the core work: it serializes a
 * ClientRequest, posts it, and returns a ResultConnect holding either the deserialized responses
 * or formatted error strings. Both GetQueryFromService overloads build petitions for it, then read
 * rows out of the result and log any errors. GetService and GetFileFromService post raw JSON
 * instead: the first returns the body as text, the second saves it to a new temporary file. The
 * nested classes carry the error, result and query shapes these methods exchange.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace global.models.Helper
{
    public class ClientService
    {
        /// <summary>
        /// Appends the message as one line to a file in the AppLogs folder under the base
        /// directory, creating the folder and file on first use; every call opens and closes the
        /// file inside a using block, so nothing stays open between calls.
        /// </summary>
        public static void WriteLogToFile(string LogMessage, string NameRefer = "")
        {
            string folderName = AppDomain.CurrentDomain.BaseDirectory + @"\AppLogs";
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }
            // The name is the current date as ddMMyyyy followed by NameRefer, with no time part,
            // so all calls on one day with the same NameRefer share a file; an empty NameRefer
            // leaves the date alone as the name.
            string filepath = string.Format(AppDomain.CurrentDomain.BaseDirectory + @"\AppLogs\{0}{1}.txt", DateTime.Now.ToString("ddMMyyyy"), NameRefer);
            if (!File.Exists(filepath))
            {
                using (StreamWriter sw = File.CreateText(filepath))
                {
                    sw.WriteLine(LogMessage);
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(filepath))
                {
                    sw.WriteLine(LogMessage);
                }
            }
        }

        /// <summary>
        /// Returns a path for nameFile inside a new folder named by a fresh GUID under Temporal;
        /// only the folder is created, not the file, and each call gets its own folder, so equal
        /// file names from separate calls do not collide.
        /// </summary>
        public static string GetNamePathTempory(string nameFile)
        {
            string nameFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temporal", Guid.NewGuid().ToString());
            if (!System.IO.Directory.Exists(nameFolder)) System.IO.Directory.CreateDirectory(nameFolder);
            return System.IO.Path.Combine(nameFolder, nameFile);
        }

        /// <summary>
        /// Posts the serialized request to the service and wraps the outcome: callers treat an
        /// empty Errors list as success and then read Result, which holds one ClientResponse per
        /// petition.
        /// </summary>
        public static async Task<ResultConnect> GetDataFromService(Models.ClientRequest _clientRequest, string apiService = "", string nameService = "Service")
        {
            ResultConnect _resultConnect = new ResultConnect();
            List<Models.ClientResponse> _responseObj = new List<Models.ClientResponse>();
            List<Error> _errorObj = new List<Error>();

            try
            {
                // The serviceApi setting is used only when that key exists and the caller passed
                // no address; a non-empty apiService always wins.
                if (ConfigurationManager.AppSettings.AllKeys.Contains("serviceApi"))
                {
                    if (apiService.Length == 0)
                    {
                        apiService = ConfigurationManager.AppSettings["serviceApi"];
                    }
                }
                HttpClient client = new HttpClient();
                // The trailing slash makes nameService resolve beneath the base path; without it,
                // a base such as host/api would have its last segment replaced, and
                // host/api/Service would become host/Service.
                client.BaseAddress = new Uri(apiService + "/");
                string resultJson = "";

                string serializedItem = JsonConvert.SerializeObject(_clientRequest);
                var response = await client.PostAsync(nameService, new StringContent(serializedItem, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    resultJson = await response.Content.ReadAsStringAsync();
                    _responseObj = JsonConvert.DeserializeObject<List<Models.ClientResponse>>(resultJson);
                }
                else
                {
                    resultJson = await response.Content.ReadAsStringAsync();
                    // A non-success status is read as a JSON list of Error entries; a body in any
                    // other shape throws here and is caught below, so its message becomes the
                    // single error.
                    _errorObj = JsonConvert.DeserializeObject<List<Error>>(resultJson);
                    foreach (Error _error in _errorObj)
                    {
                        // For example, an entry with number 50 and message Timeout becomes
                        // "[50]-Timeout".
                        _resultConnect.Errors.Add(string.Format("[{0}]-{1}", _error.number, _error.message));
                    }
                }
            }
            catch (Exception EX)
            {
                // Network, URI and JSON failures all land here, so this method reports them
                // through Errors and does not throw to its caller.
                _resultConnect.Errors.Add(EX.Message);
            }
            // Assigned on every path; after an error status or an exception it is still the empty
            // initial list.
            _resultConnect.Result = _responseObj;
            return _resultConnect;
        }

        /// <summary>
        /// Runs one named script: one petition holds a "script" item with queryName, plus one item
        /// per parameter, and the rows of the first response are returned. On any error the
        /// messages are logged as JSON to the day's file suffixed with queryName, and an empty list
        /// comes back, the same as a query that found no rows.
        /// </summary>
        public static async Task<List<Dictionary<string, object>>> GetQueryFromService(string queryName, Dictionary<string, object> queryParams = null, string apiService = "", string connectTo = "SRVSQL")
        {
            Models.ClientRequest _request = new Models.ClientRequest
            {
                connectTo = connectTo
            };
            Models.ClientRequest.Petition _petition = new Models.ClientRequest.Petition();
            _petition.add_item("script", queryName);
            if (queryParams != null) _petition.add_item(queryParams);
            _request.petitions.Add(_petition);
            // Only apiService is passed on, so the post goes to the default "Service" name.
            ResultConnect _resultConnect = await GetDataFromService(_request, apiService);

            if (_resultConnect.Errors.Count == 0)
            {
                return _resultConnect.Result[0].result.rows;
            }
            WriteLogToFile(JsonConvert.SerializeObject(_resultConnect.Errors), queryName);
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// Batches several queries into one request, one petition per QueryList with queryName as
        /// its token, and returns a dictionary from queryName to rows. Responses are paired with
        /// queries by position, so the service's reply order must follow the petition order; two
        /// entries with the same queryName make the final Add throw an ArgumentException.
        /// </summary>
        public static async Task<Dictionary<string, object>> GetQueryFromService(List<QueryList> QList, string apiService = "", string connectTo = "SRVSQL")
        {
            Models.ClientRequest _request = new Models.ClientRequest();
            _request.connectTo = connectTo;
            Dictionary<string, object> _result = new Dictionary<string, object>();

            foreach (QueryList MQuery in QList)
            {
                Models.ClientRequest.Petition _petition = new Models.ClientRequest.Petition();
                _petition.token = MQuery.queryName;
                _petition.add_item("script", MQuery.queryName);
                if (MQuery.queryParams != null) _petition.add_item(MQuery.queryParams);
                _request.petitions.Add(_petition);
            }
            ResultConnect _resultConnect = await GetDataFromService(_request, apiService);
            if (_resultConnect.Errors.Count == 0)
            {
                int MQueryIndex = -1;
                List<Models.ClientResponse> _response = _resultConnect.Result;
                foreach (QueryList MQuery in QList)
                {
                    MQueryIndex += 1;
                    // When columnsDisplay is set, every row gets an extra column that joins the
                    // listed columns' values with columnsSeparator; columns absent from a row are
                    // skipped without leaving an empty slot. For example, "code,name" on a row
                    // with code 7 and name Box, with the default ";" separator, gives "7;Box".
                    if (MQuery.columnsDisplay.Length>0)
                    {
                        // Comma, semicolon, pipe and hyphen all separate names here, so a column
                        // whose name contains one of them cannot be listed.
                        string[] _columnsRef = MQuery.columnsDisplay.Split(new char[] { ',', ';', '|', '-' });
                        foreach (Dictionary<string,object> row in _response[MQueryIndex].result.rows)
                        {
                            string nombre_mostrar = "";
                            foreach(string column in _columnsRef)
                            {
                                if (row.ContainsKey(column))
                                {
                                    if (nombre_mostrar.Length > 0) nombre_mostrar += MQuery.columnsSeparator;
                                    nombre_mostrar += Convert.ToString(row[column]);
                                }
                            }
                            // Writes into the response's own row dictionaries, overwriting any
                            // existing column named columnName, so the returned rows carry the
                            // joined value.
                            row[MQuery.columnName] = nombre_mostrar;
                        }
                    }
                    _result.Add(MQuery.queryName, _response[MQueryIndex].result.rows);
                }
                return _result;
            }
            // Errors from a batch are logged with no NameRefer, that is to the date-only file, and
            // the empty dictionary is returned.
            WriteLogToFile(JsonConvert.SerializeObject(_resultConnect.Errors));
            return _result;
        }


        /// <summary>
        /// Posts jsonService to the absolute urlService and returns the body as a string. A
        /// non-success status throws with the body as its message, and every exception is rethrown
        /// as a plain Exception carrying only that message.
        /// </summary>
        public static async Task<dynamic> GetService(string urlService, string jsonService)
        {
            dynamic resultService;
            try
            {
                HttpClient client = new HttpClient();

                var response = await client.PostAsync(urlService, new StringContent(jsonService, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    resultService = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    resultService = await response.Content.ReadAsStringAsync();
                    throw new Exception(resultService);
                }
            }
            catch (Exception EX)
            {
                throw new Exception(EX.Message);
            }
            return resultService;
        }

        /// <summary>
        /// Posts jsonService and saves the response body as a .pdf in a new temporary folder,
        /// returning its path. When the serviceFiles setting exists it always replaces apiService,
        /// unlike GetDataFromService. A non-success status writes nothing and returns an empty
        /// string; exceptions are rethrown as a plain Exception with the same message.
        /// </summary>
        public static async Task<string> GetFileFromService(string apiService = "", string nameService = "Service", string jsonService = "{}")
        {
            string nameFileLoad = "";
            try
            {
                if (ConfigurationManager.AppSettings.AllKeys.Contains("serviceFiles"))
                {
                    apiService = ConfigurationManager.AppSettings["serviceFiles"];
                }
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(apiService + "/");

                var response = await client.PostAsync(nameService, new StringContent(jsonService, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    // The name is the first 15 characters of a new GUID plus .pdf, placed in its
                    // own GUID folder by GetNamePathTempory.
                    nameFileLoad = GetNamePathTempory(Guid.NewGuid().ToString().Substring(0, 15) + ".pdf");
                    using (var file = File.Create(nameFileLoad))
                    {
                        var contentStream = await response.Content.ReadAsStreamAsync();
                        await contentStream.CopyToAsync(file);
                        await file.FlushAsync();
                    }
                }
            }
            catch (Exception EX)
            {
                throw new Exception(EX.Message);
            }
            return nameFileLoad;
        }


        public class Base64Upload
        {
            private string filename = "";
            private string base64 = null;

            public string Filename { get => filename; set => filename = value; }
            public string Base64 { get => base64; set => base64 = value; }
        }

        /// <summary>
        /// One entry of an error reply; GetDataFromService reads only number and message from it.
        /// </summary>
        public class Error
        {
            public string token = "";
            public int number = 0;
            public string type = "";
            public string origin = "";
            public string message = "";
            public string stackTrace = "";
        }


        public class ResultConnect
        {
            public List<Models.ClientResponse> Result = new List<Models.ClientResponse>();
            public List<string> Errors = new List<string>();
            public FileInfo ResultFileUpload = new FileInfo();

            public class FileInfo
            {
                public byte[] contentFile = null;
                public String pathFile = "";
                public String token = "";
                public String nameFile = "";
                public double length = 0;
            }
        }
        /// <summary>
        /// Describes one query for the batch overload; columnName, columnsDisplay and
        /// columnsSeparator control the optional joined column, and an empty columnsDisplay leaves
        /// the rows as returned.
        /// </summary>
        public class QueryList
        {
            public String queryName;
            public Dictionary<string, object> queryParams = null;
            public string columnName = "nombre_mostrar";
            public string columnsDisplay ="";
            public string columnsSeparator = ";";
        }
    }
}
