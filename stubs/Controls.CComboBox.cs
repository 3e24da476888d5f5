// Stand-in for the platform's drop-down list Controls.CComboBox, over a WinForms ComboBox: its
// SelectedIndexChanged is raised whenever the index changes, by the user or by code.
using System.Linq;
using System.Windows.Forms;

namespace Controls
{
    public delegate void DSelectedIndexChanged();

    public class CComboBox : UserControl
    {
        readonly ComboBox box = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };

        public CComboBox()
        {
            box.SelectedIndexChanged += (s, e) => SelectedIndexChanged?.Invoke();
            Controls.Add(box);
        }

        public event DSelectedIndexChanged SelectedIndexChanged;

        public bool CanEdit
        {
            get => box.DropDownStyle == ComboBoxStyle.DropDown;
            set => box.DropDownStyle = value ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
        }

        public string[] Items
        {
            get => box.Items.Cast<string>().ToArray();
            set
            {
                box.Items.Clear();
                box.Items.AddRange(value);
            }
        }

        public int SelectedIndex
        {
            get => box.SelectedIndex;
            set => box.SelectedIndex = value;
        }

        public string TextStr
        {
            get => box.Text;
            set => box.Text = value;
        }

        public void Clear() => box.Items.Clear();

        public void Add(string text) => box.Items.Add(text);
    }
}
