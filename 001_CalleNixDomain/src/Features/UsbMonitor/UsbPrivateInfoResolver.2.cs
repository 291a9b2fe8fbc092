/*
 * Normalizes printer names. ResolveModel strips fixed suffixes and vendor prefixes from a model
 * string, and ResolveManufacturer maps a few full vendor names to short ones.
 */
using System;
using System.Globalization;

namespace CalleNix.Domain.Features.UsbMonitor
{
    public class UsbPrivateInfoResolver : IUsbPrivateInfoResolver
    {
        public string ResolveModel(string model)
        {
            // Each Replace removes every occurrence regardless of case, in this order, e.g. "HP
            // LaserJet M404 Series" becomes "HP LaserJet M404" and then "LaserJet M404". A null
            // model throws.
            model = model.Replace(" series", "", true, CultureInfo.InvariantCulture);
            model = model.Replace(" UFR II", "", true, CultureInfo.InvariantCulture);
            model = model.Replace("PCL_PS", "", true, CultureInfo.InvariantCulture);
            model = model.Replace("HP ", "", true, CultureInfo.InvariantCulture);
            model = model.Replace("Lexmark ", "", true, CultureInfo.InvariantCulture);

            return model;
        }

        public string ResolveManufacturer(string manufacturer)
        {
            // Only whole-string matches, ignoring case, are mapped; any other value, including an
            // already short "HP", is returned unchanged.
            if (manufacturer.Equals("Hewlett-Packard", StringComparison.OrdinalIgnoreCase))
                return "HP";

            if (manufacturer.Equals("Konica Minolta", StringComparison.OrdinalIgnoreCase))
                return "Konica";

            if (manufacturer.Equals("Lexmark International", StringComparison.OrdinalIgnoreCase))
                return "Lexmark";

            if (manufacturer.Equals("Kodak", StringComparison.OrdinalIgnoreCase))
                return "Alaris";

            if (manufacturer.Equals("OKI DATA CORP", StringComparison.OrdinalIgnoreCase))
                return "OKIDATA";

            return manufacturer;
        }
    }
}
