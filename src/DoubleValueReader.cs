using Npgsql;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

/// <summary>
/// Represents a data sample value reader for produce <see cref="DataSample{T}"/> from a PostgreSQL double data.
/// </summary>
public sealed class DoubleValueReader : IValueReader<double>
{
    /// <inheritdoc/>
    public double ReadValue(NpgsqlDataReader reader, int columnIndex)
    {
        // Assumes the column holds a double.
        return reader.GetDouble(columnIndex);
    }
}
