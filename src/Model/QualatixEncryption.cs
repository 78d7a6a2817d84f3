/*
 * Turns an activation key into an expiry date and a set of per-module and per-feature flags.
 * SetActivationKey drives the decoding. It calls Clear, decrypts the key through the BFE helper,
 * and splits the result on dashes. The first decrypted field goes to SetModuleActivation, the
 * fourth field of the key as entered goes to SetFeaturesActivation, and the third decrypted field
 * is parsed as the expiry date. Status is decided last from DaysToExpiry, so the flags and Status
 * are only meaningful after SetActivationKey returns. GetLicenceId asks the same helper for an
 * identifier string.
 */
using TalteVioEncryptions;
using System;
using System.Globalization;
using System.Linq;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Holds two flag groups: eight module booleans set from the decrypted key, and eight feature
    /// booleans that SetFeaturesActivation sets together with matching Activated enum statuses.
    /// </summary>
    class QualatixEncryption
    {
        /// <summary>
        /// Created once in the constructor and shared by key decryption and licence id generation.
        /// </summary>
        BFE _bfe;
        /// <summary>
        /// Overall result of the last SetActivationKey call: NotActivated, Activated or Expired.
        /// </summary>
        public ActivationStatus Status { get; set; }
        public bool RegisteredForCustomer { get; set; }
        public bool RegisteredForSupplier { get; set; }
        public bool RegisteredForTransimport { get; set; }
        public bool RegisteredForINVPort { get; set; }
        public bool RegisteredForSOPPort { get; set; }
        public bool RegisteredForPOPPort { get; set; }
        public bool RegisteredForRB { get; set; }
        public bool RegisteredForBatch { get; set; }
        public DateTime ExpiryDate { get; set; }
        /// <summary>
        /// Whole days from today to ExpiryDate. An expiry two days after today gives 2, and an
        /// expiry of today gives 0. A past date, or the DateTime.MinValue left by Clear, gives a
        /// negative number.
        /// </summary>
        public int DaysToExpiry
        {
            get
            {
                return (ExpiryDate - DateTime.Today).Days;
            }
        }
        /// <summary>
        /// Per-feature statuses that SetFeaturesActivation sets to Activated alongside the matching
        /// RegisteredFor flag below.
        /// </summary>
        public ActivatedForPO POStatus { get; set; }
        public ActivatedForDI DIStatus { get; set; }
        public ActivatedForTM TMStatus { get; set; }
        public ActivatedForAT ATStatus { get; set; }
        public ActivatedForIM IMStatus { get; set; }
        public ActivatedForKP KPStatus { get; set; }
        public ActivatedForCR CRStatus { get; set; }
        public ActivatedForIT ITStatus { get; set; }

        /// <summary>
        /// Boolean counterparts of the feature statuses above; both are set in the same branches.
        /// </summary>
        public bool RegisteredForPO { get; set; }
        public bool RegisteredForDI { get; set; }
        public bool RegisteredForTM { get; set; }
        public bool RegisteredForAT { get; set; }
        public bool RegisteredForIM { get; set; }
        public bool RegisteredForKP { get; set; }
        public bool RegisteredForCR { get; set; }
        public bool RegisteredForIT { get; set; }

        /// <summary>
        /// Starts Status and the listed feature statuses as NotActivated before any key is applied;
        /// every boolean starts false by default.
        /// </summary>
        public QualatixEncryption()
        {
            Status = ActivationStatus.NotActivated;
            POStatus = ActivatedForPO.NotActivated;
            DIStatus = ActivatedForDI.NotActivated;
            TMStatus = ActivatedForTM.NotActivated;
            ATStatus = ActivatedForAT.NotActivated;
            IMStatus = ActivatedForIM.NotActivated;
            KPStatus = ActivatedForKP.NotActivated;
            CRStatus = ActivatedForCR.NotActivated;
            _bfe = new BFE();
        }

        /// <summary>
        /// Resets Status, all sixteen RegisteredFor flags and the expiry, so boolean flags from an
        /// earlier key do not carry over. ExpiryDate becomes DateTime.MinValue, which DaysToExpiry
        /// turns negative.
        /// </summary>
        private void Clear()
        {
            Status = ActivationStatus.NotActivated;
            RegisteredForCustomer = false;
            RegisteredForSupplier = false;
            RegisteredForTransimport = false;
            RegisteredForINVPort = false;
            RegisteredForSOPPort = false;
            RegisteredForPOPPort = false;
            RegisteredForRB = false;
            RegisteredForBatch = false;
            RegisteredForPO = false;
            RegisteredForDI = false;
            RegisteredForTM = false;
            RegisteredForAT = false;
            RegisteredForIM = false;
            RegisteredForKP = false;
            RegisteredForCR = false;
            RegisteredForIT = false;
            ExpiryDate = DateTime.MinValue;
        }

        /// <summary>
        /// The as-cast means a helper result that is not a string comes back as null rather than
        /// throwing.
        /// </summary>
        public string GetLicenceId()
        {
            
            return _bfe.EncryptHardDiskKey("") as string;
        }

        /// <summary>
        /// Works in a fixed order: reset, decrypt, module flags, feature flags, expiry date, and
        /// finally Status, which depends on the expiry just parsed.
        /// </summary>
        public void SetActivationKey(string activationKey)
        {
            Clear();
            string actKey = _bfe.DecryptActivationSerialNo(activationKey, "") as string;
            // A null or empty decryption result leaves everything as Clear set it, with Status
            // NotActivated.
            if (string.IsNullOrEmpty(actKey)) return;

            // data comes from the decrypted text, while originalActkeySettings comes from the key
            // as entered. The feature code is therefore read from the raw key's fourth
            // dash-separated field, not from the decrypted text.
            string[] data = actKey.Split('-');
            string[] originalActkeySettings = activationKey.Split('-');
            // The first decrypted field must have at least eight characters for
            // SetModuleActivation to read it.
            SetModuleActivation(data[0]);
            // The feature field is optional. A key with three or fewer fields, or an empty fourth
            // field, skips SetFeaturesActivation and leaves those flags unset.
            if (originalActkeySettings.Count() > 3)
            {
                if (originalActkeySettings[3].Length > 0)
                {
                    SetFeaturesActivation(originalActkeySettings[3]);
                }
            }
            DateTime newDate;
            // Under en-GB the current culture parses the date directly, and a failed TryParse
            // leaves ExpiryDate at DateTime.MinValue. Other cultures parse with en-GB rules, so
            // the date field is read the same way regardless of the machine's culture.
            switch (CultureInfo.CurrentCulture.ToString())
            {
                case "en-GB":
                    if (DateTime.TryParse(data[2], out newDate)) ExpiryDate = newDate;
                    break;

                default:
                    // Any parse exception is swallowed, again leaving ExpiryDate at
                    // DateTime.MinValue.
                    try
                    {
                        DateTime parsedate = DateTime.Parse(data[2], CultureInfo.GetCultureInfo("en-GB"));
                        ExpiryDate = parsedate;
                    }
                    catch { }
                    break;
            }


            // Only a strictly positive day count is active. An expiry one day after today gives
            // Activated, while an expiry of today or an unparsed date gives Expired.
            Status = (DaysToExpiry > 0) ? ActivationStatus.Activated : ActivationStatus.Expired;
        }

        /// <summary>
        /// Reads the first two-character code always, and the second pair (characters 2 and 3) only
        /// for four-character input. Flags are only ever set true here, so two codes combine:
        /// "1013" activates PO from "10" and AT from "13".
        /// </summary>
        private void SetFeaturesActivation(string moduleTxt)
        {

            // Only lengths 2 and 4 are accepted; any other length marks Status NotActivated and
            // sets no feature flags.
            if (moduleTxt.Length != 2)
            {
                if (moduleTxt.Length != 4)
                {
                    Status = ActivationStatus.NotActivated;
                    return;
                }
            }

            // "55" turns on seven features, PO through CR; IT comes only from code "17".
            if (moduleTxt.Substring(0, 2) == "55")
            {
                RegisteredForPO = true;
                RegisteredForDI = true;
                RegisteredForTM = true;
                RegisteredForAT = true;
                RegisteredForIM = true;
                RegisteredForKP = true;
                RegisteredForCR = true;
                POStatus = ActivatedForPO.Activated;
                DIStatus = ActivatedForDI.Activated;
                TMStatus = ActivatedForTM.Activated;
                ATStatus = ActivatedForAT.Activated;
                IMStatus = ActivatedForIM.Activated;
                KPStatus = ActivatedForKP.Activated;
                CRStatus = ActivatedForCR.Activated;
            }

            if (moduleTxt.Substring(0, 2) == "10")
            {
                RegisteredForPO = true;
                POStatus = ActivatedForPO.Activated;
            }

            if (moduleTxt.Substring(0, 2) == "11")
            {
                RegisteredForDI = true;
                DIStatus = ActivatedForDI.Activated;
            }

            if (moduleTxt.Substring(0, 2) == "12")
            {
                RegisteredForTM = true;
                TMStatus = ActivatedForTM.Activated;
            }

            if (moduleTxt.Substring(0, 2) == "13")
            {
                RegisteredForAT = true;
                ATStatus = ActivatedForAT.Activated;
            }

            if (moduleTxt.Substring(0, 2) == "14")
            {
                RegisteredForIM = true;
                IMStatus = ActivatedForIM.Activated;
            }

            if (moduleTxt.Substring(0, 2) == "15")
            {
                RegisteredForKP = true;
                KPStatus = ActivatedForKP.Activated;
            }

            if (moduleTxt.Substring(0, 2) == "16")
            {
                RegisteredForCR = true;
                CRStatus = ActivatedForCR.Activated;
            }

            if (moduleTxt.Substring(0, 2) == "17")
            {
                RegisteredForIT = true;
                ITStatus = ActivatedForIT.Activated;
            }
            // Combined codes: "21" covers PO and DI, "60" covers PO, DI, TM, AT and IM, "27"
            // covers AT and IM, and "46" covers PO, DI, TM and AT.
            if (moduleTxt.Substring(0, 2) == "21")
            {
                RegisteredForPO = true;
                RegisteredForDI = true;
                POStatus = ActivatedForPO.Activated;
                DIStatus = ActivatedForDI.Activated;
            }
            if (moduleTxt.Substring(0, 2) == "60")
            {
                RegisteredForPO = true;
                RegisteredForDI = true;
                RegisteredForTM = true;
                RegisteredForAT = true;
                RegisteredForIM = true;
                POStatus = ActivatedForPO.Activated;
                DIStatus = ActivatedForDI.Activated;
                TMStatus = ActivatedForTM.Activated;
                ATStatus = ActivatedForAT.Activated;
                IMStatus = ActivatedForIM.Activated;
            }
            if (moduleTxt.Substring(0, 2) == "27")
            {
                RegisteredForAT = true;
                RegisteredForIM = true;
                ATStatus = ActivatedForAT.Activated;
                IMStatus = ActivatedForIM.Activated;
            }
            if (moduleTxt.Substring(0, 2) == "46")
            {
                RegisteredForPO = true;
                RegisteredForDI = true;
                RegisteredForTM = true;
                RegisteredForAT = true;
                POStatus = ActivatedForPO.Activated;
                DIStatus = ActivatedForDI.Activated;
                TMStatus = ActivatedForTM.Activated;
                ATStatus = ActivatedForAT.Activated;
            }

            // The second pair recognises the same codes as the first. For example, "2717" gives AT
            // and IM from "27" plus IT from "17".
            if (moduleTxt.Length > 2)
            {
                if (moduleTxt.Substring(2, 2) == "21")
                {
                    RegisteredForPO = true;
                    RegisteredForDI = true;
                    POStatus = ActivatedForPO.Activated;
                    DIStatus = ActivatedForDI.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "60")
                {
                    RegisteredForPO = true;
                    RegisteredForDI = true;
                    RegisteredForTM = true;
                    RegisteredForAT = true;
                    RegisteredForIM = true;
                    POStatus = ActivatedForPO.Activated;
                    DIStatus = ActivatedForDI.Activated;
                    TMStatus = ActivatedForTM.Activated;
                    ATStatus = ActivatedForAT.Activated;
                    IMStatus = ActivatedForIM.Activated;
                }
                if (moduleTxt.Substring(2, 2) == "27")
                {
                    RegisteredForAT = true;
                    RegisteredForIM = true;
                    ATStatus = ActivatedForAT.Activated;
                    IMStatus = ActivatedForIM.Activated;
                }
                if (moduleTxt.Substring(2, 2) == "46")
                {
                    RegisteredForPO = true;
                    RegisteredForDI = true;
                    RegisteredForTM = true;
                    RegisteredForAT = true;
                    POStatus = ActivatedForPO.Activated;
                    DIStatus = ActivatedForDI.Activated;
                    TMStatus = ActivatedForTM.Activated;
                    ATStatus = ActivatedForAT.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "55")
                {
                    RegisteredForPO = true;
                    RegisteredForDI = true;
                    RegisteredForTM = true;
                    RegisteredForAT = true;
                    RegisteredForIM = true;
                    RegisteredForKP = true;
                    RegisteredForCR = true;
                    POStatus = ActivatedForPO.Activated;
                    DIStatus = ActivatedForDI.Activated;
                    TMStatus = ActivatedForTM.Activated;
                    ATStatus = ActivatedForAT.Activated;
                    IMStatus = ActivatedForIM.Activated;
                    KPStatus = ActivatedForKP.Activated;
                    CRStatus = ActivatedForCR.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "10")
                {
                    RegisteredForPO = true;
                    POStatus = ActivatedForPO.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "11")
                {
                    RegisteredForDI = true;
                    DIStatus = ActivatedForDI.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "12")
                {
                    RegisteredForTM = true;
                    TMStatus = ActivatedForTM.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "13")
                {
                    RegisteredForAT = true;
                    ATStatus = ActivatedForAT.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "14")
                {
                    RegisteredForIM = true;
                    IMStatus = ActivatedForIM.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "15")
                {
                    RegisteredForKP = true;
                    KPStatus = ActivatedForKP.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "16")
                {
                    RegisteredForCR = true;
                    CRStatus = ActivatedForCR.Activated;
                }

                if (moduleTxt.Substring(2, 2) == "17")
                {
                    RegisteredForIT = true;
                    ITStatus = ActivatedForIT.Activated;
                }
            }
        }

        /// <summary>
        /// Treats the first eight characters as switches. Position 0 is Customer, 1 Supplier, 2
        /// Transimport, 3 INVPort, 4 SOPPort, 5 POPPort, 6 RB and 7 Batch, and only an uppercase
        /// "A" sets a flag. A field shorter than eight characters makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void SetModuleActivation(string moduleTxt)
        {
            if (moduleTxt.Substring(0, 1) == "A")
                RegisteredForCustomer = true;

            if (moduleTxt.Substring(1, 1) == "A")
                RegisteredForSupplier = true;

            if (moduleTxt.Substring(2, 1) == "A")
                RegisteredForTransimport = true;

            if (moduleTxt.Substring(3, 1) == "A")
                RegisteredForINVPort = true;

            if (moduleTxt.Substring(4, 1) == "A")
                RegisteredForSOPPort = true;

            if (moduleTxt.Substring(5, 1) == "A")
                RegisteredForPOPPort = true;

            if (moduleTxt.Substring(6, 1) == "A")
                RegisteredForRB = true;

            if (moduleTxt.Substring(7, 1) == "A")
                RegisteredForBatch = true;
        }
    }
}
