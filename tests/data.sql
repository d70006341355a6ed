-- The tests' sample rows; loaded over schema.sql before each test run.
USE `multiuserserverdb`;
DELETE FROM `users`; DELETE FROM `fuserights`; DELETE FROM `bans`; DELETE FROM `habbobans`;
DELETE FROM `chatlogs`; DELETE FROM `moderationlogs`; DELETE FROM `roommodels`; DELETE FROM `rooms`;
DELETE FROM `roomrights`; DELETE FROM `furniture`; DELETE FROM `posters`; DELETE FROM `roomdimmer`;
DELETE FROM `bots`; DELETE FROM `botwalking`;
UPDATE `static` SET `value` = '0' WHERE `name` = 'Online_Users';

INSERT INTO `users` (`ID`, `username`, `figure`, `sex`, `Mission`, `level`, `ticket`, `HKSession`, `sitesession`) VALUES
  (1, 'admin', 'hd-180-1', 'M', 'staff', 5, 'ticket-admin', 'hk-admin', 'site-admin'),
  (2, 'bob', 'hd-190-2', 'M', 'hello', 1, 'ticket-bob', 'hk-bob', 'site-bob'),
  (3, 'carl', 'hd-200-3', 'M', '', 1, 'ticket-carl', '', 'site-carl'),
  (4, 'dora', 'hd-600-4', 'F', '', 1, 'ticket-dora', '', ''),
  (5, 'eve', 'hd-600-5', 'F', '', 1, 'ticket-eve', '', ''),
  (6, 'frank', 'hd-180-6', 'M', '', 1, 'ticket-frank', '', ''),
  (7, 'gina', 'hd-600-7', 'F', '', 1, 'ticket-gina', '', ''),
  (8, 'hank', 'hd-180-8', 'M', '', 1, 'ticket-hank', '', ''),
  (9, 'ivan', 'hd-180-9', 'M', '', 1, 'ticket-ivan', '', 'site-ivan'),
  (10, 'dave', 'hd-180-10', 'M', '', 1, 'ticket-dave', '', '');
INSERT INTO `habbobans` (`HabboID`, `Expire`, `Reason`) VALUES (4, '1/1/2099 12:00:00 AM', 'cheating');
INSERT INTO `fuserights` (`level`, `fuseright`) VALUES
  (5, 'fuse_kick'), (5, 'fuse_ban'), (5, 'fuse_alert'), (5, 'fuse_enter_locked_rooms');

-- A 6 by 5 room, door at 0,2; row 1 climbs to height 2 at x 5.
INSERT INTO `roommodels` (`model`, `heightmap`, `doorx`, `doory`) VALUES
  ('model_a', 'xxxxxx\nx00002\n000000\nx00000\nx00000', 0, 2);

INSERT INTO `rooms` (`ID`, `name`, `description`, `ownerid`, `showowner`, `state`, `userlimit`, `model`, `wallpaper`, `floor`, `siblingid`) VALUES
  (1, 'Lobby', 'open room', 1, 1, 0, 25, 'model_a', '201', '110', 0),
  (2, 'Closed', 'closed room', 2, 0, 1, 25, 'model_a', '0', '0', 0),
  (3, 'Secret', 'password room', 2, 0, 2, 25, 'model_a', '0', '0', 0),
  (4, 'Tiny', 'room for one', 2, 0, 0, 1, 'model_a', '0', '0', 0),
  (5, 'Pool', 'public room', 0, 0, 0, 25, 'model_a', '0', '0', 6),
  (6, 'Pool deck', 'its other part', 0, 0, 0, 25, 'model_a', '0', '0', 5),
  (7, 'Bots', 'room with a bot', 2, 0, 0, 25, 'model_a', '0', '0', 0),
  (8, 'Chat', 'room to talk in', 2, 0, 0, 25, 'model_a', '0', '0', 0),
  (9, 'Walks', 'room to walk in', 2, 0, 0, 25, 'model_a', '0', '0', 0),
  (10, 'Garden', 'one part', 2, 0, 0, 20, 'model_a', '0', '0', 11),
  (11, 'Garden back', 'other part', 2, 0, 0, 15, 'model_a', '0', '0', 10),
  (12, 'Items', 'room with furniture', 1, 0, 0, 25, 'model_a', '0', '0', 0),
  (13, 'Disco', 'room with a dimmer', 1, 0, 0, 25, 'model_a', '0', '0', 0);
INSERT INTO `roomrights` (`roomid`, `userid`) VALUES (12, 2), (13, 2);

INSERT INTO `furniture` (`ID`, `roomid`, `sprite`, `x`, `y`, `z`, `rotation`, `colour`, `status`, `pathfindvalue`, `length`, `width`) VALUES
  (10, 1, 'chair', 3, 3, 1.5, 4, '0,0,0', '', 1, 1, 1),
  (11, 12, 'table', 2, 1, 0, 0, '0,0,0', '', -1, 2, 1),
  (12, 12, 'gate', 2, 4, 0, 0, '0,0,0', 'o', 0, 1, 1),
  (13, 12, 'present_gen1', 5, 4, 0, 0, '0,0,0', '', -1, 1, 1),
  (14, 12, 'lamp', 5, 3, 0, 0, '0,0,0', '0', -1, 1, 1),
  (20, 9, 'wall', 2, 1, 0, 0, '0,0,0', '', -1, 1, 3),
  (21, 9, 'chair', 4, 2, 1, 2, '0,0,0', '', 1, 1, 1);
INSERT INTO `posters` (`ID`, `roomid`, `sprite`, `length`, `width`, `custom`, `rotation`) VALUES
  (30, 1, 'roomdimmer', '2', '3', '', 'l'),
  (31, 1, 'poster', '4', '3', '5', 'r'),
  (32, 12, 'wallsign', '5', '3', '0', 'r'),
  (33, 12, 'poster', '6', '3', '5', 'r'),
  (34, 12, 'post.it', '7', '3', 'FFFF33', 'r'),
  (35, 12, 'roomdimmer', '2', '3', '', 'l'),
  (36, 13, 'roomdimmer', '2', '3', '', 'l'),
  (37, 12, 'poster', '8', '3', '7', 'r');
INSERT INTO `roomdimmer` (`ItemID`, `On`, `Preset`, `Preset1BG`, `Preset1Hex`, `Preset1Alpha`) VALUES
  (30, 1, 1, 0, '#000000', 255), (35, 1, 1, 0, '#000000', 255), (36, 1, 1, 0, '#000000', 255);

INSERT INTO `bots` (`ID`, `roomid`, `name`, `figure`, `motto`, `x`, `y`, `direction`) VALUES
  (1, 7, 'Waiter', 'hd-180-9', 'at your service', 3, 3, 4);
INSERT INTO `botwalking` (`ID`, `x`, `y`) VALUES (1, 5, 4);
