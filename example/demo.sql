-- Demo data for the README's commands: load it after stubs/db.sh.
USE Zallevia;

INSERT INTO IntegrationSystem (ID, Name, IntegrationPassword) VALUES (1, 'Demo integration', 'demo-secret');
INSERT INTO IntegrationClassMapping (IntegrationSystemID, ClassName, ObjectName, AssemblyName)
  VALUES (1, 'Zallevia.Integrations.IntegrationSystemBase', 'IntegrationSystemBase', 'Zallevia.Integrations');
INSERT INTO IntegrationSystemAttributes (IntegrationSystemID, Name, Value) VALUES
  (1, 'URL', 'http://127.0.0.1:8085/'), (1, 'mappingEntitiesToProcess', 'Products');
INSERT INTO IntegrationLogTypes (IntegrationSystemID, Name) VALUES (1, 'ProductCreate'), (1, 'ProductUpdate');
