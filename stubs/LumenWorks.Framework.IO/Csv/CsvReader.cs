// A small replacement for LumenWorks CSV (LumenWorks.Framework.IO.Csv), written from the project's
// calls; the parsing is handed on to the CsvHelper package.
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>Reads a delimited text record by record, with the first line as headers when asked.</summary>
    public class CsvReader : IDisposable
    {
        private readonly CsvParser _parser;
        private readonly string[] _headers;
        private string[] _record;
        private bool _firstRecordRead;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            _parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = delimiter.ToString(),
                HasHeaderRecord = hasHeaders,
            });
            CurrentRecordIndex = -1;
            if (hasHeaders)
            {
                _headers = _parser.Read() ? _parser.Record : new string[0];
                FieldCount = _headers.Length;
            }
            else
            {
                _headers = new string[0];
                // Without headers the first record tells the field count; it is handed out first.
                _firstRecordRead = _parser.Read();
                _record = _firstRecordRead ? _parser.Record : null;
                FieldCount = _record?.Length ?? 0;
            }
        }

        /// <summary>The number of fields each record has.</summary>
        public int FieldCount { get; }

        /// <summary>The zero-based index of the current record, headers not counted; -1 before the first.</summary>
        public long CurrentRecordIndex { get; private set; }

        public string[] GetFieldHeaders()
        {
            return (string[])_headers.Clone();
        }

        /// <summary>Moves to the next record; false at the end. A record with another field count is an error.</summary>
        public bool ReadNextRecord()
        {
            if (_firstRecordRead)
                _firstRecordRead = false;
            else if (_parser.Read())
                _record = _parser.Record;
            else
                return false;

            CurrentRecordIndex++;
            if (_record.Length != FieldCount)
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "Record {0} has {1} fields where {2} were expected.", CurrentRecordIndex, _record.Length, FieldCount));
            return true;
        }

        public string this[int field]
        {
            get
            {
                if (_record == null || CurrentRecordIndex < 0)
                    throw new InvalidOperationException("No record has been read.");
                return _record[field];
            }
        }

        public void Dispose()
        {
            _parser.Dispose();
        }
    }
}
