-- Upserts a sample into the sample table p_table, whose key is (p_key_column, "time"), by the status
-- rule: a new time is inserted; a stored sample is overwritten only when its status is at most 150
-- or the incoming status is 200, and only when something changed. The binary and forecast
-- functions use it too.
CREATE OR REPLACE FUNCTION @schemaName.upsert_data_sample(p_table text, p_key_column text, p_sample anyelement)
RETURNS void
LANGUAGE plpgsql
AS $$
BEGIN
    EXECUTE format(
        'INSERT INTO @schemaName.%1$I AS target SELECT ($1).*
         ON CONFLICT (%2$I, "time") DO UPDATE SET
             value = EXCLUDED.value,
             quality = EXCLUDED.quality,
             is_ignored = EXCLUDED.is_ignored,
             is_valid = EXCLUDED.is_valid,
             status = EXCLUDED.status,
             tags = EXCLUDED.tags,
             updated_time = EXCLUDED.updated_time
         WHERE (target.status <= 150 OR EXCLUDED.status = 200)
           AND (EXCLUDED.value, EXCLUDED.status, EXCLUDED.quality, EXCLUDED.is_ignored, EXCLUDED.is_valid, EXCLUDED.tags)
               IS DISTINCT FROM (target.value, target.status, target.quality, target.is_ignored, target.is_valid, target.tags)',
        p_table, p_key_column)
    USING p_sample;
END;
$$;

-- Keeps the record of a sample for its status in the status record table p_table (one per
-- instance, time and status).
CREATE OR REPLACE FUNCTION @schemaName.upsert_data_sample_status_record(p_table text, p_sample anyelement)
RETURNS void
LANGUAGE plpgsql
AS $$
BEGIN
    EXECUTE format(
        'INSERT INTO @schemaName.%I SELECT ($1).*
         ON CONFLICT (instance_id, "time", status) DO UPDATE SET
             value = EXCLUDED.value,
             quality = EXCLUDED.quality,
             is_ignored = EXCLUDED.is_ignored,
             is_valid = EXCLUDED.is_valid,
             tags = EXCLUDED.tags,
             updated_time = EXCLUDED.updated_time',
        p_table)
    USING p_sample;
END;
$$;

-- Saves one double sample of an instance and keeps its record for its status; returns the stored
-- sample joined with each of its status records.
CREATE OR REPLACE FUNCTION @schemaName.add_data_sample_double(p_instance_id integer, p_sample @schemaName."TimeSeriesDataSampleDouble")
RETURNS TABLE (
    inserted_time timestamp, updated_time timestamp, status smallint, value double precision, quality smallint,
    is_ignored boolean, is_valid boolean, tags text, instance_id integer,
    status_record_updated_time timestamp, status_record_status smallint, status_record_value double precision,
    status_record_quality smallint, status_record_is_ignored boolean, status_record_is_valid boolean, status_record_tags text)
LANGUAGE plpgsql
AS $$
BEGIN
    p_sample.instance_id := p_instance_id;
    PERFORM @schemaName.upsert_data_sample('TimeSeriesDataSampleDouble', 'instance_id', p_sample);
    PERFORM @schemaName.upsert_data_sample_status_record('TimeSeriesDataSampleStatusRecordDouble', p_sample);

    RETURN QUERY
    SELECT s."time", s.updated_time, s.status, s.value, s.quality, COALESCE(s.is_ignored, false), s.is_valid, s.tags, s.instance_id,
           r.updated_time, r.status, r.value, r.quality, COALESCE(r.is_ignored, false), r.is_valid, r.tags
    FROM @schemaName."TimeSeriesDataSampleDouble" AS s
    LEFT JOIN @schemaName."TimeSeriesDataSampleStatusRecordDouble" AS r ON r.instance_id = s.instance_id AND r."time" = s."time"
    WHERE s.instance_id = p_instance_id AND s."time" = p_sample."time";
END;
$$;
