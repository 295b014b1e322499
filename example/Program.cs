using System;
using System.Collections.Generic;
using global.helper;
using global.helper.XML;
using global.models.Helper;

namespace example
{
    /// <summary>
    /// Usage: example QUERY [column=value ...] [invoice.xml]. Prints the rows that the data service
    /// answers for the query and, for an invoice, its number, total and total in words.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var queryParams = new Dictionary<string, object>();
            string invoice = null;
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split(new[] { '=' }, 2);
                if (pair.Length == 2) queryParams[pair[0]] = pair[1];
                else invoice = args[i];
            }

            foreach (Dictionary<string, object> row in ClientService.GetQueryFromService(args[0], queryParams).Result)
            {
                Console.WriteLine(string.Join(" | ", row.Values));
            }

            if (invoice != null)
            {
                Dictionary<string, object> xml = Helper.Abrir_xml_fte(invoice, "cac:AccountingCustomerParty");
                Console.WriteLine("{0}: {1} {2} ({3})", xml["num_fact"], xml["monto_fact"], xml["moneda_fact"], Utils.ConvertStringFromNumber(xml["monto_fact"].ToString()));
            }
        }
    }
}
