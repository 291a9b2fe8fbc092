/*
 * Tries once, at construction, to apply an Aspose.Pdf license read from a fixed path; IsLoaded
 * stays false if the file is missing or the license is rejected, and the error is logged.
 */
using CalleNix.Domain.Commons.Licenses;
using CalleNix.Domain.Defaults;
using Serilog;

namespace CalleNix.Infra.Commons.Licenses;

public class AsposeManager : IAsposeManager
{
    private readonly bool licenseIsLoaded;
    public bool IsLoaded => licenseIsLoaded;

    public AsposeManager()
    {
        try
        {
            var licenseFile = File.Open(ServiceDefaults.AsposeLicensePath, FileMode.Open);
            var license = new Aspose.Pdf.License();
            license.SetLicense(licenseFile);
            licenseIsLoaded = true;
        }
        catch (Exception e)
        {
            Log.Error("Error enabling PDF Manipulation feature");
        }
    }
}
