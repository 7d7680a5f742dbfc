-- The table that TestConsole/src/User.cs maps to.
CREATE TABLE TB_Profile
(
    Id serial,
    RecordId varchar(38) PRIMARY KEY,
    UserName varchar,
    UserStatus int,
    UserFrom int,
    CreateTime timestamp,
    IsDel boolean
);
