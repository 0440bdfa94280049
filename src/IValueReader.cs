using Npgsql;

namespace Lordetro.Em2s.TimeSeries.PostgreSql
{
    /// <summary>
    /// Reads a value directly from Npgsql reader without allocating intermediate objects.
    /// </summary>
    /// <typeparam name="TValue">Type of the value to read</typeparam>
    public interface IValueReader<out TValue>
    {
        /// <summary>
        /// Reads a value from the current row at the specified column index.
        /// </summary>
        /// <param name="reader">Npgsql reader positioned at current row</param>
        /// <param name="columnIndex">Column index to read</param>
        /// <returns>The read value</returns>
        TValue ReadValue(NpgsqlDataReader reader, int columnIndex);
    }
}
