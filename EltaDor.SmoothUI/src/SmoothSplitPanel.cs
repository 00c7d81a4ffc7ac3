using System;
using System.Windows.Forms;
using EltaDor.SmoothUI.Utility;

namespace EltaDor.SmoothUI
{
    /// <summary>
    /// Represents a panel whose width separates equaly between conatined controls (ex on width:100, 2 buttons:[50px,50px])
    /// </summary>
    public class SmoothSplitPanel : Control, ITransition
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SmoothSplitPanel()
        {
            // The height is 40 px on QVGA and 70 px otherwise.
            Height = SmoothDrawing.IsQVGA ? 40 : 70;
        }

        /// <summary>
        /// Add a control
        /// </summary>
        /// <param name="control">Control to add</param>
        public void Add(Control control)
        {
            // Left docking lines the children up left to right in the order they are added.
            control.Dock = DockStyle.Left;
            Controls.Add(control);
            OnResize(EventArgs.Empty);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Each child gets an equal integer share and any remainder stays empty. For example,
            // width 100 with 3 children gives 33 each and 1 px unused.
            foreach (Control c in Controls)
                c.Width = Width / Controls.Count;
        }

        /// <summary>
        /// SmoothSplitPanel's PaintForTransition
        /// </summary>
        /// <param name="p"></param>
        public void PaintForTransition(PaintEventArgs p)
        {
            OnPaint(p);
        }
    }
}
