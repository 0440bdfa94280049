using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.DataSamples;

using Npgsql;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

/// <summary>
/// Represents a data sample value reader for produce <see cref="DataSample{T}"/> from a PostgreSQL binary data.
/// </summary>
/// <typeparam name="TValue">The value type to read.</typeparam>
public sealed class BinaryValueReader<TValue> : IValueReader<TValue>
{
    private readonly IDataSampleValueConverter<TValue> converter;
    public BinaryValueReader(IDataSampleValueConverter<TValue> converter)
    {
        this.converter = converter;
    }

    /// <inheritdoc/>
    public TValue ReadValue(NpgsqlDataReader reader, int columnIndex)
    {
        // The column is read whole as a byte array; how those bytes become a value is left
        // entirely to the injected converter.
        var bytes = reader.GetFieldValue<byte[]>(columnIndex);

        return converter.ConvertFrom(bytes);
    }
}
