using System.Net.Sockets;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Security.Principal;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using ADOX;

[assembly: System.Security.AllowPartiallyTrustedCallers]

namespace ElroZa
{
    // A simple delegate for the IPChecker callback event.
    public delegate bool IPChecker(HttpSocket sender, IPCheckEventArgs e);
    // A simple delegate for the ReadCompletedHandler callback event.
    public delegate void ReadCompletedHandler(HttpSocket sender);
    // A simple delegate for the SocketClosedHandler callback event.
    public delegate bool SocketClosedHandler(object sender);
    // A simple delegate for the WriteCompletedHandler callback event.
    public delegate void WriteCompletedHandler(HttpSocket sender);
}
