-- The configuration tables that ConfigurationRepository and ConfigurationDatabaseHelper use.
create table ConfigurationBase (
  Id int identity primary key,
  Name nvarchar(255) not null,
  Description nvarchar(max) null,
  ServerName nvarchar(255) null,
  ProjectName nvarchar(255) null,
  Active bit not null,
  Checked datetime null
);

create table ConfigurationAppSetting (
  ConfigurationId int primary key references ConfigurationBase(Id),
  Value nvarchar(max) not null,
  OriginalValue nvarchar(max) null
);

create table ConfigurationSection (
  ConfigurationId int primary key references ConfigurationBase(Id),
  DeclarationTypeName nvarchar(max) null,
  Xml nvarchar(max) not null,
  OriginalXml nvarchar(max) null
);

create table ConfigurationProjectInfo (
  ServerName nvarchar(255) not null,
  ConfigPath nvarchar(400) not null,
  ProjectName nvarchar(255) not null,
  Updated datetime not null,
  primary key (ServerName, ConfigPath, ProjectName)
);
