/*
 * Wraps a Windows PowerShell runspace that has an Exchange management snap-in loaded, so callers
 * can run script text and get its output back as one string. The two-argument constructor picks
 * the snap-in from a version string and sets the base folder used for logs and output files.
 * executeCommmand creates the runspace on first use and reuses it for later commands, building a
 * new pipeline piped through Out-String each time. Listed PowerShell errors are logged and turned
 * into sentinel strings. getMailboxPermission builds an escaped Get-MailboxPermission command that
 * writes its result to a text file named after the mailbox.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;  // Windows PowerShell namespace
using System.Management.Automation.Runspaces;
using System.Text;
using System.IO;
namespace PowerShellUtilNetModule
{
    public class PowerShellUtil
    {
        /// <summary>
        /// Snap-in that initializeRunspace adds to the configuration; each constructor sets it.
        /// </summary>
        private String snapInName;
        /// <summary>
        /// Base folder: the log goes under its logs subfolder, and mailbox output goes under
        /// temp\MailboxPermissionLog.
        /// </summary>
        private String logPath;
        public RunspaceConfiguration runSpaceConfig;

        /// <summary>
        /// Stays null until initializeRunspace loads the snap-in, so executeCommmand tries to
        /// initialize again on the next call if loading failed.
        /// </summary>
        public Runspace runSpace;

        public PowerShellUtil()
        {
            snapInName = "Microsoft.Exchange.Management.PowerShell.Admin";
        }
        public PowerShellUtil(String exchangeVersion, String logPath)
        {
            this.logPath = logPath;
            // For example, "Version 14.3" selects the E2010 snap-in, while any other text, such as
            // "Version 8.3", selects the Admin snap-in.
            if (exchangeVersion.StartsWith("Version 14"))
            {
                log("2010");
                snapInName = "Microsoft.Exchange.Management.PowerShell.E2010";
            }
            else
            {
                log("2007");
                snapInName = "Microsoft.Exchange.Management.PowerShell.Admin";
            }
        }



        /// <summary>
        /// Appends a timestamped line to logPath\logs\PowerShellLogs.txt. Any error while opening
        /// or writing is swallowed, so logging never interrupts the caller, and the finally block
        /// closes the writer.
        /// </summary>
        private void log(String message)
        {
            StreamWriter writer = null;
            try
            {
                writer = File.AppendText(logPath + Path.DirectorySeparatorChar + "logs" + Path.DirectorySeparatorChar + "PowerShellLogs.txt");
                writer.WriteLine(DateTime.Now + ":"+message);
            }
            catch (Exception e)
            {

            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        public void initializeRunspace()
        {
           
            runSpaceConfig = RunspaceConfiguration.Create();
  
            PSSnapInException snapInException;

            // Import the core snap-in.
            runSpaceConfig.AddPSSnapIn(snapInName, out snapInException);

            // On failure only the message is logged and no runspace is created.
            if (snapInException != null)
            {
                log(snapInException.Message);
            }
            else
            {
                // Create the runspace. 
                runSpace = RunspaceFactory.CreateRunspace(runSpaceConfig);

                // Open the runspace. - never need to do this again
                runSpace.Open();
            }
            
        }
        public void closeRunSpace() {
            if (runSpace != null)
            {
                runSpace.Close();
                // The field is not set back to null, so a later executeCommmand call does not run
                // initializeRunspace again.
                log("runspace closed");
            }
        }
        public string executeCommmand(String command)
        {
            try
            {
                if (runSpace == null)
                {
                    initializeRunspace();
                }
                // Create a pipeline and add the command. - can never reuse
                Pipeline pipeline = runSpace.CreatePipeline();

                // AddScript treats the text as a script, so pipes and several statements inside it
                // all run.
                pipeline.Commands.AddScript(command);
                // We want the results as strings, so add the Out-String command
                // to the pipeline.
                pipeline.Commands.Add("Out-String");

                // Execute the pipeline and store the resulting output objects
                // into the collection.
                Collection<PSObject> results;
                
                    results = pipeline.Invoke();
                

                // Display the results.
                StringBuilder stringBuilder = new StringBuilder();
                // Out-String normally yields one string, but all results are concatenated in case
                // there are more.
                foreach (PSObject obj in results)
                {
                    stringBuilder.Append(obj.ToString());
                }
                return stringBuilder.ToString();
            }
            catch (CmdletInvocationException cmde) {
                // Callers tell outcomes apart by the returned text: the first four error types
                // give "Invalid", PSArgumentException gives "EMS", and anything else gives
                // "EMSError" followed by the exception's full text.
                log("CmdletInvocationException  -   "+command+"  -   " + cmde.Message);
                return "Invalid";
            }


            catch (ParseException pe)
            {
                log("ParseException  -   " + command + "  -   " + pe.Message);
                return "Invalid";
            }
            catch (ParameterBindingException pbe)
            {
                log("ParameterBindingException  -   " + command + "  -   " + pbe.Message);

                return "Invalid";
            }
            catch (CommandNotFoundException cne)
            {
                log("CommandNotFoundException  -   " + command + "  -   " + cne.Message);
                return "Invalid";
            }
            catch (PSArgumentException psae)
            {
                log("PSArgumentException  -   " + command + "  -   " + psae.Message);
                return "EMS";
            }
            catch (Exception e)
            {
                log("Exception  -   " + command + "  -   " + e.Message);
                return "EMSError" + e;
            }
        }

        // Escapes a value so that it stays literal inside a double-quoted PowerShell string.
        private static String escapeForPowerShell(String value)
        {
            // Null is returned unchanged.
            if (value == null)
                return value;
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                // Backtick is PowerShell's escape character, so a backtick, dollar sign or double
                // quote (straight or typographic) gets one in front of it. For example, a$b"c
                // becomes a`$b`"c.
                if (ch == '`' || ch == '$' || ch == '"' || ch == '\u201C' || ch == '\u201D' || ch == '\u201E')
                {
                    escaped.Append('`');
                }
                escaped.Append(ch);
            }
            return escaped.ToString();
        }

        public string getMailboxPermission(String mailboxIdentity) {
            // Only these five characters are replaced with an underscore to build the file name;
            // others, such as a colon, pass through into the path unchanged.
            String[] invalidPath = new String[] { "/", "\\", "?", "*", "|" };
            String fileName = mailboxIdentity;
            // For example, "dept/sales|x" becomes "dept_sales_x".
            for (int index = 0; index < invalidPath.Length; index++)
            {
                if (fileName.Contains(invalidPath[index]))
                {
                    fileName = fileName.Replace(invalidPath[index], "_");
                }
            }
            // The identity and the whole output path are escaped separately, so each stays a
            // literal inside its double quotes. Out-File sends the formatted list to the file
            // rather than the pipeline, so the returned string mainly carries any sentinel from
            // executeCommmand.
            String psCommand = "Get-mailboxpermission -Identity \"" + escapeForPowerShell(mailboxIdentity) + "\" | fl User,AccessRights,IsInherited,Deny | out-file -Encoding UTF8 -width 300 -filePath \""+escapeForPowerShell(logPath+Path.DirectorySeparatorChar+"temp"+Path.DirectorySeparatorChar+"MailboxPermissionLog"+ Path.DirectorySeparatorChar + fileName+".txt")+"\"";
            log(psCommand);
            string obj = this.executeCommmand(psCommand);
            // The result, including any sentinel, is logged and then returned unchanged.
            log(obj);
            return obj;
            
        }
        
    }
}
