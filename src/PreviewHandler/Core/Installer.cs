/*
 * Installer hook for Windows Installer packages. Install runs the base step, then registers the
 * whole assembly for COM with its code base recorded, and Uninstall reverses this. A false result
 * from RegistrationServices becomes an InstallException.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Connectivity.PreviewHandler.Core
{

  /// <summary>
  /// A custom installer class for preview handlers, enabling their use from Windows Installer packages.
  /// </summary>
  [RunInstaller(true)]
  public class Installer : System.Configuration.Install.Installer
  {
    
    /// <summary>
    /// Any failure, including the registration result, is written to Trace and then rethrown
    /// unchanged.
    /// </summary>
    public override void Install(System.Collections.IDictionary stateSaver)
    {
      try
      {
        base.Install(stateSaver);

        RegistrationServices regService = new RegistrationServices();
        bool result = regService.RegisterAssembly(GetType().Assembly, AssemblyRegistrationFlags.SetCodeBase);
        if (!result)
        {
          throw new InstallException("Failed to register for COM interop.");
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex.ToString());
        throw;
      }
    }

    /// <summary>
    /// Unlike Install, failures here are not traced, and the base step runs before unregistering.
    /// </summary>
    public override void Uninstall(System.Collections.IDictionary savedState)
    {
      base.Uninstall(savedState);

      RegistrationServices regService = new RegistrationServices();
      bool result = regService.UnregisterAssembly(GetType().Assembly);
      if (!result)
      {
        throw new InstallException("Failed to unregister for COM interop.");
      }
    }

  }

}
