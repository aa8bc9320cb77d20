-- Empties every table of the AccessController and LiftController databases; the tables stay.
-- Safe to run again: a table that is missing is skipped.
USE [AccessController]
GO
IF OBJECT_ID(N'dbo.AccessGroup') IS NOT NULL DELETE FROM [dbo].[AccessGroup]
IF OBJECT_ID(N'dbo.UserCategory') IS NOT NULL DELETE FROM [dbo].[UserCategory]
IF OBJECT_ID(N'dbo.AlarmEvent') IS NOT NULL DELETE FROM [dbo].[AlarmEvent]
IF OBJECT_ID(N'dbo.Area') IS NOT NULL DELETE FROM [dbo].[Area]
IF OBJECT_ID(N'dbo.CardSwipeEvent') IS NOT NULL DELETE FROM [dbo].[CardSwipeEvent]
IF OBJECT_ID(N'dbo.DoorAccess') IS NOT NULL DELETE FROM [dbo].[DoorAccess]
IF OBJECT_ID(N'dbo.TimeZone') IS NOT NULL DELETE FROM [dbo].[TimeZone]
IF OBJECT_ID(N'dbo.EventType') IS NOT NULL DELETE FROM [dbo].[EventType]
IF OBJECT_ID(N'dbo.CardType') IS NOT NULL DELETE FROM [dbo].[CardType]
IF OBJECT_ID(N'dbo.Card') IS NOT NULL DELETE FROM [dbo].[Card]
IF OBJECT_ID(N'dbo.Controller') IS NOT NULL DELETE FROM [dbo].[Controller]
IF OBJECT_ID(N'dbo.UserAccess') IS NOT NULL DELETE FROM [dbo].[UserAccess]
IF OBJECT_ID(N'dbo.Door') IS NOT NULL DELETE FROM [dbo].[Door]
GO
USE [LiftController]
GO
IF OBJECT_ID(N'dbo.EventRecord') IS NOT NULL DELETE FROM [dbo].[EventRecord]
IF OBJECT_ID(N'dbo.Floor') IS NOT NULL DELETE FROM [dbo].[Floor]
IF OBJECT_ID(N'dbo.LiftAccess') IS NOT NULL DELETE FROM [dbo].[LiftAccess]
IF OBJECT_ID(N'dbo.LiftAccessGroup') IS NOT NULL DELETE FROM [dbo].[LiftAccessGroup]
IF OBJECT_ID(N'dbo.TimeZone') IS NOT NULL DELETE FROM [dbo].[TimeZone]
IF OBJECT_ID(N'dbo.LiftController') IS NOT NULL DELETE FROM [dbo].[LiftController]
GO
