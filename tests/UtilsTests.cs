/*
 * Unit tests for the static helpers in global.helper.Utils: spelling an amount in Spanish words,
 * substring and reversal helpers, decoding a reversed Base64 JSON object, reading text and JSON
 * files, appending to a daily log file, extracting a zip, calling members by name, guessing types
 * and the schedule check ValidarIntervalo. Most tests work on values built in place; the log test
 * writes under the application base folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using global.helper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace global.tests
{
    public class UtilsTests
    {
        /// <summary>
        /// The cases pin the Spanish rules expected: cents as two digits over 100 even for whole
        /// amounts, single words for 17 and 25, Y only between tens and units, MIL with no UN
        /// before it, plural MILLONES, a leading MENOS for negatives, and an empty string for text
        /// that is not a number.
        /// </summary>
        [Theory]
        [InlineData("7", "SIETE CON 00/100")]
        [InlineData("17.5", "DIECISIETE CON 50/100")]
        [InlineData("3.05", "TRES CON 05/100")]
        [InlineData("45", "CUARENTA Y CINCO CON 00/100")]
        [InlineData("999.99", "NOVECIENTOS NOVENTA Y NUEVE CON 99/100")]
        [InlineData("1250", "MIL DOSCIENTOS CINCUENTA CON 00/100")]
        [InlineData("25000", "VEINTICINCO MIL CON 00/100")]
        [InlineData("2000000", "DOS MILLONES CON 00/100")]
        [InlineData("2000001", "DOS MILLONES UNO CON 00/100")]
        [InlineData("-12.5", "MENOS DOCE CON 50/100")]
        [InlineData("abc", "")]
        public void ConvertStringFromNumberSpellsTheAmount(string amount, string words)
        {
            Assert.Equal(words, Utils.ConvertStringFromNumber(amount));
        }

        [Fact]
        public void TextHelpers()
        {
            Assert.Equal("ABC", Utils.GetLeft("ABCDEF", 3));
            // A string shorter than the count is expected back whole rather than causing an
            // exception.
            Assert.Equal("AB", Utils.GetLeft("AB", 3));
            Assert.Equal("DEF", Utils.GetRight("ABCDEF", 3));
            Assert.Equal("cba", Utils.ReverseString("abc"));

            // The Base64 text is reversed before it is passed in, since GetObjBase64Reverse is
            // expected to undo the reversal, decode the Base64 and parse the JSON.
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"user\":\"ana\",\"id\":5}"));
            var obj = Utils.GetObjBase64Reverse(Utils.ReverseString(base64));
            Assert.Equal("ana", obj["user"]);
            // JSON integers come back as long, so the expected value is 5L; comparing with an int
            // 5 would fail.
            Assert.Equal(5L, obj["id"]);
        }

        [Fact]
        public void FileHelpers()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "{\"a\":1}");
            Assert.Equal("{\"a\":1}", Utils.GetContentFile(file));
            Assert.Equal(1, (int)((JObject)Utils.GetObjectJson(file))["a"]);
            // Missing files are expected to give an empty string and an empty JObject rather than
            // an exception.
            Assert.Equal("", Utils.GetContentFile(file + ".missing"));
            Assert.Empty((JObject)Utils.GetObjectJson(file + ".missing"));
        }

        [Fact]
        public void WriteLogToFileAppendsToTheDayFile()
        {
            string name = Guid.NewGuid().ToString("N");
            Utils.WriteLogToFile("first", name);
            Utils.WriteLogToFile("second", name);

            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppLogs", DateTime.Now.ToString("ddMMyyyy") + name + ".txt");
            // Two calls with the same name append to one file for the day, one line per message,
            // in call order.
            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(log));
        }

        [Fact]
        public void GetFilesFromZipExtractsEveryEntry()
        {
            var zip = new MemoryStream();
            // The third argument leaves the stream open after the archive is disposed; disposing
            // is what writes the zip's central directory, so the stream is complete only after
            // this block.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                // The directory entry has no data and is expected to be skipped, so only the two
                // files come back, in archive order.
                archive.CreateEntry("carpeta/");
                foreach (string entry in new[] { "uno.txt", "carpeta/dos.xml" })
                    using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
                        writer.Write("contenido " + entry);
            }

            List<string> files = Utils.GetFilesFromZip(zip);

            // Backslashes become slashes first so Path.GetFileName finds the name whichever
            // separator the helper puts in the paths.
            Assert.Equal(new[] { "uno.txt", "dos.xml" }, files.Select(f => Path.GetFileName(f.Replace('\\', '/'))));
            Assert.Equal("contenido carpeta/dos.xml", File.ReadAllText(files[1]));
        }

        public class Sample
        {
            public string Name { get; set; }
            public string Greet(string who) { return Name + " greets " + who; }
        }

        [Fact]
        public void CallByNameGetsSetsAndCalls()
        {
            var sample = new Sample();
            Utils.CallByName(sample, "Name", Utils.CallByType.Set, "Ana");
            Assert.Equal("Ana", Utils.CallByName(sample, "Name", Utils.CallByType.Get));
            Assert.Equal("Ana greets Luis", Utils.CallByName(sample, "Greet", Utils.CallByType.Method, "Luis"));
            // An unknown member name is expected to throw, of any exception type.
            Assert.ThrowsAny<Exception>(() => Utils.CallByName(sample, "Missing", Utils.CallByType.Get));
        }

        [Fact]
        public void TypeChecks()
        {
            Assert.Equal(typeof(bool), Utils.GetDataType("true"));
            // A whole number such as 12 is expected as decimal, not int, and an ISO date as
            // DateTime; text that fits none of these gives string.
            Assert.Equal(typeof(decimal), Utils.GetDataType("12"));
            Assert.Equal(typeof(DateTime), Utils.GetDataType("2024-03-05"));
            Assert.Equal(typeof(string), Utils.GetDataType("abc"));

            Assert.True(Utils.IsNumeric(5));
            Assert.True(Utils.IsNumeric("1.5"));
            Assert.False(Utils.IsNumeric("x"));
            // Strings count as numeric when they parse, as 1.5 does; a DateTime does not.
            Assert.False(Utils.IsNumeric(DateTime.Now));

            Assert.True(Utils.IsDictionary(new Dictionary<string, object>()));
            // Only generic dictionaries and lists are expected to count: a Hashtable and an array
            // are rejected.
            Assert.False(Utils.IsDictionary(new Hashtable()));
            Assert.True(Utils.IsList(new List<int>()));
            Assert.False(Utils.IsList(new int[0]));
        }

        [Fact]
        public void ValidarIntervalo()
        {
            // CADA with 00:01 is expected to hold at whatever time the test runs.
            Assert.True(Utils.ValidarIntervalo("CADA", "00:01"));
            // A LAS is expected to hold only at the given clock minute, so a time half an hour
            // ahead gives false.
            Assert.False(Utils.ValidarIntervalo("A LAS", DateTime.Now.AddMinutes(30).ToString("HH:mm")));
            string minute;
            bool now;
            // The loop repeats if the clock minute changed during the call, so the minute passed
            // in and the minute the helper reads agree; the lowercase mode name is expected to
            // work too.
            do
            {
                minute = DateTime.Now.ToString("HH:mm");
                now = Utils.ValidarIntervalo("a las", minute);
            } while (minute != DateTime.Now.ToString("HH:mm"));
            Assert.True(now);
        }
    }
}
