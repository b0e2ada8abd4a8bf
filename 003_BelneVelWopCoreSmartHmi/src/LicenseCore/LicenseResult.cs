/*
 * Results of a licence check: a global status, one status per checked option, and the option
 * entries read from the file. LicenseResult copies the given sequences into arrays at
 * construction, and its summary properties read only those arrays.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelneVel.WopCore.SmartHmi.LicenseCore
{
    //Valeurs de retour possibles depuis WopCore
    public enum LicenseStatus
    {
        None,
        Correct,
        LicenseFileNotExists,
        LicenseFileNotCorrect,
    }

    //Valeurs de retour possibles pour chaque option
    public enum LicenseOptionStatus
    {
        OptionNotOk,
        OptionOk,
    }

    public class LicenseResult
    {
        public LicenseResult(LicenseStatus status, string productKey, ulong robotSn, IEnumerable<LicenseOptionResult> options, IEnumerable<LicenseFileOption> availableLicenses, string raw = "")
        {
            Status = status;
            ProductKey = productKey;
            RobotSn = robotSn;
            Options = options?.ToArray();
            // Unlike options, availableLicenses must not be null, because ToArray on null throws.
            AvailableLicenses = availableLicenses.ToArray();
            Raw = raw;
        }

        public LicenseResult(LicenseStatus status, string productKey, ulong robotSn, IEnumerable<LicenseOptionResult> options, string raw = "")
        {
            Status = status;
            ProductKey = productKey;
            RobotSn = robotSn;
            Options = options?.ToArray();
            AvailableLicenses = new LicenseFileOption[0];
            Raw = raw;
        }

        public LicenseStatus Status { get; }
        public ulong RobotSn { get; }
        public string ProductKey { get; }
        public LicenseOptionResult[] Options { get; }
        public string Raw { get; }
        public LicenseFileOption[] AvailableLicenses { get; }


        /// <summary>
        /// True when every option is OK; an empty array gives true, and a null array gives false.
        /// </summary>
        public bool AllOptionsIsValid => Options?.All(op => op.Status == LicenseOptionStatus.OptionOk) ?? false;

        /// <summary>
        /// False both for a null array and for an empty one.
        /// </summary>
        public bool AnyOptionsIsNotValid => Options?.Any(op => op.Status == LicenseOptionStatus.OptionNotOk) ?? false;

        /// <summary>
        /// Returns null, not an empty sequence, when Options is null.
        /// </summary>
        public IEnumerable<LicenseOptionResult> GetOptionsNotValid()
            => Options?.Where(op => op.Status == LicenseOptionStatus.OptionNotOk);
    }

    //Option avec son status
    public class LicenseOptionResult
    {
        public LicenseOptionResult(InstalledOption option, LicenseOptionStatus status)
        {
            Option = option;
            Status = status;
        }

        public InstalledOption Option { get; }
        public LicenseOptionStatus Status { get; }
    }
}
