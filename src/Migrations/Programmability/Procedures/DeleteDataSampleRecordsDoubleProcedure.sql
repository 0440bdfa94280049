-- Removes the records of status p_status of an instance within [p_start, p_end] (a null bound is
-- open) from the status record table p_records. A sample of p_samples whose current status was
-- removed takes its best remaining status record, stamped with p_new_updated_time, or goes when
-- none remains. The binary procedure uses it too.
CREATE OR REPLACE PROCEDURE @schemaName.delete_data_sample_records(
    p_samples text, p_records text, p_instance_id integer, p_start timestamp, p_end timestamp, p_status smallint, p_new_updated_time timestamp)
LANGUAGE plpgsql
AS $$
DECLARE
    in_interval constant text := '($2::timestamp IS NULL OR "time" >= $2) AND ($3::timestamp IS NULL OR "time" <= $3)';
BEGIN
    EXECUTE format('DELETE FROM @schemaName.%I WHERE instance_id = $1 AND status = $4 AND ' || in_interval, p_records)
    USING p_instance_id, p_start, p_end, p_status;

    EXECUTE format(
        'UPDATE @schemaName.%1$I AS s SET
             value = best.value,
             quality = best.quality,
             status = best.status,
             tags = best.tags,
             is_ignored = best.is_ignored,
             is_valid = best.is_valid,
             updated_time = $5
         FROM (SELECT DISTINCT ON ("time") * FROM @schemaName.%2$I
               WHERE instance_id = $1 AND ' || in_interval || '
               ORDER BY "time", status DESC) AS best
         WHERE s.instance_id = $1 AND s."time" = best."time" AND s.status = $4',
        p_samples, p_records)
    USING p_instance_id, p_start, p_end, p_status, p_new_updated_time;

    EXECUTE format('DELETE FROM @schemaName.%I WHERE instance_id = $1 AND status = $4 AND ' || in_interval, p_samples)
    USING p_instance_id, p_start, p_end, p_status;
END;
$$;

CREATE OR REPLACE PROCEDURE @schemaName.delete_data_sample_records_double(
    p_instance_id integer, p_start timestamp, p_end timestamp, p_status smallint, p_new_updated_time timestamp)
LANGUAGE sql
AS $$
    CALL @schemaName.delete_data_sample_records('TimeSeriesDataSampleDouble', 'TimeSeriesDataSampleStatusRecordDouble',
        p_instance_id, p_start, p_end, p_status, p_new_updated_time);
$$;
