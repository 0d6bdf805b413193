-- Tables of the ERP database that UpLoadService reads and writes (SQL Server).
create table [Product] (
    [ID] uniqueidentifier not null primary key,
    [Code] nvarchar(50) not null,
    [PictureID] uniqueidentifier null
);

create table [ProductColor] (
    [ID] uniqueidentifier not null primary key,
    [ProductID] uniqueidentifier not null references [Product] ([ID]),
    [Code] nvarchar(50) not null,
    [PictureID] uniqueidentifier null
);

create table [File] (
    [ID] uniqueidentifier not null primary key,
    [Name] nvarchar(255) not null,
    [Length] int not null,
    [ContentType] nvarchar(50) not null,
    [ContentBase64] nvarchar(max) null,
    [ThumbBase64] nvarchar(max) null,
    [ThumbLength] int not null,
    [LastWriteTime] datetime not null,
    [CreatedBy] uniqueidentifier not null,
    [CreatedOn] datetime not null
);

create table [ProductMedia] (
    [ID] uniqueidentifier not null primary key,
    [ProductID] uniqueidentifier not null references [Product] ([ID]),
    [MediaID] uniqueidentifier null,
    [Title] nvarchar(255) not null,
    [Description] nvarchar(max) null,
    [TypeCode] int not null,
    [MediaHTML] nvarchar(max) null,
    [MainMedia] bit not null
);
