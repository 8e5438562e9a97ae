// Stand-in for the Exchange management snap-ins, which come from an Exchange server: only the one cmdlet
// the libraries call. Get-MailboxPermission reads its rows from the CSV file named by the environment
// variable EXCHANGE_MAILBOX_PERMISSIONS, header Identity,User,AccessRights,IsInherited,Deny, with
// several AccessRights separated by ';'.
using System;
using System.Management.Automation;
using Microsoft.VisualBasic.FileIO;

namespace Exchange
{
    [Cmdlet(VerbsCommon.Get, "MailboxPermission")]
    public class GetMailboxPermissionCommand : PSCmdlet
    {
        [Parameter(Mandatory = true)]
        public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            bool found = false;
            using (TextFieldParser parser = new TextFieldParser(Environment.GetEnvironmentVariable("EXCHANGE_MAILBOX_PERMISSIONS")))
            {
                parser.SetDelimiters(",");
                parser.ReadFields();
                while (!parser.EndOfData)
                {
                    string[] row = parser.ReadFields();
                    if (!string.Equals(row[0], Identity, StringComparison.OrdinalIgnoreCase))
                        continue;
                    found = true;
                    PSObject permission = new PSObject();
                    permission.Properties.Add(new PSNoteProperty("Identity", row[0]));
                    permission.Properties.Add(new PSNoteProperty("User", row[1]));
                    permission.Properties.Add(new PSNoteProperty("AccessRights", row[2].Split(';')));
                    permission.Properties.Add(new PSNoteProperty("IsInherited", bool.Parse(row[3])));
                    permission.Properties.Add(new PSNoteProperty("Deny", bool.Parse(row[4])));
                    WriteObject(permission);
                }
            }
            if (!found)
            {
                ThrowTerminatingError(new ErrorRecord(
                    new ItemNotFoundException("The operation couldn't be performed because object '" + Identity + "' couldn't be found."),
                    "MailboxNotFound", ErrorCategory.ObjectNotFound, Identity));
            }
        }
    }
}
