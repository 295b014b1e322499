/*
 * Tests Helper.Abrir_xml_fte on the invoice and credit note files in the test data folder. The
 * second argument names the party whose tax number and name fill ruc_fact and razonsocial_fact:
 * the invoice is read with the customer party, the credit note with the supplier party. The result
 * is a flat dictionary of header strings plus a conceptos list with one dictionary per document
 * line, and amounts are expected as dot-decimal strings with two places. A missing file is
 * expected to throw with the IO error kept as the inner exception.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using global.helper.XML;
using Xunit;

namespace global.tests
{
    public class XmlTests
    {
        static string Data(string name) { return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", name); }

        [Fact]
        public void ReadsAnInvoiceOfUbl21()
        {
            var xml = Helper.Abrir_xml_fte(Data("invoice.xml"), "cac:AccountingCustomerParty");

            Assert.Equal("F001-123", xml["num_fact"]);
            Assert.Equal("2024-03-05", xml["fecha_fact"]);
            Assert.Equal("PEN", xml["moneda_fact"]);
            Assert.Equal("01", xml["tipo_fact"]);
            Assert.Equal("179.00", xml["monto_fact"]);
            Assert.Equal("27.00", xml["igv_fact"]);
            Assert.Equal("150.00", xml["base_fact"]);
            Assert.Equal("20512345678", xml["ruc_fact"]);
            Assert.Equal("CLIENTE SRL", xml["razonsocial_fact"]);
            // The supplier's number is expected even when the customer party is requested; it
            // equals the credit note's ruc_fact read through the supplier party.
            Assert.Equal("20100070970", xml["ruc_supplier"]);

            var lines = (List<Dictionary<string, object>>)xml["conceptos"];
            Assert.Equal(2, lines.Count);
            Assert.Equal("P-01", lines[0]["cod_concepto"]);
            Assert.Equal("Cuaderno", lines[0]["concepto"]);
            Assert.Equal("2", lines[0]["cantidad"]);
            // The first line's quantity 2 at 50.00 each matches its 100.00 base.
            Assert.Equal("20.00", lines[0]["impuesto"]);
            Assert.Equal("100.00", lines[0]["baseImpuesto"]);
            Assert.Equal("50.00", lines[0]["precio_item"]);
            Assert.Equal("9.00", lines[1]["impuesto"]);
            Assert.Equal("Lapicero", lines[1]["concepto"]);
        }

        [Fact]
        public void ReadsACreditNoteOfUbl20()
        {
            var xml = Helper.Abrir_xml_fte(Data("creditnote.xml"), "cac:AccountingSupplierParty");

            // The credit note is expected to carry the number and type of the document it refers
            // to, F001-123 and 01, which match the invoice read above.
            Assert.Equal("07", xml["tipo_fact"]);
            Assert.Equal("F001-123", xml["num_fact_ref"]);
            Assert.Equal("01", xml["tipo_fact_ref"]);
            Assert.Equal("USD", xml["moneda_fact"]);
            Assert.Equal("118.00", xml["monto_fact"]);
            Assert.Equal("18.00", xml["igv_fact"]);
            Assert.Equal("100.00", xml["base_fact"]);
            Assert.Equal("20100070970", xml["ruc_fact"]);
            Assert.Equal("PROVEEDOR SAC", xml["razonsocial_fact"]);

            var line = Assert.Single((List<Dictionary<string, object>>)xml["conceptos"]);
            Assert.Equal("3", line["cantidad"]);
            Assert.Equal("33.33", line["baseImpuesto"]);
        }

        [Fact]
        public void ReadsDotAmountsUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // es-ES uses a comma as decimal separator and a dot for thousands, so parsing 20.00
            // under this culture would give 2000; the test expects the dot amounts unchanged and
            // the words for 118.00.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                var invoice = Helper.Abrir_xml_fte(Data("invoice.xml"), "cac:AccountingCustomerParty");
                Assert.Equal("20.00", ((List<Dictionary<string, object>>)invoice["conceptos"])[0]["impuesto"]);

                var note = Helper.Abrir_xml_fte(Data("creditnote.xml"), "cac:AccountingSupplierParty");
                Assert.Equal("100.00", note["base_fact"]);
                Assert.Equal("CIENTO DIECIOCHO CON 00/100", global.helper.Utils.ConvertStringFromNumber(note["monto_fact"].ToString()));
            }
            finally
            {
                // Restores the thread's culture even when an assertion fails, so later tests on
                // the same thread are unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AMissingFileThrowsWithTheCause()
        {
            var ex = Assert.ThrowsAny<System.Exception>(() => Helper.Abrir_xml_fte(Data("none.xml"), "cac:AccountingCustomerParty"));
            // Any IOException subtype, such as FileNotFoundException, is accepted as the inner
            // exception that keeps the cause.
            Assert.IsAssignableFrom<IOException>(ex.InnerException);
        }
    }
}
