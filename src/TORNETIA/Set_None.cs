/*
 * A user control with two labels whose InitData only stores the given printer control reference.
 */
using System.Windows.Forms;

namespace TORNETIA
{
    public partial class Set_None : UserControl
    {
        public PrinterControl PrnCtrl;

        public Set_None()
        {
            InitializeComponent();
        }

        public void InitData(PrinterControl Ctrl)
        {
            PrnCtrl = Ctrl;
        }

    }
}
