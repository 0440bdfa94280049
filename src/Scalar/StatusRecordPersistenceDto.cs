using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar
{
    /// <summary>
    /// Flat row shape for one status record as read from the database; the column-style names are
    /// kept on purpose.
    /// </summary>
    internal class StatusRecordPersistenceDto<T>
    {
        public DateTime? Status_Record_Updated_Time { get; set; }

        public bool Status_Record_Is_Valid { get; set; }
        
        public byte Status_Record_Quality { get; set; }
        
        public bool Status_Record_Is_Ignored { get; set; }
        
        /// <summary>
        /// Dapper sets no property for a NULL column, so only an unset value marks a missing value
        /// when converted.
        /// </summary>
        public T? Status_Record_Value { get => value; set { this.value = value; HasStatusRecordValue = true; } }
        internal bool HasStatusRecordValue { get; private set; }
        private T? value;

        /// <summary>
        /// Holds a status priority; conversion narrows it to a byte.
        /// </summary>
        public int Status_Record_Status { get; set; }
        
        /// <summary>
        /// JSON text of the record's tags, or null when it has none.
        /// </summary>
        public string? Status_Record_Tags { get; set; }
    }
}
