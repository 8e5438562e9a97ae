// Runs each job of both libraries once. Arguments: a log folder, an Exchange version string and a
// mailbox identity.
using System;
using System.IO;
using GetMailboxPerm;
using PowerShellUtilNetModule;

// The log folder must already hold logs and temp/MailboxPermissionLog, so both are created before
// either library runs.
string logPath = Path.GetFullPath(args[0]);
string permissionLog = Path.Combine(logPath, "temp", "MailboxPermissionLog");
Directory.CreateDirectory(Path.Combine(logPath, "logs"));
Directory.CreateDirectory(permissionLog);
string identity = args[2];

PowerShellUtil util = new PowerShellUtil(args[1], logPath);
// Only files written since this moment are printed, which skips older mailbox files already in the
// folder.
DateTime start = DateTime.UtcNow;
Console.WriteLine("getMailboxPermission: \"" + util.getMailboxPermission(identity) + "\"");
foreach (string file in Directory.GetFiles(permissionLog))
    if (File.GetLastWriteTimeUtc(file) >= start)
        Console.WriteLine(file + ":" + Environment.NewLine + File.ReadAllText(file));

// Doubling single quotes keeps the identity literal inside the single-quoted PowerShell string, so
// O'Neil becomes 'O''Neil'.
string command = "Get-MailboxPermission -Identity '" + identity.Replace("'", "''") + "' | fl User,AccessRights,IsInherited,Deny";
Console.WriteLine("executeCommmand: " + util.executeCommmand(command));
util.closeRunSpace();
Console.WriteLine("Get_MailBoxPermission: " + new MailboxPerm().Get_MailBoxPermission(command));
