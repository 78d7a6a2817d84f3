// Stand-in for the licence-key library. It always refuses: it makes no licence id and
// decrypts no activation key, so every activation stays NotActivated.
namespace TalteVioEncryptions
{
    public class BFE
    {
        public object EncryptHardDiskKey(string key)
        {
            return string.Empty;
        }

        public object DecryptActivationSerialNo(string activationKey, string key)
        {
            return string.Empty;
        }
    }
}
