# Stand-in for the Exchange 2010 management snap-in: see GetMailboxPermissionCommand.cs.
@{
    RootModule = 'Exchange.dll'
    ModuleVersion = '14.0'
    CmdletsToExport = 'Get-MailboxPermission'
}
