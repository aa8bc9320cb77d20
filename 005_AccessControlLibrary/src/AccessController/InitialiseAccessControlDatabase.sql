-- Creates the AccessController database and the tables of the LINQ to SQL classes in AccessController/.
-- Safe to run again: each object is created only when it is missing.
IF NOT EXISTS (SELECT * FROM sys.databases WHERE name = N'AccessController') CREATE DATABASE [AccessController]
GO
USE [AccessController]
GO
IF OBJECT_ID(N'dbo.AccessGroup') IS NULL
    CREATE TABLE [dbo].[AccessGroup] (
        [AccessGroupID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [UserCategoryID] int NOT NULL,
        [Group] nvarchar(max) NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.UserCategory') IS NULL
    CREATE TABLE [dbo].[UserCategory] (
        [UserCategoryID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Category] nvarchar(max) NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.AlarmEvent') IS NULL
    CREATE TABLE [dbo].[AlarmEvent] (
        [AlarmEventID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [ControllerID] int NOT NULL,
        [DoorID] int NULL,
        [EventID] int NOT NULL,
        [Time] datetime NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.Area') IS NULL
    CREATE TABLE [dbo].[Area] (
        [AreaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Description] nvarchar(max) NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.CardSwipeEvent') IS NULL
    CREATE TABLE [dbo].[CardSwipeEvent] (
        [CardEventID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [ControllerID] int NOT NULL,
        [DoorID] int NOT NULL,
        [CardNumber] int NOT NULL,
        [EventID] int NOT NULL,
        [Time] datetime NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.DoorAccess') IS NULL
    CREATE TABLE [dbo].[DoorAccess] (
        [AuthorisedAccessID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [AccessGroupID] int NOT NULL,
        [ControllerID] int NOT NULL,
        [AccessLevel] binary(4) NOT NULL,
        [Description] nvarchar(max) NULL
    )
GO
IF OBJECT_ID(N'dbo.TimeZone') IS NULL
    CREATE TABLE [dbo].[TimeZone] (
        [TimeZoneID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [ControllerID] int NOT NULL,
        [DoorID] int NOT NULL,
        [TimeZoneIndex] int NOT NULL,
        [Enabled] bit NOT NULL,
        [StartTime] time NOT NULL,
        [EndTime] time NOT NULL,
        [SelectedDays] int NOT NULL,
        [VerificationMode] int NOT NULL,
        [ValidDate] date NOT NULL,
        [Description] nvarchar(max) NULL,
        [AntiPassBack] bit NOT NULL
    )
GO
IF OBJECT_ID(N'dbo.EventType') IS NULL
    CREATE TABLE [dbo].[EventType] (
        [EventID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Description] nvarchar(max) NOT NULL,
        [SeverityLevel] int NOT NULL,
        [Colour] binary(4) NULL
    )
GO
IF OBJECT_ID(N'dbo.CardType') IS NULL
    CREATE TABLE [dbo].[CardType] (
        [CardTypeID] int NOT NULL PRIMARY KEY,
        [Description] nvarchar(max) NOT NULL,
        [Colour] binary(4) NULL
    )
GO
IF OBJECT_ID(N'dbo.Card') IS NULL
    CREATE TABLE [dbo].[Card] (
        [CardID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [CardNumber] int NOT NULL,
        [UserID] int NOT NULL,
        [Enabled] bit NOT NULL,
        [IssueDate] datetime NOT NULL,
        [ExpiryDate] datetime NOT NULL,
        [CardType] int NOT NULL,
        [AccessGroupID] int NULL
    )
GO
IF OBJECT_ID(N'dbo.Controller') IS NULL
    CREATE TABLE [dbo].[Controller] (
        [ControllerID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Description] nvarchar(max) NOT NULL,
        [SerialNumber] nvarchar(max) NULL,
        [IpAddress] nvarchar(max) NOT NULL,
        [Port] int NOT NULL,
        [Gateway] nvarchar(max) NULL,
        [SubnetMask] nvarchar(max) NULL,
        [MAC] nvarchar(max) NULL,
        [Address] int NULL,
        [NumberOfDoors] int NOT NULL,
        [FireTime] int NULL,
        [AlarmTime] int NULL,
        [Duress] int NULL,
        [InterlockingDoors] int NULL,
        [Enabled] bit NOT NULL,
        [isConnected] bit NOT NULL,
        [ControllerTime] datetime NULL
    )
GO
IF OBJECT_ID(N'dbo.UserAccess') IS NULL
    CREATE TABLE [dbo].[UserAccess] (
        [UserID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Firstname] nvarchar(max) NOT NULL,
        [Surname] nvarchar(max) NOT NULL,
        [Email] nvarchar(max) NULL,
        [PhoneNumber] nvarchar(50) NULL,
        [PIN] nvarchar(max) NULL,
        [Picture] image NULL,
        [Gender] int NOT NULL,
        [Birthday] date NULL,
        [DateCreated] date NOT NULL,
        [Enabled] bit NOT NULL,
        [ResidentID] int NULL,
        [VehiclePlate] nvarchar(max) NULL,
        [UserCategoryID] int NULL,
        [AccessGroupID] int NULL,
        [AddressLine1] nvarchar(max) NULL,
        [AddressLine2] nvarchar(max) NULL,
        [AddressLine3] nvarchar(max) NULL,
        [CityTown] nvarchar(max) NULL,
        [County] nvarchar(max) NULL,
        [PostCode] nvarchar(max) NULL,
        [LiftAccessGroupID] int NULL,
        [CommunalAccessGroupID] nvarchar(max) NULL
    )
GO
IF OBJECT_ID(N'dbo.Door') IS NULL
    CREATE TABLE [dbo].[Door] (
        [DoorID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [DoorNumber] int NOT NULL,
        [ControllerID] int NOT NULL,
        [Description] nvarchar(max) NULL,
        [OpenState] int NOT NULL,
        [LockState] bit NOT NULL,
        [OpenTime] int NULL,
        [OutTime] int NULL,
        [AlarmIfOpen] bit NULL,
        [DoubleDirection] bit NULL,
        [AlarmOutputDoor] bit NULL,
        [AlarmOutputIfDoorOpenTooLong] bit NULL,
        [AlarmOutputInvalidCard] bit NULL,
        [AlarmOutputInvalidTime] bit NULL,
        [AlarmTime] int NULL,
        [Persons] int NULL,
        [DIR] int NULL,
        [AreaID] int NULL,
        [Active] bit NOT NULL,
        [EnableRtspTrigger] bit NULL,
        [RtspTrigger] nvarchar(max) NULL,
        [EnableHttpTrigger] bit NULL,
        [HttpTrigger] nvarchar(max) NULL,
        [SuppressTimezone] bit NULL,
        [DoorMonitoring] bit NULL
    )
GO
