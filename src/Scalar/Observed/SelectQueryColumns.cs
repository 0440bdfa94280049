namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed
{
    /// <summary>
    /// Constants for column ordinals in SELECT query.
    /// </summary>
    internal static class SelectQueryColumns
    {
        /// <summary>
        /// These ordinals must match the SELECT column order exactly; reordering the query's
        /// columns without updating these makes readers fetch the wrong fields.
        /// </summary>
        public const int TimeIndex = 0;          // time
        public const int UpdatedTimeIndex = 1;   // updated_time
        public const int StatusIndex = 2;        // status
        public const int ValueIndex = 3;         // value
        public const int QualityIndex = 4;       // quality
        public const int IsIgnoredIndex = 5;     // is_ignored
        public const int IsValidIndex = 6;       // is_valid
    }
}
