-- =====================================================================================
-- Stored procedures (T-SQL, SQL Server 2012+; batches separated by GO).
-- The PostgreSQL stand-in carries its own equivalents of these two.
-- =====================================================================================

-- GetID: one row, one column: a new id from sequence seq_id.
create procedure GetID
as
begin
    set nocount on;
    select next value for seq_id as ID;
end
GO

-- pagers: one page (1-based) of  select <@fields> from <@table> where <@condition> <@order>
--   @key       primary-key column, the sort used when @order is empty
--   @fields    select list (its columns come first, and only they, in each row)
--   @condition WHERE text without the keyword; empty = all rows
--   @order     the full "order by ..." text, or empty
--   @size < 1  returns all rows
create procedure pagers
    @page int,
    @size int,
    @key varchar(100),
    @fields varchar(4000),
    @table varchar(4000),
    @condition varchar(4000),
    @order varchar(1000)
as
begin
    set nocount on;
    declare @where nvarchar(max);
    declare @orderBy nvarchar(max);
    declare @sql nvarchar(max);

    set @where = ltrim(rtrim(isnull(@condition, '')));
    if @where = ''
        set @where = N'1=1';

    set @orderBy = ltrim(rtrim(isnull(@order, '')));
    if @orderBy = ''
        set @orderBy = N'order by ' + @key;

    if @page is null or @page < 1
        set @page = 1;

    set @sql = cast(N'select ' as nvarchar(max)) + @fields + N' from ' + @table + N' where ' + @where + N' ' + @orderBy;
    if @size is not null and @size > 0
        set @sql = @sql + N' offset ' + cast((cast(@page as bigint) - 1) * @size as nvarchar(20))
                 + N' rows fetch next ' + cast(@size as nvarchar(20)) + N' rows only';

    exec sp_executesql @sql;
end
GO
