// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the soft input panel of the Pocket PC, which
// exists only on the device: a component with the Enabled property that the forms set, nothing
// more. Compiled into the program by src/InstallationMonitor.csproj.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : System.ComponentModel.Component
    {
        private bool myEnabled;

        public bool Enabled
        {
            get { return myEnabled; }
            set { myEnabled = value; }
        }
    }
}
