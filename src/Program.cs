/*
 * Starts UpLoadWindowsService under the Windows service host through ServiceBase.Run.
 */
using System.ServiceProcess;
using ValreVio.Service;

namespace ValreVio
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new UpLoadWindowsService());
        }
    }
}
