/*
 * Checks that CsvImporter turns CSV text into a header row and data rows. The tests cover quoted
 * fields, multi-line records, a chosen separator, a byte order mark and rows it cannot parse. Each
 * test goes through Extract, which feeds the text to the importer from memory, so the asserts read
 * Payload.Header, Payload.Data, Errors and the collected progress events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SELVEREN.Common;
using SELVEREN.Common.Csv;
using Xunit;

namespace Tests.Common
{
    public class CsvImporterTests
    {
        /// <summary>
        /// Prepends the UTF-8 preamble when bom is set, so the reader sees the same bytes as a file
        /// saved with a byte order mark. The handler is attached before ExtractCsvPayload runs, so
        /// every progress event is captured; when no list is passed, the events are dropped.
        /// </summary>
        private static CsvExtraction Extract(string text, List<ProgressEventArgs> progress = null, bool bom = false, string separator = ",")
        {
            var bytes = (bom ? Encoding.UTF8.GetPreamble() : new byte[0]).Concat(Encoding.UTF8.GetBytes(text)).ToArray();
            var importer = new CsvImporter(new StreamReader(new MemoryStream(bytes)), separator);
            importer.ProgressChanged += (s, e) => progress?.Add(e);
            return importer.ExtractCsvPayload();
        }

        [Fact]
        public void UnquotesFieldsWithCommasAndDoubledQuotes()
        {
            // The header row never appears in Data. The quoted comma stays inside its field, and
            // each doubled quote comes back as one quote.
            var result = Extract("Name,Company,Qty\n1,\"A, Inc.\",3\n2,\"Say \"\"hi\"\"\",4");
            Assert.Empty(result.Errors);
            Assert.Equal(new[] { new[] { "1", "A, Inc.", "3" }, new[] { "2", "Say \"hi\"", "4" } }, result.Payload.Data);
        }

        [Fact]
        public void KeepsRowsAfterBlankLineAndLoneQuoteField()
        {
            // The empty line yields neither a row nor an error. A line that starts with a lone
            // quote keeps that quote as a literal field.
            var result = Extract("Name,Qty\n1,2\n\n\",3\n4,5");
            Assert.Empty(result.Errors);
            Assert.Equal(new[] { new[] { "1", "2" }, new[] { "\"", "3" }, new[] { "4", "5" } }, result.Payload.Data);
        }

        [Fact]
        public void SplitsOnPipeSeparator()
        {
            var result = Extract("Name|Qty\n1|\"a|b\"", separator: "|");
            Assert.Equal(new[] { "Name", "Qty" }, result.Payload.Header);
            Assert.Equal(new[] { new[] { "1", "a|b" } }, result.Payload.Data);
        }

        [Fact]
        public void JoinsMultiLineRecordAndGoesOn()
        {
            var result = Extract("Name,Company,Qty\n1,\"Succeeded,\n Inc.\",42\n2,Plain,7");
            Assert.Empty(result.Errors);
            // The line break inside the quotes comes back as Environment.NewLine, not as the \n of
            // the input, and the next line is still read as its own row.
            Assert.Equal(new[] { new[] { "1", "Succeeded," + Environment.NewLine + " Inc.", "42" }, new[] { "2", "Plain", "7" } }, result.Payload.Data);
        }

        [Fact]
        public void JoinsMultiLineLastField()
        {
            var result = Extract("Name,Company\n1,\"Succeeded,\n Inc.\"\n2,Plain");
            Assert.Empty(result.Errors);
            Assert.Equal(new[] { new[] { "1", "Succeeded," + Environment.NewLine + " Inc." }, new[] { "2", "Plain" } }, result.Payload.Data);
        }

        [Fact]
        public void ReportsBadRowWithLineNumberAndProgress()
        {
            var progress = new List<ProgressEventArgs>();
            var result = Extract("Name,Qty\n1,\"open\n2,x", progress);
            var error = Assert.Single(result.Errors);
            Assert.Equal(new[] { 2 }, error.LineNumbers);
            Assert.Equal("1,\"open", error.Data);
            Assert.Equal(new[] { new[] { "2", "x" } }, result.Payload.Data);
            Assert.Equal((1L, 3L), (progress.First().CurrentWork, progress.First().TotalWork));
            Assert.Equal(100, progress.Last().ProgressPercent);
        }

        [Fact]
        public void SkipsByteOrderMarkInHeader()
        {
            var result = Extract("Name,Qty\n1,2", bom: true);
            Assert.Equal("Name", result.Payload.Header[0]);
            // A blank line before the header is skipped as well.
            Assert.Equal("Name", Extract("\nName,Qty\n1,2", bom: true).Payload.Header[0]);
        }
    }
}
