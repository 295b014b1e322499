/*
 * Describes one entry of the reply list that ClientService deserializes, with result.rows holding
 * records as column-name-to-value dictionaries that the query helpers hand back directly.
 */
using System;
using System.Collections.Generic;

namespace global.models.Models
{
    public class ClientResponse
    {
        public string databaseName { get; set; }
        public string serverName { get; set; }

        public string token = Guid.NewGuid().ToString();
        public Result result = new Result();

        public DateTime startTime = DateTime.Now;
        public DateTime endTime;
        public List<ClientRequest.Petition.ItemPetition> items = new List<ClientRequest.Petition.ItemPetition>();

        public class Result
        {
            /// <summary>
            /// Filled only from the reply; nothing here computes it from rows.
            /// </summary>
            public int rowsCount { get; set; }
            public List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            public Dictionary<string, object> cols = new Dictionary<string, object>();
        }
    }
}
