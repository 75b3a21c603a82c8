// Stand-in for MetroFramework (MetroModernUI), which no registry here serves:
// only the types PostHelper uses, each a plain Windows Forms subclass.
using System.Windows.Forms;

namespace MetroFramework.Forms
{
    public class MetroForm : Form { }
}

namespace MetroFramework.Controls
{
    public class MetroButton : Button
    {
        public bool UseSelectable { get; set; }
    }

    public class MetroLabel : Label { }
}
