-- Example data for ./run.sh start: API account apiuser, password Api@12345 (PBKDF2 hash).
INSERT INTO AspNetUsers VALUES ('5b7c1f0e-8d0a-4c51-9a53-3a0f2f6c9e01', 'apiuser',
    'AIheEfXnHVQEQpHmSWw4CFZOCwPhXdg3uVERtS2O0GJX+O2A612jjROzKVraZezAcg==')
GO
