# Stand-in for the Exchange 2007 management snap-in: see GetMailboxPermissionCommand.cs.
@{
    RootModule = 'Exchange.dll'
    ModuleVersion = '8.0'
    CmdletsToExport = 'Get-MailboxPermission'
}
