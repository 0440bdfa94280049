-- The binary counterpart of delete_data_sample_records_double, whose script holds the procedure
-- that does the work.
CREATE OR REPLACE PROCEDURE @schemaName.delete_data_sample_records_binary(
    p_instance_id integer, p_start timestamp, p_end timestamp, p_status smallint, p_new_updated_time timestamp)
LANGUAGE sql
AS $$
    CALL @schemaName.delete_data_sample_records('TimeSeriesDataSampleBinary', 'TimeSeriesDataSampleStatusRecordBinary',
        p_instance_id, p_start, p_end, p_status, p_new_updated_time);
$$;
