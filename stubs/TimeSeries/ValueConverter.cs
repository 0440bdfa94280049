// Stand-in for the core time-series package (RallavikSystems.Em2s), which can't be had: only the
// members that this library calls, written from its callers. See README.md.
namespace RallavikSystems.Em2s.TimeSeries.DataSamples;

/// <summary>
/// Turns a value into what is stored (a byte array for binary series) and back; handed in by the
/// library's caller.
/// </summary>
public interface IDataSampleValueConverter<T>
{
    object ConvertTo(T value);

    T ConvertFrom(object value);
}
