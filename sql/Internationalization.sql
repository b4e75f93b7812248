-- The schema that DatabaseResxWriter and the scripts of -sqlfile write to (T-SQL for SQL Server).
CREATE SCHEMA [Internationalization];
GO

CREATE TABLE [Internationalization].[LocalizedString]
(
    [LanguageSpecifier] nvarchar(20) NOT NULL,
    [ResourceSetName] nvarchar(200) NOT NULL,
    [ResourceSetDescription] nvarchar(max) NOT NULL,
    [ResourceKeyName] nvarchar(200) NOT NULL,
    [ResourceKeyComment] nvarchar(max) NOT NULL,
    [LocalizedValue] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_LocalizedString] PRIMARY KEY ([LanguageSpecifier], [ResourceSetName], [ResourceKeyName])
);
GO

-- Inserts the string, or updates it where its language, resource set and key already stand.
CREATE PROCEDURE [Internationalization].[WriteLocalizedString]
    @LanguageSpecifier nvarchar(20),
    @ResourceSetName nvarchar(200),
    @ResourceSetDescription nvarchar(max),
    @ResourceKeyName nvarchar(200),
    @ResourceKeyComment nvarchar(max),
    @LocalizedValue nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE [Internationalization].[LocalizedString]
    SET [ResourceSetDescription] = @ResourceSetDescription,
        [ResourceKeyComment] = @ResourceKeyComment,
        [LocalizedValue] = @LocalizedValue
    WHERE [LanguageSpecifier] = @LanguageSpecifier
        AND [ResourceSetName] = @ResourceSetName
        AND [ResourceKeyName] = @ResourceKeyName;

    IF @@ROWCOUNT = 0
    BEGIN
        INSERT INTO [Internationalization].[LocalizedString]
            ([LanguageSpecifier], [ResourceSetName], [ResourceSetDescription], [ResourceKeyName], [ResourceKeyComment], [LocalizedValue])
        VALUES
            (@LanguageSpecifier, @ResourceSetName, @ResourceSetDescription, @ResourceKeyName, @ResourceKeyComment, @LocalizedValue);
    END
END
GO
