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

CREATE TABLE IF NOT EXISTS CHATTOP (
  visitorid TEXT PRIMARY KEY, istop INTEGER, settime DATETIME, operatorid INTEGER);

CREATE TABLE IF NOT EXISTS tb_knowledgetype (
  id INTEGER PRIMARY KEY, name TEXT, pid INTEGER, seq INTEGER, ticks INTEGER, isdel INTEGER,
  createtime DATETIME, operatorid INTEGER);

CREATE TABLE IF NOT EXISTS tb_knowledgequestion (
  id INTEGER PRIMARY KEY, question TEXT, typeid INTEGER, keywords TEXT, seq INTEGER, ticks INTEGER,
  isdel INTEGER, question1 TEXT, question2 TEXT, question3 TEXT, question4 TEXT, question5 TEXT,
  question6 TEXT, question7 TEXT, question8 TEXT, question9 TEXT, answer TEXT, span TEXT,
  contenttype INTEGER, contentlink TEXT, coverimage TEXT, summary TEXT, passed INTEGER,
  createtime DATETIME, operatorid INTEGER);

CREATE TABLE IF NOT EXISTS operatorlog (
  id INTEGER PRIMARY KEY AUTOINCREMENT, operatorname TEXT, IP TEXT, IPLocation TEXT, ActTime DATETIME,
  Status INTEGER, TriggerType INTEGER, Device INTEGER, [mac] TEXT, WxNickname TEXT, QQNickname TEXT);

CREATE TABLE IF NOT EXISTS SESSION (
  sessionid INTEGER PRIMARY KEY, visitorid TEXT, createtime DATETIME, sessionstatus INTEGER,
  initiator INTEGER, receiver INTEGER, eventname TEXT, initiatorip TEXT, receiverip TEXT,
  session_id INTEGER, session_sub_id TEXT, original_id TEXT, group_id INTEGER, operator_id INTEGER, data_source INTEGER,
  city_name TEXT, customer_service_name TEXT, session_event_state INTEGER, source_from TEXT, session_rated INTEGER,
  session_time DATETIME, session_endtime DATETIME, visit_subject TEXT, tag_names TEXT, product_name TEXT,
  first_content TEXT, last_content TEXT);

