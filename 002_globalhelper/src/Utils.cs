/*
 * Static helpers for the application: guessing a value's type from text, reading files and JSON,
 * mapping physical to URL paths, reflection calls by name, string trimming, reversed-Base64 JSON
 * decoding, spelling invoice amounts in Spanish, daily logs, zip extraction, schedule checks and
 * runtime type tests. GetObjectJson reads through GetContentFile, GetObjBase64Reverse through
 * ReverseString and ConvertStringFromNumber through the recursive toText; logs and extracted files
 * go under the base directory.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Reflection;
using System.Web.Http;
using System.Web;
using System.ComponentModel;
using System.Text;
using System.IO.Compression;
using System.Globalization;


namespace global.helper {
    
    public static class Utils{
      /// <summary>
      /// Tries converters in the fixed order bool, decimal, double, int, DateTime and returns the
      /// first that parses, else string. Because decimal comes before int, "5" is reported as
      /// decimal, "true" as bool and "abc" as string.
      /// </summary>
      public static Type GetDataType(string str_eval) {
         Type dataType = str_eval.GetType();
         var lstTypes = new List<Type> { typeof(bool), typeof(decimal), typeof(double), typeof(int), typeof(DateTime) };
         foreach (var type in lstTypes) {
            TypeConverter tc = TypeDescriptor.GetConverter(type);
            if (tc != null) {
               try {
                  tc.ConvertFromString(str_eval);
                  dataType = type;
                  break;
               }
               catch { }
            } 
         }
         return dataType;
      }

      /// <summary>
      /// Any failure, including the default empty path or a missing file, yields "", so an error
      /// and an empty file look the same to callers.
      /// </summary>
      public static string GetContentFile(string _filePath="") {
         string dataFile = "";
         try {
            StreamReader lector = new StreamReader(_filePath);
            dataFile = lector.ReadToEnd();
            lector.Close();
         }
         catch{
            dataFile = "";
         }
         return dataFile;
      }

      public static object GetObjectJson(string _filePathJson="") {
         string dataJson = GetContentFile(_filePathJson);
         // Empty or unreadable files become "{}", so the caller gets an empty JSON object rather
         // than nothing.
         if (dataJson.Length==0) 
            dataJson = "{}";
         var Config = Newtonsoft.Json.JsonConvert.DeserializeObject(dataJson);
         return Config;
      }

      public static string GetUrlPath(string _filePath="") {
         // Maps the application root to its physical folder, lower-cases both sides, strips that
         // prefix and turns backslashes into slashes; if the root maps to c:\site,
         // C:\Site\Img\A.png becomes /img/a.png. Needs a live HttpContext.
         string pathDomain = HttpContext.Current.Server.MapPath(HttpContext.Current.Request.ApplicationPath).ToLower();
         return _filePath.ToLower().Replace(pathDomain,"").Replace("\\","/");
      }
      
      public enum CallByType{
         Method = 1,
         Get = 2,
         Set = 4,
         Let = 8
      }

		/// <summary>
		/// Get reads a property, passing args as index arguments; Set and Let assign args[0];
		/// Method invokes the public method found by name. Failures are rethrown as a plain
		/// Exception with the inner exception's message, so an error raised inside the invoked
		/// member shows its own text.
		/// </summary>
		public static object CallByName(object target, string methodName, CallByType callType, params object[] args) {
			try {
				if (callType == CallByType.Get) {
					return target.GetType().GetProperty(methodName).GetValue(target, args);
				}
				else if (callType == CallByType.Let || callType == CallByType.Set) {
					target.GetType().GetProperty(methodName).SetValue(target, args[0], null);
					return null;
				} else if (callType == CallByType.Method) {
					return target.GetType().GetMethod(methodName).Invoke(target, args);
				}
			} catch (Exception ex) {
				throw new Exception(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
			}
			return null;
		}

      public static string GetLeft(string _value, int _limit) {
         string valueFinal = _value;
         if( _value.Length > _limit ) {
            valueFinal = _value.Substring(0, _limit);
         }
         return valueFinal;
      }

      public static string GetRight(string _value, int _limit) {
         string valueFinal = _value;
         if (_value.Length > _limit) {
            valueFinal = _value.Substring((_value.Length-_limit), _limit);
         }
         return valueFinal;
      }

      public static string ReverseString(string s) {
         char[] arr = s.ToCharArray();
         Array.Reverse(arr);
         return new string(arr);
      }

      /// <summary>
      /// Expects Base64 text written backwards: it is reversed, decoded, read as UTF-8 and parsed
      /// as a JSON object; bad Base64 or JSON throws.
      /// </summary>
      public static Dictionary<string, Object> GetObjBase64Reverse(string base64Encode) {
         string dataBase64 = ReverseString(base64Encode);
         var valueBytes = System.Convert.FromBase64String(dataBase64);
         var valueJsonStr = System.Text.Encoding.UTF8.GetString(valueBytes);
         var ObjJson = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Object>>(valueJsonStr);
         return ObjJson;
      }

      /// <summary>
      /// Formats an amount for invoices as words plus cents over 100, reading it with a dot as the
      /// decimal separator as UBL documents write it; a negative amount starts with "MENOS".
      /// Unparseable input gives an empty string, not an exception.
      /// </summary>
      public static string ConvertStringFromNumber(string numero) {
         string descripcion;
			string nletra = "";
			long entero;
			int decimales;
         double val;
			try {
				// Invariant culture means a comma is read as a thousands separator, not a decimal
				// one, whatever the server culture.
				val = Convert.ToDouble(numero, CultureInfo.InvariantCulture);
			} catch {
				return "";
			}
			// Works on the absolute value so toText never sees a negative; the sign returns only
			// as the MENOS prefix, e.g. -1500.75 gives "MENOS MIL QUINIENTOS CON 75/100".
			entero = Convert.ToInt64(Math.Truncate(Math.Abs(val)));
			// Cents are rounded from the fraction and printed with two digits, e.g. 12.5 gives
			// "DOCE CON 50/100" and 3.05 gives "TRES CON 05/100".
			decimales = Convert.ToInt32(Math.Round((Math.Abs(val) - entero) * 100, 2));
			if (decimales > 0) {
				nletra = " CON " + decimales.ToString("00") + "/100";
			} else {
				nletra = " CON 00/100";
			}
			descripcion = (val < 0 ? "MENOS " : "") + toText(entero) + nletra;
         return descripcion;
      }

      /// <summary>
      /// Spells a whole number in upper-case Spanish by recursion: each branch handles one range
      /// and calls itself on the leading part and the remainder, so 345 becomes toText(300) + " " +
      /// toText(45), "TRESCIENTOS CUARENTA Y CINCO".
      /// </summary>
      static string toText(double value) {
         string Num2Text = "";
			value = Math.Truncate(value);
			// Exact words cover 0–15, round tens and irregular hundreds; 16–19 and 21–29 glue a
			// prefix to the unit (17 gives "DIECISIETE", 25 "VEINTICINCO"), while 31–99 join with
			// Y (45 gives "CUARENTA Y CINCO").
			if (value == 0) Num2Text = "CERO";
			else if (value == 1) Num2Text = "UNO";
			else if (value == 2) Num2Text = "DOS";
			else if (value == 3) Num2Text = "TRES";
			else if (value == 4) Num2Text = "CUATRO";
			else if (value == 5) Num2Text = "CINCO";
			else if (value == 6) Num2Text = "SEIS";
			else if (value == 7) Num2Text = "SIETE";
			else if (value == 8) Num2Text = "OCHO";
			else if (value == 9) Num2Text = "NUEVE";
			else if (value == 10) Num2Text = "DIEZ";
			else if (value == 11) Num2Text = "ONCE";
			else if (value == 12) Num2Text = "DOCE";
			else if (value == 13) Num2Text = "TRECE";
			else if (value == 14) Num2Text = "CATORCE";
			else if (value == 15) Num2Text = "QUINCE";
			else if (value < 20) Num2Text = "DIECI" + toText(value - 10);
			else if (value == 20) Num2Text = "VEINTE";
			else if (value < 30) Num2Text = "VEINTI" + toText(value - 20);
			else if (value == 30) Num2Text = "TREINTA";
			else if (value == 40) Num2Text = "CUARENTA";
			else if (value == 50) Num2Text = "CINCUENTA";
			else if (value == 60) Num2Text = "SESENTA";
			else if (value == 70) Num2Text = "SETENTA";
			else if (value == 80) Num2Text = "OCHENTA";
			else if (value == 90) Num2Text = "NOVENTA";
			else if (value < 100) Num2Text = toText(Math.Truncate(value / 10) * 10) + " Y " + toText(value % 10);
			else if (value == 100) Num2Text = "CIEN";
			else if (value < 200) Num2Text = "CIENTO " + toText(value - 100);
			else if ((value == 200) || (value == 300) || (value == 400) || (value == 600) || (value == 800)) Num2Text = toText(Math.Truncate(value / 100)) + "CIENTOS";
			else if (value == 500) Num2Text = "QUINIENTOS";
			else if (value == 700) Num2Text = "SETECIENTOS";
			else if (value == 900) Num2Text = "NOVECIENTOS";
			else if (value < 1000) Num2Text = toText(Math.Truncate(value / 100) * 100) + " " + toText(value % 100);
			else if (value == 1000) Num2Text = "MIL";
			else if (value < 2000) Num2Text = "MIL " + toText(value % 1000);
			else if (value < 1000000) {
				// From 2000 up the count of thousands is spelled first, e.g. 5200 gives "CINCO
				// MIL" then "DOSCIENTOS"; a zero remainder adds nothing, so 7000 stays "SIETE
				// MIL".
				Num2Text = toText(Math.Truncate(value / 1000)) + " MIL";
				if ((value % 1000) > 0) Num2Text = Num2Text + " " + toText(value % 1000);
			} else if (value == 1000000) Num2Text = "UN MILLON";
			else if (value < 2000000) Num2Text = "UN MILLON " + toText(value % 1000000);
			else if (value < 1000000000000) {
				Num2Text = toText(Math.Truncate(value / 1000000)) + " MILLONES";
				// The part below a million is added only when nonzero, so 3000000 is "TRES
				// MILLONES" and 2000001 is "DOS MILLONES UNO".
				if ((value - Math.Truncate(value / 1000000) * 1000000) > 0) Num2Text = Num2Text + " " + toText(value - Math.Truncate(value / 1000000) * 1000000);
			} else if (value == 1000000000000) Num2Text = "UN BILLON";
			else if (value < 2000000000000) Num2Text = "UN BILLON " + toText(value - Math.Truncate(value / 1000000000000) * 1000000000000);
			else {
				// A billion here is 10^12, a million millions; every larger value spells the count
				// of billions and then the remainder.
				Num2Text = toText(Math.Truncate(value / 1000000000000)) + " BILLONES";
				if ((value - Math.Truncate(value / 1000000000000) * 1000000000000) > 0) Num2Text = Num2Text + " " + toText(value - Math.Truncate(value / 1000000000000) * 1000000000000);
			}
			return Num2Text;
      }

      /// <summary>
      /// Appends one line to a per-day file in AppLogs under the base directory, named by the
      /// current day as ddMMyyyy followed by NameRefer, so each NameRefer value gets its own file
      /// per day.
      /// </summary>
      public static void WriteLogToFile(string LogMessage, string NameRefer = "") {
         String pathLog = AppDomain.CurrentDomain.BaseDirectory + "\\AppLogs";
         if (!Directory.Exists(pathLog)) {
            Directory.CreateDirectory(pathLog);
         }
         string path = string.Format(AppDomain.CurrentDomain.BaseDirectory + "\\AppLogs\\{0}{1}.txt", DateTime.Now.ToString("ddMMyyyy"), NameRefer);
         if (!File.Exists(path)) {
            using(StreamWriter w = File.CreateText(path)){
               w.WriteLine(LogMessage);
            }
         }else {
            using (StreamWriter w = File.AppendText(path)) {
               w.WriteLine(LogMessage);
            }
         }
      }

      /// <summary>
      /// Extracts every file entry flat into one Extract folder by entry name only; folder entries
      /// are skipped. Entries with the same name in different folders overwrite each other, and
      /// existing files are deleted first.
      /// </summary>
      public static List<string> GetFilesFromZip(MemoryStream dataZip) {
         String pathExtract = AppDomain.CurrentDomain.BaseDirectory + "\\Extract";
         if (!Directory.Exists(pathExtract)) {
            Directory.CreateDirectory(pathExtract);
         }
         List<string> lstFiles = new List<string>();
         // Reads from a fresh copy of the bytes, so the caller's stream and its position are left
         // untouched and disposing the archive closes only the copy.
         var stream = new MemoryStream(dataZip.ToArray());
         using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: false)) {
            foreach (var entry in archive.Entries) {
               if (entry.Name.Length == 0) continue;
               var pathDefine = pathExtract + "\\" + entry.Name;
               if (File.Exists(pathDefine))
                  File.Delete(pathDefine);
               entry.ExtractToFile(pathDefine);
               lstFiles.Add(pathDefine);
            }
         }

         return lstFiles;
      }

      /// <summary>
      /// For "CADA" the interval is a period: true when minutes since midnight divide evenly by it,
      /// e.g. "00:15" at 10:30 gives 630 % 15 = 0, true; a zero interval gives NaN and false. For
      /// "A LAS" it is today's time, true for that whole minute. Other types give false; a bad
      /// interval throws.
      /// </summary>
      public static bool ValidarIntervalo(string tipoIntervalo, string intervalo) {
         if (tipoIntervalo.ToUpper().Equals("CADA")) {
            double totalminlista = Math.Truncate(TimeSpan.Parse(intervalo).TotalMinutes);
            double totalminactual = Math.Truncate(DateTime.Now.TimeOfDay.TotalMinutes);
            if ((totalminactual % totalminlista) == 0)
               return true;
         } else if (tipoIntervalo.ToUpper().Equals("A LAS")) {
            DateTime horaHoy = DateTime.Today.Add(TimeSpan.Parse(intervalo));
            if (DateTime.Now.ToString("dd/MM/yyyy HH:mm").Equals(horaHoy.ToString("dd/MM/yyyy HH:mm")))
               return true;
         }
         return false;
      }

      public static bool IsConsolePresent() { 
         try { 
            int console = Console.WindowHeight; return true; 
         }
         catch { return false; } 
      }
      
      /// <summary>
      /// DateTime is never numeric, the listed numeric types and Boolean always are, and anything
      /// else counts when its text parses as a double in the current culture, e.g. "12.5" or a byte
      /// value.
      /// </summary>
      public static bool IsNumeric(object Expression) { 
         if (Expression == null || Expression is DateTime) return false; 
         if (Expression is Int16 || Expression is Int32 || Expression is Int64 || Expression is Decimal || Expression is Single || Expression is Double || Expression is Boolean) return true; 
         try { 
            if (Expression is string) double.Parse(Expression as string); 
            else double.Parse(Expression.ToString()); return true; 
         } catch { } return false; 
      }

      public static bool IsDictionary(object o){ 
         if (o == null) return false; 
         // IsAssignableFrom between open generic definitions holds only when they are the same, so
         // only a constructed Dictionary<,> passes; Hashtable, SortedDictionary and subclasses
         // give false.
         return o is System.Collections.IDictionary && o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(Dictionary<,>)); 
      }
      
      public static bool IsList(object o){ 
         if (o == null) return false; 
         // Same test for List<>: arrays and other IList types give false.
         return o is System.Collections.IList && o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>)); 
      }
   }

}
