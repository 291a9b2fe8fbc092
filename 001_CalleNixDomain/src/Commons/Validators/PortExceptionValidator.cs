/*
 * Decides whether a printer's ports exclude it. Fixed patterns always exclude. Ports starting with
 * \\ exclude unless remote ports are allowed. LPD ports exclude unless LPD is allowed. The checks
 * run in that order.
 */
using System.Text.RegularExpressions;

namespace CalleNix.Domain.Commons.Validators
{
    public partial class PortExceptionValidator : IPortExceptionValidator
    {
        private readonly ILpdPortValidator lpdPortValidator;

        public PortExceptionValidator(ILpdPortValidator lpdPortValidator)
        {
            this.lpdPortValidator = lpdPortValidator;
        }

        /// <summary>
        /// Matches "TS" followed by exactly three digits, such as "TS001", but not "TS01" or
        /// "TS0001".
        /// </summary>
        [GeneratedRegex("^TS[0-9]{3}$", RegexOptions.IgnoreCase)]
        private static partial Regex TsRx();

        public bool ValidatePortException(List<string> ports, bool allowRemotePorts, bool allowLpdPorts)
        {
            // An empty port list never excludes a printer.
            if (ports.Count == 0)
                return false;
            // Any single matching port is enough. The "Microsoft.Office" prefix is case-sensitive,
            // unlike the others.
            if (ports.Exists(p => p.StartsWith(@"\\CSR", StringComparison.InvariantCultureIgnoreCase))
            || ports.Exists(p => p.StartsWith("FILE:", StringComparison.InvariantCultureIgnoreCase))
            || ports.Exists(p => p.StartsWith("PORTPROMPT:", StringComparison.InvariantCultureIgnoreCase))
            || ports.Exists(p => p.StartsWith("Microsoft.Office"))
            || ports.Exists(p => p.Contains(".PDF", StringComparison.InvariantCultureIgnoreCase))
            || ports.Exists(p => TsRx().Match(p).Success))
                return true;

            // Any \\ port settles the result here, so the LPD check is skipped even when LPD ports
            // are disallowed.
            if (ports.Exists(p => p.StartsWith(@"\\", StringComparison.InvariantCultureIgnoreCase)))
                return !allowRemotePorts;

            if (!allowLpdPorts)
            {
                if (lpdPortValidator.IsLpd(ports)) return true;
            }

            return false;
        }
    }
}