-- History (Code/Data/HistoryData*.cs, Code/Data/History/*, TmpData.cs)
CREATE TABLE IF NOT EXISTS HistorySynMark (
  DateMarker DATETIME, PackageNumber INTEGER, LastTime INTEGER, IsMemComplete INTEGER);

CREATE TABLE IF NOT EXISTS hsessionitem (
  sessionid INTEGER PRIMARY KEY, visitorid TEXT, visitorname TEXT, nickname TEXT, begintime DATETIME,
  endtime DATETIME, accessway INTEGER, appid TEXT, appname TEXT, openid TEXT, province TEXT, city TEXT,
  sex INTEGER, evaluateid INTEGER, evaluateremark TEXT);

CREATE TABLE IF NOT EXISTS evaluatereportitem (begintime DATETIME, endtime DATETIME);

CREATE TABLE IF NOT EXISTS tmpsessionitem (
  sessionid INTEGER PRIMARY KEY, visitorid TEXT, initiator INTEGER, receiver INTEGER, begintime DATETIME,
  operatorname TEXT, datasource INTEGER, evaluateid INTEGER, evaluateremark TEXT);

CREATE TABLE IF NOT EXISTS tmpmessageitem (
  msgid TEXT, sessionid INTEGER, content TEXT, msgtype INTEGER, contenttype INTEGER, createtime DATETIME,
  other TEXT, sender TEXT, sendername TEXT, receiver TEXT, receivername TEXT, isdel INTEGER, ticks INTEGER,
  logtype INTEGER, appdata TEXT, visitorid TEXT, interrupt INTEGER);

CREATE TABLE IF NOT EXISTS HMessage (
  msgid TEXT UNIQUE, sessionid INTEGER, content TEXT, msgtype INTEGER, contenttype INTEGER,
  createtime DATETIME, sender TEXT, sendername TEXT, receiver TEXT, receivername TEXT, other TEXT,
  logtype INTEGER, appdata TEXT, interrupt INTEGER, clientdata TEXT, visitorid TEXT);

CREATE TABLE IF NOT EXISTS htrack (
  createtime DATETIME, pagerefer TEXT, pagetitle TEXT, pageurl TEXT, trackid TEXT, sessionid INTEGER,
  visitorid TEXT, accessway INTEGER, ip TEXT, iplocation TEXT, visitway TEXT, searchkey TEXT,
  searchengine TEXT, sessiontype INTEGER);

CREATE TABLE IF NOT EXISTS TMP_SESSION (
  sessionid INTEGER PRIMARY KEY, visitorid TEXT, createtime DATETIME, receiver INTEGER, eventname TEXT,
  initiatorname TEXT, nickname TEXT, contanctname TEXT, contanctphone TEXT, ipaddress TEXT, countrycn TEXT,
  sessionstatus INTEGER, initiator INTEGER, receivername TEXT, receiverip TEXT, initiatorip TEXT,
  clientpath TEXT, referrer TEXT, productname TEXT, comfrom TEXT, isintitiative INTEGER);

CREATE TABLE IF NOT EXISTS T_USER (uid INTEGER PRIMARY KEY, ACCOUNT TEXT, TRUENAME TEXT);

CREATE TABLE IF NOT EXISTS tb_history_session (
  sessionid INTEGER PRIMARY KEY, visitorid TEXT, initiator INTEGER, receiver INTEGER, begintime DATETIME,
  endtime DATETIME, session_id INTEGER, session_sub_id TEXT, original_id TEXT, group_id INTEGER, operator_id INTEGER,
  data_source INTEGER, city_name TEXT, customer_service_name TEXT, session_event_state INTEGER, source_from TEXT,
  session_rated INTEGER, session_time DATETIME, session_endtime DATETIME, visit_subject TEXT, tag_names TEXT,
  product_name TEXT, first_content TEXT, last_content TEXT);

CREATE TABLE IF NOT EXISTS tb_history_message (
  msgid TEXT, sessionid INTEGER, content TEXT, msgtype INTEGER, contenttype INTEGER, createtime DATETIME,
  postdatetime DATETIME, other TEXT, sender TEXT, sendername TEXT, receiver TEXT, receivername TEXT,
  isdel INTEGER, ticks INTEGER, logtype INTEGER, appdata TEXT, visitorid TEXT, interrupt INTEGER);

CREATE TABLE IF NOT EXISTS tb_history_track (
  sessionid INTEGER, trackid TEXT, createtime DATETIME, pagerefer TEXT, pagetitle TEXT, pageurl TEXT,
  isdel INTEGER, ticks INTEGER);

CREATE TABLE IF NOT EXISTS tb_tmp_message (
  msgid TEXT, sessionid INTEGER, content TEXT, msgtype INTEGER, contenttype INTEGER, createtime DATETIME,
  postdatetime DATETIME, other TEXT, sender TEXT, sendername TEXT, receiver TEXT, receivername TEXT,
  isdel INTEGER, ticks INTEGER, logtype INTEGER, appdata TEXT, visitorid TEXT, interrupt INTEGER);

-- Read by HistoryData.SourceStatistics GetSourceStatistics (the report window's statistics); nothing in the code fills them.
-- add/del/online are the conditions JsReportObject.StatisticsReports hands it, applied to both tables.
CREATE TABLE IF NOT EXISTS t_SourceStatistics (
  zone TEXT, sTime DATETIME, times INTEGER, totalTime INTEGER, positionType INTEGER, isUsed INTEGER,
  isAttended INTEGER, isPaomo INTEGER, isWechat INTEGER, "add" TEXT, del TEXT, online TEXT);

CREATE TABLE IF NOT EXISTS t_HistoryEp (
  createDate DATETIME, total INTEGER, isNew INTEGER, ding INTEGER, reLogin INTEGER, lordplayer TEXT,
  "add" TEXT, del TEXT, online TEXT);
