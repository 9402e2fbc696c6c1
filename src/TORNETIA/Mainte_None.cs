/*
 * A user control that shows a title label and keeps a printer control reference. InitData stores
 * the reference and restores the title captured at construction, which SetTitle can replace.
 */
using System.Windows.Forms;

namespace TORNETIA
{
    public partial class Mainte_None : UserControl
    {
        public PrinterControl PrnCtrl;
        private string _Title_org;

        public Mainte_None()
        {
            InitializeComponent();
            _Title_org = label0.Text;
        }

        public void InitData(PrinterControl Ctrl)
        {
            PrnCtrl = Ctrl;
            label0.Text = _Title_org;
        }

        public void SetTitle(string text)
        {
            label0.Text = text;
        }
    }
}
