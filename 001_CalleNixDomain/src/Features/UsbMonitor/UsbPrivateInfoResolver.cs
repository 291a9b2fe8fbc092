using System;
using System.Globalization;

namespace CalleNix.Domain.Features.UsbMonitor;

public class UsbPrivateInfoResolver : IUsbPrivateInfoResolver {
    /// <summary>
    ///     Apparently, some printer models report more than what's needed, e.g. a 'series' suffix.
    ///     This affects how we compare USB data printer models against printer models in TORRELIO Control.
    ///     To avoid unnecessary database maintenance, this method will remove unnecessary suffixes from the model
    ///     name.
    /// </summary>
    public string ResolveModel(string model) {
        // Replacements run in this order, ignore case and match anywhere in the name, not only at
        // the end. For example, "HP LaserJet Pro M404 series" becomes "LaserJet Pro M404".
        model = model.Replace(" series", "", true, CultureInfo.InvariantCulture);
        model = model.Replace(" UFR II", "", true, CultureInfo.InvariantCulture);
        model = model.Replace("PCL_PS", "", true, CultureInfo.InvariantCulture);
        model = model.Replace("HP ", "", true, CultureInfo.InvariantCulture);
        model = model.Replace("Lexmark ", "", true, CultureInfo.InvariantCulture);
        return model;
    }

    /// <summary>
    ///     Windows might return a manufacturer name that it's inconsistent with TORRELIO Control records.
    ///     This affects how we compare USB data printer models against printer models in TORRELIO Control.
    ///     To avoid unnecessary database maintenance, this method will replace the manufacturer name
    ///     reported by Windows with the one that is stored in TORRELIO Control.
    /// </summary>
    public string ResolveManufacturer(string manufacturer) {
        // Only exact, case-insensitive whole-name matches are mapped. Any other spelling,
        // including one with extra words, is returned unchanged.
        if (manufacturer.Equals("Hewlett-Packard", StringComparison.OrdinalIgnoreCase)) {
            return "HP";
        }

        if (manufacturer.Equals("Konica Minolta", StringComparison.OrdinalIgnoreCase)) {
            return "Konica";
        }

        if (manufacturer.Equals("Lexmark International", StringComparison.OrdinalIgnoreCase)) {
            return "Lexmark";
        }

        if (manufacturer.Equals("Kodak", StringComparison.OrdinalIgnoreCase)) {
            return "Alaris";
        }

        if (manufacturer.Equals("OKI DATA CORP", StringComparison.OrdinalIgnoreCase)) {
            return "OKIDATA";
        }

        return manufacturer;
    }
}
