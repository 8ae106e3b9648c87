-- Example data for ./run.sh start: location L001 served by the store database on the stand-in.
INSERT INTO FenmedorApiConnectionInfo VALUES ('L001',
    'Data Source=127.0.0.1,14333;Initial Catalog=BrateVexStore;User ID=sa;Password=standin;Encrypt=false',
    NULL, 1, 0)
GO
