/*
 * Converts a stored scalar data sample row, together with its per-status records loaded alongside
 * it, into a DataSample builder. The base class builds the sample itself. This subclass then adds
 * at most one status record per StatusRecordPersistenceDto and parses each record's JSON tags when
 * tags are requested. ConvertToDataSampleFromSave copies Inserted_Time into Time before
 * converting, so a sample that was just saved reports its insertion time.
 */
using System.Text.Json;

using RallavikSystems.Em2s.TimeSeries;

using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar
{
    internal class DataSamplePersistenceDto<T> : DataSampleBasePersistenceDto<T>
    {
        public DataSamplePersistenceDto()
        {
            // Starts as an empty list, so a row with no status records enumerates nothing.
            StatusRecordPersistenceDtos = new List<StatusRecordPersistenceDto<T>>();
        }

        public int Instance_Id { get; set; }
        
        public List<StatusRecordPersistenceDto<T>> StatusRecordPersistenceDtos { get; set; }

        internal override DataSample<T> ConvertToDataSampleFromSave()
        {
            // Time is overwritten with Inserted_Time, and the conversion always includes both tags
            // and status records.
            Time = Inserted_Time;

            return ConvertToDataSample(true, true);
        }
        
        internal override DataSampleBuilder<T> ConvertToDataSample(bool includeTags, bool includeRecordByStatus)
        {
            // The base conversion produces the builder. Status records are added to it only when
            // includeRecordByStatus is set and the list is not null.
            DataSampleBuilder<T> dataSampleBuilder = base.ConvertToDataSample(includeTags, includeRecordByStatus);
            if (!includeRecordByStatus)
            {
                return dataSampleBuilder;
            }

            if (StatusRecordPersistenceDtos == null)
            {
                return dataSampleBuilder;
            }

            foreach (StatusRecordPersistenceDto<T> statusRecordPersistenceDto in StatusRecordPersistenceDtos)
            {
                DataSampleConverterIncludeStatusRecord(includeTags, dataSampleBuilder, statusRecordPersistenceDto);
            }

            return dataSampleBuilder;
        }

        private static void DataSampleConverterIncludeStatusRecord(bool includeTags,
            DataSampleBuilder<T>? dataSampleBuilder, StatusRecordPersistenceDto<T> statusRecordPersistenceDto)
        {
            // A status record with no updated time is dropped entirely; no missing-record entry is
            // added for it.
            if (statusRecordPersistenceDto.Status_Record_Updated_Time == null)
            {
                return;
            }

            // Marks the stored time as UTC without shifting its value, so 10:00 with Unspecified
            // kind becomes 10:00 UTC.
            var specifyKind = DateTime.SpecifyKind(statusRecordPersistenceDto.Status_Record_Updated_Time.Value,
                DateTimeKind.Utc);
            DataSampleRecordBuilder<T> dataSampleStatusRecordBuilder;
            // Only a NULL value is a missing record; a real 0.0 for a double comes back as a zero.
            if (!statusRecordPersistenceDto.HasStatusRecordValue)
            {
                // The int status is cast to byte for FromPriority, and the record is registered as
                // missing under that status.
                dataSampleStatusRecordBuilder = dataSampleBuilder.RecordByStatus
                    .SetMissing(DataSampleStatus.FromPriority((byte) statusRecordPersistenceDto.Status_Record_Status));
            }
            else
            {
                dataSampleStatusRecordBuilder = dataSampleBuilder.RecordByStatus
                    .Set(DataSampleStatus.FromPriority((byte) statusRecordPersistenceDto.Status_Record_Status),
                        statusRecordPersistenceDto.Status_Record_Value);
            }

            // Tags, updated time, validity, quality and ignored state are all applied to the same
            // record builder that Set or SetMissing returned.
            IncludeTagsForStatusRecords(includeTags, dataSampleStatusRecordBuilder, statusRecordPersistenceDto);
            dataSampleStatusRecordBuilder.WithUpdatedTime(specifyKind);
            dataSampleStatusRecordBuilder.WithValidity(statusRecordPersistenceDto.Status_Record_Is_Valid);
            // The stored quality byte is cast directly to the DataSampleQuality enum, so each
            // stored number maps to the enum member with that value.
            dataSampleStatusRecordBuilder.WithQuality((DataSampleQuality)statusRecordPersistenceDto.Status_Record_Quality);
            dataSampleStatusRecordBuilder.WithIgnoredState(statusRecordPersistenceDto.Status_Record_Is_Ignored);
        }

        private static void IncludeTagsForStatusRecords(bool includeTags,
            DataSampleRecordBuilder<T> dataSampleStatusRecordBuilder,
            StatusRecordPersistenceDto<T> statusRecordPersistenceDto)
        {
            // The tags column holds a JSON array of TagPersistenceDto objects, and it is parsed
            // only when tags are requested and the column is not null.
            if (includeTags && statusRecordPersistenceDto.Status_Record_Tags != null)
            {
                var json = JsonSerializer.Deserialize<List<TagPersistenceDto>>(
                    statusRecordPersistenceDto.Status_Record_Tags);
                foreach (var tagPersistenceDto in json)
                {
                    // A tag with a null value is added by name only, through the name-only Add
                    // overload.
                    if (tagPersistenceDto.Value != null)
                    {
                        dataSampleStatusRecordBuilder.Tags.Add(tagPersistenceDto.Name, tagPersistenceDto.Value);
                    }
                    else
                    {
                        dataSampleStatusRecordBuilder.Tags.Add(tagPersistenceDto.Name);
                    }
                }
            }
        }
    }
}
