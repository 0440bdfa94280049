-- Saves one binary sample of an instance, as add_data_sample_double does (whose script holds the
-- upsert functions); no rows come back when p_do_not_return_saved_samples is set.
CREATE OR REPLACE FUNCTION @schemaName.add_data_sample_binary(p_instance_id integer, p_do_not_return_saved_samples boolean, p_sample @schemaName."TimeSeriesDataSampleBinary")
RETURNS TABLE (
    inserted_time timestamp, updated_time timestamp, status smallint, value bytea, quality smallint,
    is_ignored boolean, is_valid boolean, tags text, instance_id integer,
    status_record_updated_time timestamp, status_record_status smallint, status_record_value bytea,
    status_record_quality smallint, status_record_is_ignored boolean, status_record_is_valid boolean, status_record_tags text)
LANGUAGE plpgsql
AS $$
BEGIN
    p_sample.instance_id := p_instance_id;
    PERFORM @schemaName.upsert_data_sample('TimeSeriesDataSampleBinary', 'instance_id', p_sample);
    PERFORM @schemaName.upsert_data_sample_status_record('TimeSeriesDataSampleStatusRecordBinary', p_sample);

    IF NOT p_do_not_return_saved_samples THEN
        RETURN QUERY
        SELECT s."time", s.updated_time, s.status, s.value, s.quality, COALESCE(s.is_ignored, false), s.is_valid, s.tags, s.instance_id,
               r.updated_time, r.status, r.value, r.quality, COALESCE(r.is_ignored, false), r.is_valid, r.tags
        FROM @schemaName."TimeSeriesDataSampleBinary" AS s
        LEFT JOIN @schemaName."TimeSeriesDataSampleStatusRecordBinary" AS r ON r.instance_id = s.instance_id AND r."time" = s."time"
        WHERE s.instance_id = p_instance_id AND s."time" = p_sample."time";
    END IF;
END;
$$;
