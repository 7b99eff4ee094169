using System;
using System.Windows.Forms;

namespace FenraNex
{
    public class InvoicesListForm : Form
    {
        public InvoicesListForm(ServiceContext context)
        {
            throw new NotImplementedException(); // TODO #5
        }
    }
}
