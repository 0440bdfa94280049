-- Keeps the status record and the history of each row updated in the observed double sample table,
-- through the trigger function of AfterInsertOnTimeSeriesDataSampleDouble.
CREATE OR REPLACE TRIGGER after_update_on_time_series_data_sample_double
AFTER UPDATE ON @schemaName."TimeSeriesDataSampleDouble"
FOR EACH ROW EXECUTE FUNCTION @schemaName.keep_data_sample_status_record_and_history(
    'TimeSeriesDataSampleStatusRecordDouble', 'TimeSeriesDataSampleHistoryDouble', 'enable_for_observed_scalar_data');
