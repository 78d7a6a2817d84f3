/*
 * Plain settings record with no behaviour: nullable numbers, a nullable date, connection
 * credential strings, paired serial-number and activation-key strings numbered 8 to 20, two
 * nullable floats and an integer ID. Nothing here validates or converts values. Each nullable
 * member and each string starts as null until set.
 */
namespace SOLVOVIO.Model
{
    using System;
    
    public class RepSetup
    {
        /// <summary>
        /// Nullable members tell an unset value (null) apart from zero, so readers must check
        /// HasValue before using the number.
        /// </summary>
        public Nullable<int> RowFirst { get; set; }
        public Nullable<System.DateTime> InvGenerateDate { get; set; }
        public Nullable<short> InvPostBeforeDay { get; set; }
        public Nullable<short> InvPostAfterDay { get; set; }
        /// <summary>
        /// The credential pair is held as plain strings on the object.
        /// </summary>
        public string ODBCUserName { get; set; }
        public string ODBCPassword { get; set; }
        /// <summary>
        /// Serial and activation-key properties come in matching pairs per number. Pairs 13 to 20
        /// use all-lowercase property names, so any code that looks them up by name must use that
        /// exact casing.
        /// </summary>
        public string SDOSerialNo8 { get; set; }
        public string SDOActivationKey8 { get; set; }
        public string SDOSerialNo9 { get; set; }
        public string SDOActivationKey9 { get; set; }
        public string SDOSerialNo10 { get; set; }
        public string SDOActivationKey10 { get; set; }
        public string RBActivationSrno { get; set; }
        public string RBRegisteredTo { get; set; }
        /// <summary>
        /// Kept as a string, not a DateTime, so no date parsing or range check happens here.
        /// </summary>
        public string ExpiresOn { get; set; }
        public Nullable<float> DefaultFeq { get; set; }
        public Nullable<float> DefaultInvoice { get; set; }
        public string SDOSerialNo11 { get; set; }
        public string SDOActivationKey11 { get; set; }
        public string SDOSerialNo12 { get; set; }
        public string SDOActivationKey12 { get; set; }
        public string sdoserialno13 { get; set; }
        public string sdoactivationkey13 { get; set; }
        public string sdoserialno14 { get; set; }
        public string sdoactivationkey14 { get; set; }
        public string sdoserialno15 { get; set; }
        public string sdoactivationkey15 { get; set; }
        public string sdoserialno16 { get; set; }
        public string sdoactivationkey16 { get; set; }
        public string sdoserialno17 { get; set; }
        public string sdoactivationkey17 { get; set; }
        public string sdoserialno18 { get; set; }
        public string sdoactivationkey18 { get; set; }
        public string sdoserialno19 { get; set; }
        public string sdoactivationkey19 { get; set; }
        public string sdoserialno20 { get; set; }
        public string sdoactivationkey20 { get; set; }
        /// <summary>
        /// ID is non-nullable, so it is 0 on a new instance.
        /// </summary>
        public int ID { get; set; }
    }
}
