using System;
using System.IO;
using GetMailboxPerm;
using PowerShellUtilNetModule;
using Xunit;

namespace Tests
{
    // Runs both libraries against the Exchange stand-in beside the tests, on permissions written here.
    public class MailboxPermissionTests
    {
        static MailboxPermissionTests()
        {
            // The third row's quoted field has doubled quotes and reads back as Sales/Pat "Boss"
            // $x. Its slash, quotes and dollar sign let the file-name test check that the identity
            // reaches the cmdlet unchanged.
            string csv = Path.Combine(Directory.CreateTempSubdirectory().FullName, "permissions.csv");
            File.WriteAllText(csv, "Identity,User,AccessRights,IsInherited,Deny\n"
                + "alice,CORP\\bob,FullAccess;ReadPermission,False,False\n"
                + "alice,NT AUTHORITY\\SELF,FullAccess,True,False\n"
                + "\"Sales/Pat \"\"Boss\"\" $x\",CORP\\carol,SendAs,False,True\n"
                + "CORP\\pat,CORP\\carol,SendAs,False,True\n");
            Environment.SetEnvironmentVariable("EXCHANGE_MAILBOX_PERMISSIONS", csv);
        }

        private static string NewLogPath()
        {
            string logPath = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(logPath, "logs"));
            // getMailboxPermission writes into temp/MailboxPermissionLog, so that folder is
            // created alongside logs.
            Directory.CreateDirectory(Path.Combine(logPath, "temp", "MailboxPermissionLog"));
            return logPath;
        }

        private static string ReadLog(string logPath)
        {
            return File.ReadAllText(Path.Combine(logPath, "logs", "PowerShellLogs.txt"));
        }

        /// <summary>
        /// The log line ends in the snap-in the version string picked: 14.3 gives :2010 and 8.3
        /// gives :2007.
        /// </summary>
        [Theory]
        [InlineData("Version 14.3 (Build 123.4)", "2010")]
        [InlineData("Version 8.3 (Build 83.6)", "2007")]
        public void ExecuteCommandListsUsersAndRightsWithTheSnapInOfTheVersion(string version, string snapIn)
        {
            string logPath = NewLogPath();
            PowerShellUtil util = new PowerShellUtil(version, logPath);
            string output = util.executeCommmand("Get-MailboxPermission -Identity alice | fl User,AccessRights");
            util.closeRunSpace();
            // Format-List pads each name to the longest selected one, AccessRights, so User is
            // followed by nine spaces.
            Assert.Contains("User         : CORP\\bob", output);
            // The stub splits FullAccess;ReadPermission into an array, which Format-List shows in
            // braces.
            Assert.Contains("AccessRights : {FullAccess, ReadPermission}", output);
            Assert.Contains("User         : NT AUTHORITY\\SELF", output);
            Assert.Contains(":" + snapIn + Environment.NewLine, ReadLog(logPath));
        }

        /// <summary>
        /// A misspelled cmdlet, an unclosed parenthesis and an identity missing from the CSV each
        /// give Invalid. In the last case the stub throws a terminating error.
        /// </summary>
        [Theory]
        [InlineData("Get-MailboxPermision -Identity alice", "CommandNotFoundException")]
        [InlineData("Get-MailboxPermission -Identity (alice", "ParseException")]
        [InlineData("Get-MailboxPermission -Identity nobody", "CmdletInvocationException")]
        public void ExecuteCommandAnswersInvalidAndLogsTheException(string command, string exception)
        {
            string logPath = NewLogPath();
            PowerShellUtil util = new PowerShellUtil("Version 14.3", logPath);
            Assert.Equal("Invalid", util.executeCommmand(command));
            util.closeRunSpace();
            Assert.Contains(exception + "  -   " + command + "  -   ", ReadLog(logPath));
        }

        [Theory]
        [InlineData("Sales/Pat \"Boss\" $x", "Sales_Pat \"Boss\" $x.txt")]
        [InlineData("CORP\\pat", "CORP_pat.txt")]
        public void GetMailboxPermissionWritesTheMailboxFileWithSlashesReplaced(string identity, string fileName)
        {
            string logPath = NewLogPath();
            PowerShellUtil util = new PowerShellUtil("Version 14.3", logPath);
            // An empty string is the success answer, so the permissions are checked in the written
            // file.
            Assert.Equal("", util.getMailboxPermission(identity));
            util.closeRunSpace();
            // Slashes in the identity become underscores in the file name, so CORP\pat gives
            // CORP_pat.txt.
            string text = File.ReadAllText(Path.Combine(logPath, "temp", "MailboxPermissionLog", fileName));
            Assert.Contains("User         : CORP\\carol", text);
            Assert.Contains("AccessRights : {SendAs}", text);
            Assert.Contains("Deny         : True", text);
        }

        [Fact]
        public void GetMailBoxPermissionListsUsersAndAnswersInvalidForAMisspelledCommand()
        {
            MailboxPerm mailboxPerm = new MailboxPerm();
            string output = mailboxPerm.Get_MailBoxPermission("Get-MailboxPermission -Identity alice | fl User");
            Assert.Contains("CORP\\bob", output);
            Assert.Contains("NT AUTHORITY\\SELF", output);
            Assert.Equal("Invalid", mailboxPerm.Get_MailBoxPermission("Get-MailboxPermision -Identity alice"));
        }
    }
}
