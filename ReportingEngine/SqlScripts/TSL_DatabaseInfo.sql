/*== Database information ==*/
--START CODE--
CREATE PROCEDURE TSL_prc_GetDatabaseInfo
	@DatabaseName sysname
AS
BEGIN
	SET NOCOUNT ON
	-- The server's version, the database's recovery model, the processor count and the memory (MB)
	SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)) + ' ' + CAST(SERVERPROPERTY('Edition') AS nvarchar(128)) AS [Version]
		,(SELECT recovery_model_desc FROM sys.databases WHERE name = @DatabaseName) AS [RecoveryModel]
		,cpu_count AS [NumberOfCores], physical_memory_kb / 1024 AS [MemoryMB]
	FROM sys.dm_os_sys_info
	-- The free space (MB) of each drive
	EXEC xp_fixeddrives
	-- The database and its files, then tempdb and its files
	EXEC sp_helpdb @DatabaseName
	EXEC sp_helpdb 'tempdb'
END
GO
--START CODE--
CREATE PROCEDURE TSL_prc_BiggestTablesByRows
AS
BEGIN
	SET NOCOUNT ON
	SELECT t.name AS [TableName], SUM(p.rows) AS [RowCount]
	FROM sys.tables AS t INNER JOIN sys.partitions AS p ON p.object_id = t.object_id
	WHERE p.index_id < 2
	GROUP BY t.name
	ORDER BY SUM(p.rows) DESC
END
GO
