-- Makes UserAccess.Gender an int where an older AccessController database holds it as another type.
-- Safe to run again: nothing changes once the column is an int.
USE [AccessController]
GO
IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'UserAccess' AND COLUMN_NAME = N'Gender' AND DATA_TYPE <> N'int')
    ALTER TABLE [dbo].[UserAccess] ALTER COLUMN [Gender] int NOT NULL
GO
