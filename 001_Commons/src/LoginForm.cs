using System;
using System.Windows.Forms;

namespace Commons
{
    public class LoginForm : Form
    {
        public LoginForm(TAppContext context)
        {
            throw new NotImplementedException(); // TODO #4
        }

        public bool LoggedIn { get; private set; } // TODO #4
    }
}
