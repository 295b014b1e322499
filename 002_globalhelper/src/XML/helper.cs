/*
 * Turns a UBL invoice, credit note or debit note XML file into a flat dictionary of header fields,
 * line items and response fields. Search_node walks a node list depth-first, building slash-joined
 * paths of qualified node names and comparing each to the wanted path; it returns the first
 * match's text or, in Suma mode, the sum of all matches. Abrir_xml_fte loads the file once and
 * calls Search_node per field from the root's children, choosing paths by UBLVersionID and by the
 * root element's name.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using Newtonsoft.Json;

namespace global.helper.XML {
   public class Helper{
      
      /// <summary>
      /// Paths are relative to the given list and use the document's prefixes, e.g.
      /// "cac:TaxTotal/cbc:TaxAmount"; matching is exact text. In Default mode the first match in
      /// document order wins, and a match with empty text also ends the search and falls to
      /// default_text. A matching node is not searched further.
      /// </summary>
      public static string Search_node(XmlNodeList nodes, string search, string parent="", string default_text="", string mode_search="Default") {
         string search_text = "";
         List<decimal> listNodeSum = new List<decimal>();

         foreach (XmlNode node in nodes) {
            if (parent + node.Name == search) {
               if (mode_search == "Default") {
                  search_text = node.InnerText;
                  break;
               }else if(mode_search=="Suma"){
                  // Suma converts with invariant culture; non-numeric text throws FormatException.
                  listNodeSum.Add(Convert.ToDecimal(node.InnerText, CultureInfo.InvariantCulture));
               }
            }else if(node.ChildNodes.Count>0){
               // Recursive calls get an empty default, so an empty result means nothing found in
               // that subtree and the loop moves on to the next sibling.
               search_text = Search_node(node.ChildNodes, search, parent + node.Name + "/", "", mode_search);
               if (mode_search == "Default" && search_text.Length > 0) {
                  break;
               }else if(mode_search == "Suma" && search_text.Length > 0) {
                  listNodeSum.Add(Convert.ToDecimal(search_text, CultureInfo.InvariantCulture));
                  search_text = "";
               }
            }
         }

         // Totals keep decimal scale, e.g. matches 18.00 and 2.50 give "20.50".
         if (listNodeSum.Count>0) {
            decimal sum = listNodeSum.Sum();
            if (search_text.Length > 0) {
               sum += Convert.ToDecimal(search_text, CultureInfo.InvariantCulture);
            }
            search_text = sum.ToString(CultureInfo.InvariantCulture);      
         }

         // Only when nothing matched is default_text returned, e.g. "0.00" for a line with no tax
         // amount in Suma mode.
         if( search_text.Length==0 && listNodeSum.Count==0 ){
            search_text = default_text;
         }

         return search_text;
      }

      /// <summary>
      /// masterNode is a path prefix for ruc_fact and razonsocial_fact; passing
      /// cac:AccountingSupplierParty reads the same nodes as the supplier fields.
      /// </summary>
      public static Dictionary<string, object> Abrir_xml_fte(string path_filename, string masterNode) {
         Dictionary<string, object> dataXml = new Dictionary<string, object>();
         try {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver the loader does not fetch external DTDs or entities referenced by
            // the file.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(path_filename);
            // Lookups start at the root's children, so paths leave out the root element's own
            // name.
            dataXml.Add("version_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cbc:UBLVersionID", "", "", "Default"));
            dataXml.Add("num_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cbc:ID", "", "", "Default"));
            dataXml.Add("fecha_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cbc:IssueDate", "", "", "Default"));
            dataXml.Add("hora_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cbc:IssueTime", "", "", "Default"));
            dataXml.Add("fecha_fact_end", Search_node(xmlDocument.DocumentElement.ChildNodes, "cbc:DueDate", "", "", "Default"));
            dataXml.Add("moneda_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cbc:DocumentCurrencyCode", "", "", "Default"));
            // Both reference keys exist for every document type and are filled only for credit and
            // debit notes.
            dataXml.Add("num_fact_ref", "");
            dataXml.Add("tipo_fact_ref", "");
            string masterCode = xmlDocument.DocumentElement.Name;
            // The root element's name picks the document type: "07" for CreditNote, "08" for
            // DebitNote, otherwise the document's own InvoiceTypeCode.
            if (masterCode == "CreditNote") {
               dataXml.Add("tipo_fact", "07");
               dataXml["num_fact_ref"] = Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:BillingReference/cac:InvoiceDocumentReference/cbc:ID", "", "", "Default");
               dataXml["tipo_fact_ref"] = Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:BillingReference/cac:InvoiceDocumentReference/cbc:DocumentTypeCode", "", "", "Default");
            } else if (masterCode == "DebitNote") {
               dataXml.Add("tipo_fact", "08");
               dataXml["num_fact_ref"] = Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:BillingReference/cac:InvoiceDocumentReference/cbc:ID", "", "", "Default");
               dataXml["tipo_fact_ref"] = Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:BillingReference/cac:InvoiceDocumentReference/cbc:DocumentTypeCode", "", "", "Default");
            } else {
               dataXml.Add("tipo_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cbc:InvoiceTypeCode", "", "", "Default"));
            }
            
            // Only the exact text "2.1" takes the first branch; any other value, including an
            // empty one, uses the older paths.
            if( dataXml["version_fact"].ToString()=="2.1" ) {
               dataXml.Add("monto_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:LegalMonetaryTotal/cbc:PayableAmount", "", "0", "Default"));
               dataXml.Add("base_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:LegalMonetaryTotal/cbc:LineExtensionAmount", "", "0", "Default"));
               // Default mode takes the first TaxSubtotal's amount only.
               dataXml.Add("igv_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:TaxTotal/cac:TaxSubtotal/cbc:TaxAmount", "", "0", "Default"));
               dataXml.Add("ruc_supplier", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:AccountingSupplierParty/cac:Party/cac:PartyIdentification/cbc:ID", "", "", "Default"));
               dataXml.Add("ruc_customer", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:AccountingCustomerParty/cac:Party/cac:PartyIdentification/cbc:ID", "", "", "Default"));
               dataXml.Add("nombre_supplier", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName", "", "", "Default"));
               dataXml.Add("nombre_customer", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:AccountingCustomerParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName", "", "", "Default"));
               dataXml.Add("ruc_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, masterNode+"/cac:Party/cac:PartyIdentification/cbc:ID", "", "", "Default"));
               dataXml.Add("razonsocial_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, masterNode + "/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName", "", "", "Default"));
            } else {
               dataXml.Add("igv_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:TaxTotal/cbc:TaxAmount", "", "0", "Default"));
               dataXml.Add("monto_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:LegalMonetaryTotal/cbc:PayableAmount", "", "0", "Default"));
               // The older layout gives no line-extension total here, so the base is payable minus
               // tax, e.g. 118.00 and 18.00 give "100.00"; the "0" defaults keep missing amounts
               // convertible.
               double montofact = Convert.ToDouble(dataXml["monto_fact"], CultureInfo.InvariantCulture);
               double igvfact = Convert.ToDouble(dataXml["igv_fact"], CultureInfo.InvariantCulture);
               double basefact = montofact - igvfact;
               dataXml.Add("base_fact", basefact.ToString("0.00", CultureInfo.InvariantCulture));
               // These read the party's CustomerAssignedAccountID directly instead of
               // PartyIdentification.
               dataXml.Add("ruc_supplier", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:AccountingSupplierParty/cbc:CustomerAssignedAccountID", "", "", "Default"));
               dataXml.Add("ruc_customer", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:AccountingCustomerParty/cbc:CustomerAssignedAccountID", "", "", "Default"));
               dataXml.Add("nombre_supplier", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName", "", "", "Default"));
               dataXml.Add("nombre_customer", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:AccountingCustomerParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName", "", "", "Default"));
               dataXml.Add("ruc_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, masterNode + "/cbc:CustomerAssignedAccountID", "", "", "Default"));
               dataXml.Add("razonsocial_fact", Search_node(xmlDocument.DocumentElement.ChildNodes, masterNode + "/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName", "", "", "Default"));
            }

				List<Dictionary<string, object>> conceptosDict = new List<Dictionary<string, object>>();
				// Only direct children of the root are scanned; each element whose name contains
				// an invoice, credit-note or debit-note line tag yields one entry.
				foreach (XmlNode xnode in xmlDocument.DocumentElement.ChildNodes) {
					if( xnode.Name.Contains("cac:InvoiceLine") || xnode.Name.Contains("cac:CreditNoteLine") || xnode.Name.Contains("cac:DebitNoteLine")  ) {
                  var n_orden = Search_node(xnode.ChildNodes, "cbc:ID", "", "", "Default");
                  var n_cod_concepto = Search_node(xnode.ChildNodes, "cac:Item/cac:SellersItemIdentification/cbc:ID", "", "", "Default");
                  var n_concepto = Search_node(xnode.ChildNodes, "cac:Item/cbc:Description", "", "", "Default");
                  // Suma adds every tax amount under the line's subtotals, e.g. 18.00 and 0.00
                  // give "18.00"; with none it is "0.00".
                  var n_impuesto = Search_node(xnode.ChildNodes, "cac:TaxTotal/cac:TaxSubtotal/cbc:TaxAmount", "", "0.00", "Suma");
                  var n_baseImpuesto = Search_node(xnode.ChildNodes, "cac:TaxTotal/cac:TaxSubtotal/cbc:TaxableAmount", "", "", "Default");
                  var n_cantidad = Search_node(xnode.ChildNodes, "cbc:InvoicedQuantity", "", "1", "Default");
                  var n_precio = Search_node(xnode.ChildNodes, "cac:Price/cbc:PriceAmount", "", "0.00", "Default");
                  var n_AllowanceChargeReasonCode = Search_node(xnode.ChildNodes, "cac:AllowanceCharge/cbc:AllowanceChargeReasonCode", "", "00", "Default");
                  var n_AllowanceChargeMultiplierFactorNumeric = Search_node(xnode.ChildNodes, "cac:AllowanceCharge/cbc:MultiplierFactorNumeric", "", "0", "Default");
                  var n_AllowanceChargeAmount = Search_node(xnode.ChildNodes, "cac:AllowanceCharge/cbc:Amount", "", "0.00", "Default");
                  var n_AllowanceChargeBaseAmount = Search_node(xnode.ChildNodes, "cac:AllowanceCharge/cbc:BaseAmount", "", "0.00", "Default");
                  // Notes keep quantity under their own element, so the InvoicedQuantity read
                  // above is replaced, still defaulting to "1".
                  if (masterCode == "CreditNote") n_cantidad = Search_node(xnode.ChildNodes, "cbc:CreditedQuantity", "", "1", "Default");
                  if (masterCode == "DebitNote") n_cantidad = Search_node(xnode.ChildNodes, "cbc:DebitedQuantity", "", "1", "Default");
                  // Without a taxable amount, the unit price is used as the tax base.
                  if (n_baseImpuesto == "") {
                     n_baseImpuesto = Search_node(xnode.ChildNodes, "cac:Price/cbc:PriceAmount", "", "0.00", "Default");
                  }

                  // Values are the strings read above plus json_item, the whole line element
                  // serialized to JSON with its root name kept.
                  conceptosDict.Add(new Dictionary<string, object>() {
                     ["orden"] = n_orden, 
                     ["cod_concepto"] = n_cod_concepto, 
                     ["concepto"] = n_concepto, 
                     ["impuesto"] = n_impuesto, 
                     ["baseImpuesto"] = n_baseImpuesto, 
                     ["cantidad"] = n_cantidad, 
                     ["AllowanceChargeReasonCode"] = n_AllowanceChargeReasonCode, 
                     ["MultiplierFactorNumeric"] = n_AllowanceChargeMultiplierFactorNumeric, 
                     ["Amount"] = n_AllowanceChargeAmount, 
                     ["BaseAmount"] = n_AllowanceChargeBaseAmount, 
                     ["precio_item"] = n_precio, 
                     ["json_item"] = JsonConvert.SerializeXmlNode(xnode, Newtonsoft.Json.Formatting.None, false) 
                  });
					}
            }
            // The list is empty when the document has no line elements.
            dataXml.Add("conceptos", conceptosDict);

            // CDR PARAMETROS
            dataXml.Add("cdr_respuesta", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:DocumentResponse/cac:Response/cbc:Description", "", "", "Default"));
            // These response fields are empty strings when the document has no
            // cac:DocumentResponse.
            dataXml.Add("cdr_hash", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:DocumentResponse/cac:DocumentReference/cac:Attachment/cac:ExternalReference/cbc:DocumentHash", "", "", "Default"));
            dataXml.Add("cdr_ruc", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:DocumentResponse/cac:RecipientParty/cac:PartyIdentification/cbc:ID", "", "", "Default"));
            dataXml.Add("cdr_doc", Search_node(xmlDocument.DocumentElement.ChildNodes, "cac:DocumentResponse/cac:DocumentReference/cbc:ID", "", "", "Default"));
            dataXml.Add("c_empresa", "XXXXXXXXXX");
         } catch (Exception ex) {
            // Any failure, including a missing file or a non-numeric amount, is rethrown with the
            // same message and the original as InnerException; no partial dictionary is returned.
            throw new Exception(ex.Message, ex);
         }
         return dataXml;
      }

   }

}
