/*
 * Entry point that hands a new WindowsService to the service control manager.
 */
using System.ServiceProcess;

namespace PrintDistributorWindowsService {
  public static class WindowsServiceProgram
  {
    static void Main()
    {
      ServiceBase.Run(new WindowsService());
    } // Main
  } // WindowsServiceProgram
} // namespace
