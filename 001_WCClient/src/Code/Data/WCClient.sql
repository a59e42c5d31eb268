-- The local account database. No database file ships; BaseData runs this script to create
-- cache/<account>/WCClient.db when the file is missing. Tables and columns are the ones the
-- built Data classes read and write.

CREATE TABLE IF NOT EXISTS SETTING (NAME TEXT, VALUE TEXT);

CREATE TABLE IF NOT EXISTS SYS_DICTIONARY (
  dictid INTEGER PRIMARY KEY, name TEXT, content TEXT, kind INTEGER, seq INTEGER,
  isdel INTEGER, ticks INTEGER, pid INTEGER, num INTEGER);

CREATE TABLE IF NOT EXISTS customers (
  customid TEXT PRIMARY KEY, channel INTEGER, channelnote TEXT, webid TEXT, oaid TEXT, oamark TEXT,
  appid TEXT, appmark TEXT, wxid TEXT, wxuin TEXT, name TEXT, age INTEGER, sex INTEGER, tel TEXT,
  qq TEXT, weixin TEXT, weibo TEXT, address TEXT, email TEXT, remark TEXT, company TEXT, os TEXT,
  browser TEXT, pageurl TEXT, pagetitle TEXT, pagerefer TEXT, searchkey TEXT, country TEXT,
  province TEXT, city TEXT, createtime DATETIME, updatetime DATETIME, modifier INTEGER, owner INTEGER,
  shares TEXT, groupid INTEGER, tags TEXT, ticks INTEGER, isdel INTEGER, contact TEXT,
  field1 TEXT, field2 TEXT, field3 TEXT, field4 TEXT, field5 TEXT, field6 TEXT, field7 TEXT,
  field8 TEXT, field9 TEXT);

CREATE VIEW IF NOT EXISTS vw_ct_sum AS SELECT * FROM customers;

CREATE TABLE IF NOT EXISTS customgroups (id INTEGER PRIMARY KEY, ticks INTEGER);

CREATE TABLE IF NOT EXISTS custag (
  id INTEGER PRIMARY KEY, tagid INTEGER, customid TEXT, createtime DATETIME, operatorid INTEGER,
  ticks INTEGER, isdel INTEGER);

CREATE TABLE IF NOT EXISTS WorkOrder (
  id TEXT PRIMARY KEY, createtime DATETIME, state INTEGER, typeid INTEGER, creator INTEGER,
  allotoperatorid INTEGER, groupid INTEGER, carbons TEXT, channel INTEGER, deadline DATETIME,
  handletime DATETIME, handler INTEGER, replys INTEGER, level INTEGER, content TEXT,
  contenttype INTEGER, isdel INTEGER, ticks INTEGER, visitorid TEXT, sessionid TEXT,
  noallotoperatorid INTEGER, createwechat INTEGER, joinoperatorids TEXT, processoperatorid TEXT);

CREATE TABLE IF NOT EXISTS broadcasttype (
  id INTEGER PRIMARY KEY, name TEXT, remark TEXT, pid INTEGER, seq INTEGER, ownerid INTEGER,
  newid INTEGER, ticks INTEGER, isdel INTEGER);

CREATE TABLE IF NOT EXISTS broadcast (
  id INTEGER PRIMARY KEY, typeid INTEGER, title TEXT, content TEXT, shortcut TEXT, ownerid INTEGER,
  seq INTEGER, keywords TEXT, contenttype INTEGER, contenttitle TEXT, contentlink TEXT,
  coverimage TEXT, summary TEXT, ticks INTEGER, isdel INTEGER);
