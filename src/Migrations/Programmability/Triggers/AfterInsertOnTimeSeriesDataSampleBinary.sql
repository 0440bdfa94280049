-- Keeps the status record and the history of each row insertd in the observed binary sample table,
-- through the trigger function of AfterInsertOnTimeSeriesDataSampleDouble.
CREATE OR REPLACE TRIGGER after_insert_on_time_series_data_sample_binary
AFTER INSERT ON @schemaName."TimeSeriesDataSampleBinary"
FOR EACH ROW EXECUTE FUNCTION @schemaName.keep_data_sample_status_record_and_history(
    'TimeSeriesDataSampleStatusRecordBinary', 'TimeSeriesDataSampleHistoryBinary', 'enable_for_observed_binary_data');
