-- The server's database: every table and column that the code reads or writes, and the `static`
-- rows read at start. Safe to load again: nothing that is there is dropped.
CREATE DATABASE IF NOT EXISTS `multiuserserverdb`;
USE `multiuserserverdb`;

CREATE TABLE IF NOT EXISTS `static` (
  `name` VARCHAR(64) NOT NULL PRIMARY KEY,
  `value` VARCHAR(255) NOT NULL DEFAULT ''
);
INSERT IGNORE INTO `static` (`name`, `value`) VALUES
  ('Maximum_Connections', '100'),
  ('Maximum_Delay_between_Packets', '5'),
  ('UPDATE_MYSQL_USERCOUNT', '1'),
  ('Server_Port', '30000'),
  ('Online_Users', '0');

CREATE TABLE IF NOT EXISTS `users` (
  `ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `username` VARCHAR(64) NOT NULL,
  `figure` VARCHAR(255) NOT NULL DEFAULT '',
  `sex` CHAR(1) NOT NULL DEFAULT 'M',
  `Mission` VARCHAR(255) NOT NULL DEFAULT '',
  `level` INT NOT NULL DEFAULT 1,
  `swimfigure` VARCHAR(255) NOT NULL DEFAULT '',
  `gametickets` INT NOT NULL DEFAULT 0,
  `ticket` VARCHAR(128) NOT NULL DEFAULT '',
  `HKSession` VARCHAR(128) NOT NULL DEFAULT '',
  `sitesession` VARCHAR(128) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS `fuserights` (
  `level` INT NOT NULL,
  `fuseright` VARCHAR(64) NOT NULL
);

-- `Expire` holds DateTime.ToString(), read back with DateTime.Parse.
CREATE TABLE IF NOT EXISTS `bans` (
  `IP` VARCHAR(64) NOT NULL,
  `Expire` VARCHAR(64) NOT NULL
);

CREATE TABLE IF NOT EXISTS `habbobans` (
  `HabboID` INT NOT NULL,
  `Expire` VARCHAR(64) NOT NULL,
  `Reason` TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS `chatlogs` (
  `RoomID` INT NOT NULL PRIMARY KEY,
  `Value` MEDIUMTEXT NOT NULL,
  `LastUpdated` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS `moderationlogs` (
  `ModID` INT NOT NULL,
  `HabboID/Username` INT NULL,
  `Type` VARCHAR(64) NOT NULL,
  `Value` TEXT NOT NULL,
  `Added` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- `heightmap`: one line a row, a digit for a tile's height and x where there is no tile.
CREATE TABLE IF NOT EXISTS `roommodels` (
  `model` VARCHAR(64) NOT NULL PRIMARY KEY,
  `heightmap` TEXT NOT NULL,
  `doorx` INT NOT NULL,
  `doory` INT NOT NULL
);

-- `state`: 0 open, 1 closed, 2 password, 3 HC only.
CREATE TABLE IF NOT EXISTS `rooms` (
  `ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` VARCHAR(64) NOT NULL,
  `description` VARCHAR(255) NOT NULL DEFAULT '',
  `ownerid` INT NOT NULL DEFAULT 0,
  `showowner` TINYINT NOT NULL DEFAULT 1,
  `state` INT NOT NULL DEFAULT 0,
  `userlimit` INT NOT NULL DEFAULT 25,
  `model` VARCHAR(64) NOT NULL,
  `wallpaper` VARCHAR(16) NOT NULL DEFAULT '0',
  `floor` VARCHAR(16) NOT NULL DEFAULT '0',
  `siblingid` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `roomrights` (
  `roomid` INT NOT NULL,
  `userid` INT NOT NULL
);

-- `pathfindvalue`: 1 seat, -1 blocks walking, 0 otherwise. `roomid` 0 is no room.
CREATE TABLE IF NOT EXISTS `furniture` (
  `ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `roomid` INT NOT NULL DEFAULT 0,
  `sprite` VARCHAR(64) NOT NULL,
  `x` INT NOT NULL DEFAULT 0,
  `y` INT NOT NULL DEFAULT 0,
  `z` DOUBLE NOT NULL DEFAULT 0,
  `rotation` INT NOT NULL DEFAULT 0,
  `colour` VARCHAR(64) NOT NULL DEFAULT '',
  `status` VARCHAR(64) NOT NULL DEFAULT '',
  `pathfindvalue` INT NOT NULL DEFAULT 0,
  `length` INT NOT NULL DEFAULT 1,
  `width` INT NOT NULL DEFAULT 1,
  `teleportid` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `itemtypes` (
  `id` INT NOT NULL PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS `posters` (
  `ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `roomid` INT NOT NULL DEFAULT 0,
  `sprite` VARCHAR(64) NOT NULL,
  `length` VARCHAR(16) NOT NULL DEFAULT '',
  `width` VARCHAR(16) NOT NULL DEFAULT '',
  `custom` VARCHAR(255) NOT NULL DEFAULT '',
  `rotation` VARCHAR(16) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS `roomdimmer` (
  `ItemID` INT NOT NULL PRIMARY KEY,
  `On` INT NOT NULL DEFAULT 1,
  `Preset` INT NOT NULL DEFAULT 1,
  `Preset1BG` INT NOT NULL DEFAULT 0,
  `Preset2BG` INT NOT NULL DEFAULT 0,
  `Preset3BG` INT NOT NULL DEFAULT 0,
  `Preset1Hex` VARCHAR(16) NOT NULL DEFAULT '#000000',
  `Preset2Hex` VARCHAR(16) NOT NULL DEFAULT '#000000',
  `Preset3Hex` VARCHAR(16) NOT NULL DEFAULT '#000000',
  `Preset1Alpha` INT NOT NULL DEFAULT 255,
  `Preset2Alpha` INT NOT NULL DEFAULT 255,
  `Preset3Alpha` INT NOT NULL DEFAULT 255
);

CREATE TABLE IF NOT EXISTS `bots` (
  `ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `roomid` INT NOT NULL,
  `name` VARCHAR(64) NOT NULL,
  `figure` VARCHAR(255) NOT NULL DEFAULT '',
  `motto` VARCHAR(255) NOT NULL DEFAULT '',
  `x` INT NOT NULL DEFAULT 0,
  `y` INT NOT NULL DEFAULT 0,
  `direction` INT NOT NULL DEFAULT 2
);

-- The tiles that the bot `ID` walks to now and then.
CREATE TABLE IF NOT EXISTS `botwalking` (
  `ID` INT NOT NULL,
  `x` INT NOT NULL,
  `y` INT NOT NULL
);
