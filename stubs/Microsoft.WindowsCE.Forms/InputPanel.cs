// Stand-in for the phone's soft keyboard (Microsoft.WindowsCE.Forms.InputPanel), a device that
// this machine does not have: it only keeps the Enabled state that the code sets.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        public bool Enabled { get; set; }
    }
}
