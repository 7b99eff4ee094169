using System.Windows.Forms;

namespace Commons
{
    // TODO #4
    public class LoginForm : Form { public LoginForm(TAppContext context) { } public bool LoggedIn { get; private set; } }
}
