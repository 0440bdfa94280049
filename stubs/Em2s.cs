// Stand-in for the core time-series package (RallavikSystems.Em2s), which can't be had: only the
// members that this library calls, written from its callers. See README.md.
using System.Runtime.CompilerServices;

using Microsoft.EntityFrameworkCore;

namespace RallavikSystems.Em2s;

/// <summary>
/// Argument checks; each throws an argument exception naming the parameter.
/// </summary>
public static class ValidationHelper
{
    public static void IsNotNull(object? value, [CallerArgumentExpression(nameof(value))] string name = "")
    {
        if (value is null)
        {
            throw new ArgumentNullException(name);
        }
    }

    public static void IsValidId(Guid id, string name)
    {
        if (id == Guid.Empty)
        {
            throw new ArgumentException("The identifier must not be empty.", name);
        }
    }

    public static void IsValidId(int id, string name) => IsPositive(id, name);

    public static void IsPositive(int value, string name)
    {
        if (value <= 0)
        {
            throw new ArgumentOutOfRangeException(name, value, "The value must be positive.");
        }
    }

    public static void IsUtcDateTime(DateTime value, string name)
    {
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("The time must be UTC.", name);
        }
    }

    public static void HasNoMillisecond(DateTime value, string name)
    {
        if (value.Ticks % TimeSpan.TicksPerSecond != 0)
        {
            throw new ArgumentException("The time must be in whole seconds.", name);
        }
    }
}

public static class DateTimeHelper
{
    public static DateTime UtcMinValueInSeconds { get; } = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

    public static DateTime UtcMaxValueInSeconds { get; } =
        new(DateTime.MaxValue.Ticks - DateTime.MaxValue.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);

    /// <summary>
    /// Rounds to the nearest whole second, as a timestamp(0) column stores it; the kind is kept.
    /// </summary>
    public static DateTime RoundToSeconds(DateTime value)
    {
        var ticks = (value.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond;
        return new DateTime(Math.Min(ticks, UtcMaxValueInSeconds.Ticks), value.Kind);
    }
}

public static class EnumerableExtensions
{
    /// <summary>
    /// Cuts the sequence into blocks of at most <paramref name="blockSize"/> items.
    /// </summary>
    public static IEnumerable<IReadOnlyList<T>> Split<T>(this IEnumerable<T> source, int blockSize) => source.Chunk(blockSize);
}

public static class DbContextOptionsBuilderExtensions
{
    /// <summary>
    /// Uses PostgreSQL through Npgsql, with snake_case column names.
    /// </summary>
    public static DbContextOptionsBuilder UsePostgreSql(this DbContextOptionsBuilder builder, string connectionString)
        => builder.UseNpgsql(connectionString).UseSnakeCaseNamingConvention();
}
