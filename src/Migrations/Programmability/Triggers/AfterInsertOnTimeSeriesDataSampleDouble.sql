-- Kept for each row inserted into or updated in an observed sample table. TG_ARGV: the status
-- record table, the history table and the column of DataSampleHistorizationOption that enables
-- history. The row's record for its status is kept; when history is enabled, the row also goes to
-- the history table with change_type 1 (inserted) or 2 (updated). The binary triggers use it too.
CREATE OR REPLACE FUNCTION @schemaName.keep_data_sample_status_record_and_history()
RETURNS trigger
LANGUAGE plpgsql
AS $$
BEGIN
    PERFORM @schemaName.upsert_data_sample_status_record(TG_ARGV[0], NEW);

    EXECUTE format(
        'INSERT INTO @schemaName.%I SELECT ($1).*, $2
         WHERE EXISTS (SELECT FROM @schemaName."DataSampleHistorizationOption" WHERE %I)
         ON CONFLICT (instance_id, "time", updated_time) DO UPDATE SET
             value = EXCLUDED.value,
             quality = EXCLUDED.quality,
             status = EXCLUDED.status,
             tags = EXCLUDED.tags,
             is_ignored = EXCLUDED.is_ignored,
             is_valid = EXCLUDED.is_valid,
             change_type = EXCLUDED.change_type',
        TG_ARGV[1], TG_ARGV[2])
    USING NEW, (CASE TG_OP WHEN 'INSERT' THEN 1 ELSE 2 END)::smallint;

    RETURN NULL;
END;
$$;

CREATE OR REPLACE TRIGGER after_insert_on_time_series_data_sample_double
AFTER INSERT ON @schemaName."TimeSeriesDataSampleDouble"
FOR EACH ROW EXECUTE FUNCTION @schemaName.keep_data_sample_status_record_and_history(
    'TimeSeriesDataSampleStatusRecordDouble', 'TimeSeriesDataSampleHistoryDouble', 'enable_for_observed_scalar_data');
