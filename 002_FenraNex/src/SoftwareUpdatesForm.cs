using System;
using System.Windows.Forms;

namespace FenraNex
{
    public class SoftwareUpdatesForm : Form
    {
        public SoftwareUpdatesForm(ServiceContext context, UpdatesInfo info)
        {
            throw new NotImplementedException(); // TODO #4
        }
    }
}
