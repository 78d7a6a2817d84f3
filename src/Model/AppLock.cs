/*
 * Plain data record for a lock on one entity: the user holding it, when it was taken, its purpose
 * and state, plus a Timestamp byte array. Validation metadata comes from AppLockMetadata.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SOLVOVIO.Model
{

    #region AppLock

    [MetadataType(typeof(AppLockMetadata))]
    public class AppLock
    {
        public string LockUser { get; set; }
        public DateTime LockTime { get; set; }
        public string LockEntity { get; set; }
        public Int32 EntityID { get; set; }
        public string LockPurpose { get; set; }
        public byte[] Timestamp { get; set; }
        public string LockState { get; set; }
    }

    #endregion

}
