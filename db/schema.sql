CREATE DATABASE IF NOT EXISTS wa CHARACTER SET utf8mb4;
GRANT ALL ON wa.* TO 'wa'@'localhost' IDENTIFIED BY 'wa';
USE wa;
CREATE TABLE IF NOT EXISTS `User` (UserId INT PRIMARY KEY, Email VARCHAR(100), NickName VARCHAR(50));
CREATE TABLE IF NOT EXISTS Message (MessageID INT AUTO_INCREMENT PRIMARY KEY, `From` INT, `To` INT, Content TEXT,
    CreatedTime DATETIME, MsgCategory VARCHAR(10), ProjectId INT, ProposalId INT, Status VARCHAR(10), CreatedBy VARCHAR(50));
INSERT IGNORE INTO `User` VALUES (1, 'staff@example.com', '管理员'), (2, 'li@example.com', '小李'),
    (3, 'wang@example.com', '小王'), (4, '', '小张'), (5, 'zhao@example.com', '小赵');
INSERT IGNORE INTO Message VALUES
    (1, 1, 2, '申请已收到', '2026-01-05', 'System', 1, NULL, 'Unread', '管理员'),
    (2, 2, 1, '何时审核？', '2026-01-05', 'User', 1, NULL, 'Unread', '小李'),
    (3, 1, 3, '另一份申请', '2026-01-05', 'System', 1, NULL, 'Unread', '管理员'),
    (4, 1, 3, '初审通过', '2026-01-06', 'System', 2, NULL, 'Unread', '管理员'),
    (5, 3, 1, '谢谢审核', '2026-01-06', 'User', 2, NULL, 'Unread', '小王'),
    (6, 5, 3, '想加入提议', '2026-01-07', 'User', NULL, 1, 'Unread', '小赵'),
    (7, 1, 5, '请补预算', '2026-01-08', 'System', 3, NULL, 'Unread', '管理员'),
    (8, 2, 4, '合同看了吗', '2026-01-09', 'User', 4, NULL, 'Unread', '小李');
