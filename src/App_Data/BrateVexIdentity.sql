-- Identity database (connection string DefaultConnection): API accounts and their external logins.
CREATE TABLE AspNetUsers (
    Id nvarchar(128) NOT NULL PRIMARY KEY,
    UserName nvarchar(256) NOT NULL UNIQUE,
    PasswordHash nvarchar(max)
)
GO
CREATE TABLE AspNetUserLogins (
    LoginProvider nvarchar(128) NOT NULL,
    ProviderKey nvarchar(128) NOT NULL,
    UserId nvarchar(128) NOT NULL REFERENCES AspNetUsers (Id),
    PRIMARY KEY (LoginProvider, ProviderKey, UserId)
)
GO
