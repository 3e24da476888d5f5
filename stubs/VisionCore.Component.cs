// Stand-in for the platform's VisionCore.Component: data types and the link control, a text box
// holding a link "module name.output name". Pressing Enter is the user's pick of a link.
using System;
using System.Windows.Forms;

namespace VisionCore.Component
{
    public enum DataType { IMAGE, BOOL }

    public enum EControlType { Imageout }

    public class LinkControls : UserControl
    {
        readonly TextBox box = new TextBox { Dock = DockStyle.Fill };

        public LinkControls()
        {
            box.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) SelectLink(box.Text);
            };
            Controls.Add(box);
        }

        public DataType DataType { get; set; }
        public EControlType ControlType { get; set; }
        public string DefaultText { get; set; }

        /// <summary>Raised when the user picks a link, never when code sets Text.</summary>
        public event EventHandler LinkChanged;

        public override string Text
        {
            get => box.Text;
            set => box.Text = value;
        }

        /// <summary>The user's pick of a link.</summary>
        public void SelectLink(string link)
        {
            box.Text = link;
            LinkChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
