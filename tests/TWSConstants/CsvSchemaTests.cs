/*
 * Works on a temp folder holding one CSV whose header mixes quoted and bare names separated by
 * semicolons. CsvSchema reads that header into field names, builds a section for schema.ini,
 * writes it, and reads a file's delimiter back from its Format line. Writing a section removes the
 * earlier section for the same file, keeps the other sections in order and appends the new one at
 * the end.
 */
using System;
using System.IO;
using System.Linq;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TWSConstants
{
    public class CsvSchemaTests : IDisposable
    {
        private readonly string _dir;

        public CsvSchemaTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "tws_csv_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            // The header quotes two names but not the third, so unquoting must handle both forms.
            File.WriteAllLines(Path.Combine(_dir, "Contacts.csv"), new[] { "\"Name\";\"Phone\";Mail", "Doe;123;d@x" });
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void GetFields_ReadsTheHeaderWithoutQuotes()
        {
            Assert.Equal(new[] { "Name", "Phone", "Mail" }, CsvSchema.GetFields(_dir, "Contacts.csv", ";"));
        }

        [Fact]
        public void GetSchema_BuildsTheSection()
        {
            string[] schema = CsvSchema.GetSchema(_dir, "Contacts.csv", ";");

            // There is one ColN line per header field, numbered from 1, each typed Char with width
            // 255.
            Assert.Equal(new[]
            {
                "[Contacts.csv]", "ColNameHeader=True", "Format=Delimited(;)", "MaxScanRows=70", "CharacterSet=OEM",
                "Col1=\"Name\" Char Width 255", "Col2=\"Phone\" Char Width 255", "Col3=\"Mail\" Char Width 255"
            }, schema);
        }

        [Fact]
        public void CreateSchema_ThenGetDelimiter_ReadsItBack()
        {
            CsvSchema.CreateSchema(_dir, "Contacts.csv", CsvSchema.GetSchema(_dir, "Contacts.csv", ";"));

            // The lookup ignores the case of the file name, and a file with no section gives null.
            Assert.Equal(";", CsvSchema.getDelimiter(_dir, "contacts.CSV"));
            Assert.Null(CsvSchema.getDelimiter(_dir, "Other.csv"));
        }

        [Fact]
        public void GetDelimiter_WithoutSchemaFile_IsNull()
        {
            // No schema.ini exists yet, so the result is null rather than an error.
            Assert.Null(CsvSchema.getDelimiter(_dir, "Contacts.csv"));
        }

        [Fact]
        public void CreateSchema_ReplacesOnlyTheFilesSection()
        {
            string ini = Path.Combine(_dir, "schema.ini");
            File.WriteAllLines(ini, new[] { "[A.csv]", "Format=Delimited(,)", "[Contacts.csv]", "Format=Delimited(|)", "[B.csv]", "Format=Delimited(\t)" });

            CsvSchema.CreateSchema(_dir, "Contacts.csv", new[] { "[Contacts.csv]", "Format=Delimited(;)" });

            // The old Contacts.csv section is removed from the middle, and the new one is appended
            // after B.csv.
            Assert.Equal(new[] { "[A.csv]", "Format=Delimited(,)", "[B.csv]", "Format=Delimited(\t)", "[Contacts.csv]", "Format=Delimited(;)" },
                File.ReadAllLines(ini));
            Assert.Equal(";", CsvSchema.getDelimiter(_dir, "Contacts.csv"));
            Assert.Equal(",", CsvSchema.getDelimiter(_dir, "A.csv"));
        }

        [Fact]
        public void CreateSchema_ReplacesASectionThatEndsTheFile()
        {
            string ini = Path.Combine(_dir, "schema.ini");
            File.WriteAllLines(ini, new[] { "[A.csv]", "Format=Delimited(,)", "[Contacts.csv]", "Format=Delimited(|)" });

            CsvSchema.CreateSchema(_dir, "Contacts.csv", new[] { "[Contacts.csv]", "Format=Delimited(;)" });

            // When the old section is last, removal must stop at the end of the file without
            // dropping A.csv.
            Assert.Equal(new[] { "[A.csv]", "Format=Delimited(,)", "[Contacts.csv]", "Format=Delimited(;)" }, File.ReadAllLines(ini));
        }
    }
}
