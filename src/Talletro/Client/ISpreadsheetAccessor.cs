/*
 * Reads and writes spreadsheet cells through either a file name or a stream. Cells are addressed
 * by an optional worksheet index and a starting row and column. Each method returns a bool result,
 * and each file-name overload has a stream counterpart.
 */
namespace Talletro.Client;

public interface ISpreadsheetAccessor
{
    /// <summary>
    /// Reads a block of cells as jagged string rows, with optional row and column counts.
    /// </summary>
    bool Read(string fileName, int? worksheetIndex, int rowIndex, int columnIndex, out string[][] values, int? rowCnt = default, int? columnCnt = default);
    bool Read(Stream stream, int? worksheetIndex, int rowIndex, int columnIndex, out string[][] values, int? rowCnt = default, int? columnCnt = default);
    /// <summary>
    /// Generic variant that yields typed items instead of raw string rows.
    /// </summary>
    bool Read<T>(string fileName, int? worksheetIndex, int rowIndex, int columnIndex, out IEnumerable<T> values, int? rowCnt = default, int? columnCnt = default);
    bool Read<T>(Stream stream, int? worksheetIndex, int rowIndex, int columnIndex, out IEnumerable<T> values, int? rowCnt = default, int? columnCnt = default);
    /// <summary>
    /// Writes an untyped data source, with an optional header row.
    /// </summary>
    bool Write(string fileName, int? worksheetIndex, int rowIndex, int columnIndex, object dataSource, bool showHeaders = false);
    bool Write(Stream stream, int? worksheetIndex, int rowIndex, int columnIndex, object dataSource, bool showHeaders = false);
    /// <summary>
    /// Writes explicit header names followed by rows of object values.
    /// </summary>
    bool Write(string fileName, int? worksheetIndex, int rowIndex, int columnIndex, string[] headers, object[][] values);
    bool Write(Stream stream, int? worksheetIndex, int rowIndex, int columnIndex, string[] headers, object[][] values);
    /// <summary>
    /// Typed-sequence variant of the data-source write.
    /// </summary>
    bool Write<T>(string fileName, int? worksheetIndex, int rowIndex, int columnIndex, IEnumerable<T> values, bool showHeaders = false);
    bool Write<T>(Stream stream, int? worksheetIndex, int rowIndex, int columnIndex, IEnumerable<T> values, bool showHeaders = false);
}
