// Converts a few values between units and imports a small CSV file, printing its rows and errors.
// Usage: dotnet run --project examples/CommonExample [-- file.csv]
using System;
using System.IO;
using System.Text;
using SELVEREN.Common.Csv;
using SELVEREN.Common.Units;

// Each line converts a sample value and prints it with the units' short names; the last line
// rounds to at most seven decimals.
Console.WriteLine($"2 {Unit.Pounds.ToShortString()} = {UnitConverter.ConvertValue(2.0, Unit.Pounds, Unit.Kilograms)} {Unit.Kilograms.ToShortString()}");
Console.WriteLine($"212 {Unit.Farenheit.ToShortString()} = {UnitConverter.ConvertValue(212.0, Unit.Farenheit, Unit.Celsius)} {Unit.Celsius.ToShortString()}");
Console.WriteLine($"60 {Unit.PoundsPerBushel.ToShortString()} = {UnitConverter.ConvertValue(60.0, Unit.PoundsPerBushel, Unit.KilogramsPerHectoliter):0.#######} {Unit.KilogramsPerHectoliter.ToShortString()}");

// With no argument, a built-in sample is used: a quoted comma, doubled quotes, and a quote left
// open in the last row.
var csv = args.Length > 0
    ? File.ReadAllText(args[0])
    : "Plot,Variety,Weight\n1,\"Hybrid A, early\",1000\n2,\"Hybrid \"\"B\"\"\",1100\n3,Broken \"row,900\n";
// The text is encoded as UTF-8 so that the importer reads it through a stream, whether it came
// from a file or from the sample.
using var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(csv)));
var extraction = new CsvImporter(reader, ",").ExtractCsvPayload();
Console.WriteLine(string.Join(" | ", extraction.Payload.Header));
foreach (var row in extraction.Payload.Data)
    Console.WriteLine(string.Join(" | ", row));
foreach (var error in extraction.Errors)
    Console.WriteLine($"error: {error}");
