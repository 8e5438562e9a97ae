/*
 * Runs a caller-supplied PowerShell script in a new runspace with the Exchange management snap-in
 * loaded and returns the output as one string, or a marker string on failure. The runspace is
 * created per call and closed in the finally block.
 */
using System;
using System.Linq;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace GetMailboxPerm
{
    public class MailboxPerm
    {
        public string Get_MailBoxPermission(string command)
        {
            Runspace SCO_runspace = null;
            try
            {

                RunspaceConfiguration runspaceConfiguration = RunspaceConfiguration.Create();
                PSSnapInException snapInException = null;
                runspaceConfiguration.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
                SCO_runspace = RunspaceFactory.CreateRunspace(runspaceConfiguration);

                SCO_runspace.Open();
                Pipeline pipeline = SCO_runspace.CreatePipeline();
                pipeline.Commands.AddScript(command);

                // Add the output command to the pipeline 
                pipeline.Commands.Add("Out-String");

                // Out-String ends the pipeline, so the results are text that concatenates into the
                // formatted output; no results give an empty string.
                var results = pipeline.Invoke();
                var stringBuilder = new StringBuilder();
                foreach (var obj in results)
                    stringBuilder.Append(obj.ToString());

                return stringBuilder.ToString();
            }
            catch (CmdletInvocationException)
            {
                // Script, parse, binding and unknown-command errors all return "Invalid", so
                // callers cannot tell them apart.
                return "Invalid";
            }
            catch (ParseException)
            {
                return "Invalid";
            }
            catch (ParameterBindingException){
                return "Invalid";
            }
            catch(CommandNotFoundException){
                return "Invalid";
            }
            catch (PSArgumentException)
            {
                return "EMS";
            }
            catch (Exception e)
            {
               // Appends the exception's full text, including its type and message.
               return "EMSError" + e;
            }
            finally
            {
                // The runspace stays null if setup fails before it is created.
                if (SCO_runspace != null)
                {
                    SCO_runspace.Close();
                }
            }
        }
    }
}
