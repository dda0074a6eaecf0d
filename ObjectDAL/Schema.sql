-- The tables of ObjectDAL.SqlStore, as the LINQ to SQL mappings of BaseObject,
-- BaseObjectProperty and DataObjectRelation name them.
CREATE TABLE [dbo].[DataObject] (
    [DataObjectID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(max) NULL,
    [Category] nvarchar(max) NOT NULL,
    [AssemblyName] nvarchar(max) NOT NULL,
    [ClassName] nvarchar(max) NOT NULL,
    [DataAssemblyQualifiedName] nvarchar(max) NULL,
    [Data] sql_variant NULL
)
GO
CREATE TABLE [dbo].[DataObjectProperty] (
    [DataObjectPropertyID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PropertyKey] nvarchar(256) NOT NULL,
    [PropertyValue] sql_variant NOT NULL,
    [DataObjectID] int NOT NULL REFERENCES [dbo].[DataObject] ([DataObjectID]),
    [AssemblyQualifiedName] nvarchar(max) NOT NULL
)
GO
CREATE TABLE [dbo].[DataObjectRelation] (
    [DataObjectrelationID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Relationship] nvarchar(256) NOT NULL,
    [FirstDataObjectID] int NULL,
    [RelatedDataObjectID] int NOT NULL,
    [CustomDataAssemblyQualifiedName] nvarchar(max) NULL,
    [CustomData] sql_variant NULL
)
GO
