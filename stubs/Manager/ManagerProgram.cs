// Stand-in for Print Distributor's Manager.exe, which is not part of this source: an empty window.
using System.Windows.Forms;

namespace Manager
{
    public static class ManagerProgram
    {
        public static void Main()
        {
            Application.Run(new Form { Text = "Print Distributor Manager" });
        }
    }
}
