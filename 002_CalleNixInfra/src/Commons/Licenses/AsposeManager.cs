/*
 * Loads an Aspose.Pdf license from a fixed file path on construction and reports through IsLoaded
 * whether that worked. On Windows the constructor returns at once, so IsLoaded stays false; a
 * failure opening or applying the file is logged and also leaves it false.
 */
using CalleNix.Domain.Commons.Licenses;
using Serilog;
using System.Runtime.InteropServices;

namespace CalleNix.Infra.Commons.Licenses;

public class AsposeManager : IAsposeManager
{
    private bool licenseIsLoaded = false;

    public bool IsLoaded
    {
        get { return licenseIsLoaded; }
    }

    public AsposeManager()
    {
        try
        {
            // Check if we are running on Windows
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

            var fileStream =  File.Open("/usr/lib/torrelio-print-agent/service/Aspose.Total.NET.lic", FileMode.Open);
            var license = new Aspose.Pdf.License();
            license.SetLicense(fileStream);
            licenseIsLoaded = true;
        }
        catch (Exception)
        {
            Log.Error("Error enabling Security Tag feature");
        }
    }
}
