IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = N'ConciergeDirectory')
CREATE DATABASE [ConciergeDirectory]
GO
USE [ConciergeDirectory]
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Buildings')
CREATE TABLE [dbo].[Buildings](
	[BuildingID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[AddressLine1] [nvarchar](max) NULL,
	[AddressLine2] [nvarchar](max) NULL,
	[AddressLine3] [nvarchar](max) NULL,
	[AddressLine4] [nvarchar](max) NULL,
	[County] [nvarchar](max) NULL,
	[PostCode] [nvarchar](max) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Groups')
CREATE TABLE [dbo].[Groups](
	[GroupID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Groups] [nvarchar](max) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Networks')
CREATE TABLE [dbo].[Networks](
	[NetworkID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[ResidentID] [int] NOT NULL,
	[IpAddress] [nvarchar](max) NULL,
	[MacAddress] [nvarchar](max) NULL,
	[SipExtention] [bigint] NOT NULL,
	[Subnet] [nvarchar](max) NULL,
	[Gateway] [nvarchar](max) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Residents')
CREATE TABLE [dbo].[Residents](
	[ResidentID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Firstname] [nvarchar](max) NULL,
	[Surname] [nvarchar](max) NULL,
	[RoomID] [int] NULL,
	[GroupID] [int] NULL,
	[Email] [nvarchar](max) NULL,
	[PhoneNumber] [nvarchar](max) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Rooms')
CREATE TABLE [dbo].[Rooms](
	[RoomID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PlotNumber] [bigint] NOT NULL,
	[BuildingID] [int] NOT NULL,
	[IsMaster] [bit] NOT NULL,
	[SiteNumber] [int] NOT NULL,
	[BuildingNumber] [int] NOT NULL,
	[FloorNumber] [int] NOT NULL,
	[RoomNumber] [int] NOT NULL
)
GO
IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = N'ConciergeEventLogs')
CREATE DATABASE [ConciergeEventLogs]
GO
USE [ConciergeEventLogs]
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'CallLogs')
CREATE TABLE [dbo].[CallLogs](
	[CallID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[From] [nvarchar](max) NULL,
	[To] [nvarchar](max) NULL,
	[CallInfo] [int] NOT NULL,
	[TimeOnCall] [int] NOT NULL,
	[CalledOn] [datetime] NOT NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'ErrorLogs')
CREATE TABLE [dbo].[ErrorLogs](
	[ErrorId] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Process] [nvarchar](max) NULL,
	[Description] [nvarchar](max) NULL,
	[At] [datetime] NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'EventLog')
CREATE TABLE [dbo].[EventLog](
	[EventID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[EventType] [int] NULL,
	[TransmissionDirection] [int] NULL,
	[LogSimple] [nvarchar](max) NULL,
	[LogDetailed] [nvarchar](max) NULL,
	[DateOccurred] [datetime] NULL,
	[Severity] [int] NULL,
	[From] [nvarchar](max) NULL,
	[To] [nvarchar](max) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'MessageLogs')
CREATE TABLE [dbo].[MessageLogs](
	[MessageID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[SentStatus] [bit] NOT NULL,
	[ReceivedStatus] [bit] NOT NULL,
	[ReadStatus] [bit] NOT NULL,
	[NetworkID] [int] NOT NULL,
	[MessageContent] [nvarchar](max) NULL,
	[SentOn] [datetime] NOT NULL,
	[ReadOn] [datetime] NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'AlarmLog')
CREATE TABLE [dbo].[AlarmLog](
	[AlarmID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateOccured] [datetime] NOT NULL,
	[AlarmType] [int] NOT NULL,
	[IsAcknowledged] [bit] NOT NULL,
	[AcknowledgeOn] [datetime] NULL,
	[Comment] [nvarchar](max) NULL,
	[Room] [nvarchar](max) NULL,
	[Tracker] [int] NOT NULL
)
GO
IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = N'ConciergeSettings')
CREATE DATABASE [ConciergeSettings]
GO
USE [ConciergeSettings]
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'CameraFeeds')
CREATE TABLE [dbo].[CameraFeeds](
	[CameraId] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Uri] [nvarchar](max) NULL,
	[Description] [nvarchar](max) NULL,
	[isDoor] [bit] NULL,
	[DoorIpAddress] [nvarchar](max) NULL,
	[DoorPort] [int] NULL,
	[DoorNumber] [int] NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'PresetMessages')
CREATE TABLE [dbo].[PresetMessages](
	[PresetMessageId] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Title] [nvarchar](max) NULL,
	[MessageContent] [nvarchar](max) NULL
)
GO
