-- Stand-in for the host platform's database (MariaDB playing SQL Server): the entity list and the
-- host tables and views that the three parts read and write.
DROP DATABASE IF EXISTS Zallevia;
CREATE DATABASE Zallevia;
USE Zallevia;

-- The host's entity list: for each entity its table, view and database, the parent entity and key
-- field of a sub-type, and the class to create (empty: the generic entity).
CREATE TABLE Entities (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL UNIQUE,
  BaseTable VARCHAR(100) NOT NULL,
  BaseView VARCHAR(100) NOT NULL,
  BaseDatabase VARCHAR(100) NOT NULL DEFAULT 'Zallevia',
  ParentEntityID BIGINT NULL,
  ParentKeyField VARCHAR(100) NULL,
  ClassName VARCHAR(255) NULL,
  AssemblyName VARCHAR(100) NULL
);

INSERT INTO Entities (Name, BaseTable, BaseView) VALUES
  ('IntegrationSystem', 'IntegrationSystem', 'vwIntegrationSystem'),
  ('IntegrationLog', 'IntegrationLog', 'vwIntegrationLog'),
  ('IntegrationRecordMapping', 'IntegrationRecordMapping', 'vwIntegrationRecordMapping'),
  ('Persons', 'Persons', 'vwPersons'),
  ('Products', 'Products', 'vwProducts');
