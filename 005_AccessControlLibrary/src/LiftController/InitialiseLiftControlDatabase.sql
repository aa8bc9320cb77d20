-- Creates the LiftController database and the tables of the lift entities (LiftControllerModel.ssdl).
-- Safe to run again: each object is created only when it is missing.
IF NOT EXISTS (SELECT * FROM sys.databases WHERE name = N'LiftController') CREATE DATABASE [LiftController]
GO
USE [LiftController]
GO
IF OBJECT_ID(N'dbo.EventRecord') IS NULL
    CREATE TABLE [dbo].[EventRecord] (
        [EventRecordID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [LiftControllerID] int NOT NULL,
        [FloorID] int NOT NULL,
        [Reader] int NOT NULL,
        [CardNumber] int NOT NULL,
        [EventID] int NOT NULL,
        [Time] datetime NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.Floor') IS NULL
    CREATE TABLE [dbo].[Floor] (
        [FloorID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [FloorNumber] int NOT NULL,
        [LiftControllerID] int NOT NULL,
        [Description] nvarchar(max) NULL,
        [Active] bit NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.LiftAccess') IS NULL
    CREATE TABLE [dbo].[LiftAccess] (
        [AuthorisedLiftAccessID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [LiftAccessGroupID] int NOT NULL,
        [LiftControllerID] int NOT NULL,
        [AccessLevel] varbinary(max) NULL,
        [Description] nvarchar(max) NULL
    )
GO
IF OBJECT_ID(N'dbo.LiftAccessGroup') IS NULL
    CREATE TABLE [dbo].[LiftAccessGroup] (
        [LiftAccessGroupID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [AccessGroupID] int NOT NULL,
        [Group] nvarchar(max) NULL
    )
GO
IF OBJECT_ID(N'dbo.TimeZone') IS NULL
    CREATE TABLE [dbo].[TimeZone] (
        [TimeZoneID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Description] nvarchar(max) NULL,
        [LiftControllerID] int NOT NULL,
        [TimeZoneIndex] int NOT NULL,
        [Enabled] bit NOT NULL,
        [StartTime] time NOT NULL,
        [EndTime] time NOT NULL,
        [SelectedDays] int NOT NULL,
        [VerificationMode] int NOT NULL,
        [ValidDate] date NOT NULL,
        [Group] int NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.LiftController') IS NULL
    CREATE TABLE [dbo].[LiftController] (
        [LiftControllerID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Description] nvarchar(max) NULL,
        [SerialNumber] nvarchar(max) NULL,
        [Enabled] bit NOT NULL,
        [isConnected] bit NULL,
        [IpAddress] nvarchar(max) NULL,
        [Port] int NOT NULL,
        [Gateway] nvarchar(max) NULL,
        [SubnetMask] nvarchar(max) NULL,
        [MAC] nvarchar(max) NULL,
        [Address] int NULL,
        [AlarmTime] int NOT NULL,
        [AlarmOut_InvalidCard] bit NOT NULL,
        [AlarmOut_InvalidTime] bit NOT NULL,
        [FirstFloorDelay] int NOT NULL,
        [OpenTime] int NOT NULL,
        [Duress] int NOT NULL,
        [Group] int NOT NULL,
        [Direct] bit NOT NULL,
        [Direction] varbinary(max) NULL,
        [ControllerTime] datetime NULL
    )
GO
