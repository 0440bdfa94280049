-- Saves one sample of the double forecast of an instance issued at p_forecast_time: finds or creates
-- the forecast, then upserts the sample under it by the rule of upsert_data_sample (in the script
-- of add_data_sample_double). Returns one row: the stored sample, or the sample as sent when
-- p_do_not_return_saved_samples is set.
CREATE OR REPLACE FUNCTION @schemaName.add_forecast_data_sample_double(
    p_instance_id integer, p_forecast_time timestamp, p_do_not_return_saved_samples boolean,
    p_sample @schemaName."TimeSeriesForecastDataSampleDouble")
RETURNS TABLE (
    inserted_time timestamp, updated_time timestamp, status smallint, value double precision, quality smallint,
    is_ignored boolean, is_valid boolean, tags text, forecast_id integer)
LANGUAGE plpgsql
AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO @schemaName."TimeSeriesForecastDouble" AS forecast (instance_id, "time")
    VALUES (p_instance_id, p_forecast_time)
    ON CONFLICT (instance_id, "time") DO UPDATE SET "time" = EXCLUDED."time"
    RETURNING forecast.id INTO p_sample.forecast_id;

    PERFORM @schemaName.upsert_data_sample('TimeSeriesForecastDataSampleDouble', 'forecast_id', p_sample);

    IF p_do_not_return_saved_samples THEN
        RETURN QUERY
        SELECT p_sample."time", p_sample.updated_time, p_sample.status, p_sample.value, p_sample.quality,
               COALESCE(p_sample.is_ignored, false), p_sample.is_valid, p_sample.tags, p_sample.forecast_id;
    ELSE
        RETURN QUERY
        SELECT s."time", s.updated_time, s.status, s.value, s.quality, COALESCE(s.is_ignored, false), s.is_valid, s.tags, s.forecast_id
        FROM @schemaName."TimeSeriesForecastDataSampleDouble" AS s
        WHERE s.forecast_id = p_sample.forecast_id AND s."time" = p_sample."time";
    END IF;
END;
$$;
