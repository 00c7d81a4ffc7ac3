using System.Windows.Forms;

namespace EltaDor.SmoothUI
{
    /* * * * * * * * * * * * * * * * * * * * * *
     * Enumerations for SmoothUI Library		*
     * * * * * * * * * * * * * * * * * * * * * */

    /// <summary>
    /// Represents the icons available for the SmoothActionBox
    /// </summary>
    public enum ActionIcon
    {
        /// <summary>
        /// SmoothActionBox loads Search, Go or FolderClock as a QVGA or VGA embedded PNG.
        /// </summary>
        Search,
        Go,
        FolderClock
    }

    /// <summary>
    /// Horizontal text align.
    /// </summary>
    public enum HorizontalAlign
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>
    /// Represents the image align
    /// </summary>
    public enum ImgAlign
    {
        Left = 0,
        Right = 1,
        Empty = 2
    }

    /// <summary>
    /// Choose the btn of the message box
    /// </summary>
    public enum MessageBoxSmoothButtons
    {
        Ok = 0,
        YesCancel = 1
    }

    /// <summary>
    /// Transition direction
    /// </summary>
    public enum TransitionDirection
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom
    }

    /// <summary>
    /// Allow classes to complete PaintForTransition
    /// </summary>
    public interface ITransition
    {
        /// <summary>
        /// Implementations paint their current look into p.Graphics so a whole page can be drawn
        /// during a transition.
        /// </summary>
        void PaintForTransition(PaintEventArgs p);
    }

    /// <summary>
    /// Vertical text align.
    /// </summary>
    public enum VerticalAlign
    {
        Top = 0,
        Middle = 1,
        Bottom = 2
    }
}
