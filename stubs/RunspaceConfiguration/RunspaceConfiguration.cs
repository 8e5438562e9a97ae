// Stand-in for Windows PowerShell's RunspaceConfiguration, which PowerShell 7 no longer holds. It keeps
// only the members the libraries call and hands on to PowerShell 7's InitialSessionState.
using System;
using System.IO;

namespace System.Management.Automation.Runspaces
{
    public class RunspaceConfiguration
    {
        private readonly InitialSessionState sessionState;

        private RunspaceConfiguration(InitialSessionState sessionState)
        {
            this.sessionState = sessionState;
        }

        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration(InitialSessionState.CreateDefault());
        }

        // Lets RunspaceFactory.CreateRunspace(configuration) bind to CreateRunspace(InitialSessionState).
        public static implicit operator InitialSessionState(RunspaceConfiguration configuration)
        {
            return configuration.sessionState;
        }

        // PowerShell 7 has no registry of snap-ins: a snap-in counts as installed when a module manifest
        // named after it stands beside the program. No PSSnapInInfo can be built outside PowerShell, so
        // null is returned; the callers do not read it.
        public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
            string manifest = Path.Combine(AppContext.BaseDirectory, name + ".psd1");
            if (!File.Exists(manifest))
            {
                throw new PSArgumentException("The Windows PowerShell snap-in '" + name + "' is not installed on this machine.");
            }
            sessionState.ImportPSModule(new[] { manifest });
            return null;
        }
    }
}
