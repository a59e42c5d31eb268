-- Schema of Config/MsgCacheList.db, the template CacheMsgManage copies into the account cache folder.
-- Columns as CacheMsgManage inserts and reads them (table "Data").
CREATE TABLE Data (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    MsgId TEXT,
    CreateTime DATETIME,
    Content TEXT,
    Type INTEGER,
    Owner TEXT,
    OwnerNickName TEXT,
    NickName TEXT,
    DisplayName TEXT,
    Kind INTEGER,
    OperatorID INTEGER,
    OperatorName TEXT,
    GroupUser TEXT,
    AppMsgType INTEGER
);
