/*
 * Panel that satisfies ITransition by running its own OnPaint against the PaintEventArgs a
 * transition supplies.
 */
using System.Windows.Forms;
using EltaDor.SmoothUI.Utility;

namespace EltaDor.SmoothUI
{
    /// <summary>
    /// Smooth panel control
    /// </summary>
    public class SmoothPanel : Panel, ITransition
    {
        public void PaintForTransition(PaintEventArgs p)
        {
            this.OnPaint(p);
        }
    }
}
