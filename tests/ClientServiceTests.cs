using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using global.models.Helper;
using global.models.Models;
using Xunit;

namespace global.tests
{
    public class ClientServiceTests
    {
        static ClientServiceTests()
        {
            // HttpListener accepts only prefixes that end in a slash, hence the appended "/";
            // starting it once here avoids a second registration of the same prefix, which
            // HttpListener would refuse.
            DataService.Program.Start(ConfigurationManager.AppSettings["serviceApi"] + "/");
        }

        static ClientRequest.Petition Petition(string script, string column = null, object value = null)
        {
            var petition = new ClientRequest.Petition();
            petition.add_item("script", script);
            if (column != null) petition.add_item(column, value);
            return petition;
        }

        [Fact]
        public async Task GetDataFromServiceAnswersEachPetitionInOrder()
        {
            var request = new ClientRequest();
            request.petitions.Add(Petition("empresas", "ciudad", "LIMA"));
            request.petitions.Add(Petition("empresas", "ruc", 20600011122));

            ClientService.ResultConnect answer = await ClientService.GetDataFromService(request);

            Assert.Empty(answer.Errors);
            // Each answer carries its petition's token, so comparing the two token sequences
            // checks that answers come back in the order the petitions were sent.
            Assert.Equal(request.petitions.Select(p => p.token), answer.Result.Select(r => r.token));
            Assert.Equal(new[] { "PROVEEDOR SAC", "CLIENTE SRL" }, answer.Result[0].result.rows.Select(row => row["nombre"]));
            Assert.Equal(2, answer.Result[0].result.rowsCount);
            Assert.Equal("TRANSPORTES NORTE EIRL", Assert.Single(answer.Result[1].result.rows)["nombre"]);
        }

        [Fact]
        public async Task GetDataFromServiceCollectsErrors()
        {
            var request = new ClientRequest();
            request.petitions.Add(Petition("nada"));
            ClientService.ResultConnect answer = await ClientService.GetDataFromService(request);
            Assert.Equal("[404]-No table for script nada", Assert.Single(answer.Errors));
            Assert.Empty(answer.Result);

            // Port 1 on the loopback address normally has no listener, so the connection fails;
            // only some non-empty error text is expected, not a particular message.
            answer = await ClientService.GetDataFromService(request, "http://127.0.0.1:1");
            Assert.NotEmpty(Assert.Single(answer.Errors));
            Assert.Empty(answer.Result);
        }

        [Fact]
        public async Task GetQueryFromServiceReturnsTheRowsOrLogsTheError()
        {
            var rows = await ClientService.GetQueryFromService("empresas", new Dictionary<string, object> { ["ruc"] = "20512345678" });
            Assert.Equal("CLIENTE SRL", Assert.Single(rows)["nombre"]);

            // A fresh GUID suffix makes the log file name unique, so text appended by an earlier
            // run with the same query cannot satisfy the Contains check below.
            string query = "nada" + Guid.NewGuid().ToString("N");
            Assert.Empty(await ClientService.GetQueryFromService(query));
            // The log path is AppLogs under the base folder, named from the current day as
            // ddMMyyyy followed by the query name and .txt.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppLogs", DateTime.Now.ToString("ddMMyyyy") + query + ".txt");
            Assert.Contains("No table for script " + query, File.ReadAllText(log));
        }

        [Fact]
        public async Task GetQueryFromServiceJoinsTheDisplayColumns()
        {
            var queries = new List<ClientService.QueryList>
            {
                new ClientService.QueryList { queryName = "empresas", queryParams = new Dictionary<string, object> { ["ciudad"] = "TRUJILLO" }, columnsDisplay = "ruc,nombre", columnsSeparator = " - " },
            };
            Dictionary<string, object> result = await ClientService.GetQueryFromService(queries);

            var row = Assert.Single((List<Dictionary<string, object>>)result["empresas"]);
            // columnsDisplay lists ruc then nombre, and nombre_mostrar is expected to join their
            // values in that order with the " - " separator; the result dictionary is keyed by
            // queryName.
            Assert.Equal("20600011122 - TRANSPORTES NORTE EIRL", row["nombre_mostrar"]);
        }

        [Fact]
        public async Task GetServiceReturnsTheBodyOrThrowsIt()
        {
            string url = ConfigurationManager.AppSettings["serviceApi"] + "/Service";
            string body = await ClientService.GetService(url, "{\"petitions\":[{\"token\":\"t1\",\"items\":[{\"name\":\"script\",\"value\":\"empresas\"}]}]}");
            Assert.Contains("\"token\":\"t1\"", body);
            Assert.Contains("\"rowsCount\":3", body);

            var ex = await Assert.ThrowsAsync<Exception>(() => ClientService.GetService(url, "{\"petitions\":[{\"items\":[{\"name\":\"script\",\"value\":\"nada\"}]}]}"));
            Assert.Contains("No table for script nada", ex.Message);
        }

        [Fact]
        public async Task GetFileFromServiceSavesTheFile()
        {
            string path = await ClientService.GetFileFromService(nameService: "Files", jsonService: "{\"file\":\"empresas.json\"}");
            Assert.EndsWith(".pdf", path);
            Assert.Contains(Path.DirectorySeparatorChar + "Temporal" + Path.DirectorySeparatorChar, path);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "empresas.json")), File.ReadAllBytes(path));

            Assert.Equal("", await ClientService.GetFileFromService(nameService: "Files", jsonService: "{\"file\":\"none.pdf\"}"));
        }
    }
}
