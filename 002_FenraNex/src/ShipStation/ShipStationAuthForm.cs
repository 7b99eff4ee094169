using System;
using System.Windows.Forms;

namespace FenraNex.ShipStation
{
    public class ShipStationAuthForm : Form
    {
        public ShipStationAuthForm(ShipstationOrdersProcessor processor)
        {
            throw new NotImplementedException(); // TODO #7
        }
    }
}
