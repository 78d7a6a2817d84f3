/*
 * Defines plain property holders with no behaviour beyond storing values. The first is a criteria
 * row that pairs a join, a field and a condition with an operand. The other three are wide row
 * types whose members are only read and written here, never computed. TemplateReport, POReport and
 * DeferredIncomeReport share most of their template, invoice, line, PO and licence members, but
 * they differ in some member types and in their extras, so copying a value from one to another can
 * need a conversion. Only ReportCriteria has a copy constructor; the other types have only the
 * implicit parameterless constructor, so every member starts at its default value.
 */
using SOLVOVIO.Model;
using SOLVOVIO.View;
using System;
using System.Data.Entity;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// One condition row. Value holds the operand as object, so its runtime type is whatever the
    /// caller stored, and any cast happens where it is read.
    /// </summary>
    public class ReportCriteria
    {
        public bool Empty { set; get; }
        public ReportJoin Join { set; get; }
        public ReportCriteriaField Field { set; get; }
        public ReportCondition Condition { set; get; }
        public object Value { set; get; }
        /// <summary>
        /// Leaves every member at its default: Empty is false, Value is null, and Join, Field and
        /// Condition hold the default of their types.
        /// </summary>
        public ReportCriteria() {}
        /// <summary>
        /// Copies the five members one by one. Value, and also Join, Field or Condition if they are
        /// reference types, ends up shared with the source rather than cloned, so a change made to
        /// a shared object through one criteria shows through the other. A null other throws
        /// NullReferenceException when its first member is read.
        /// </summary>
        public ReportCriteria(ReportCriteria other)
        {
            if (this == other) return;
            Empty = other.Empty;
            Join = other.Join;
            Field = other.Field;
            Condition = other.Condition;
            Value = other.Value;
        }
    }
    /// <summary>
    /// Row of template, invoice header, invoice line, PO and licence values. Reference-typed and
    /// nullable members start as null, so missing data shows as null rather than zero. The
    /// non-nullable members (the bool flags, ItemNumber, MinItemNumber, MstInvoiceNet and Year)
    /// start at false or zero and cannot show that a value is absent.
    /// </summary>
    public class TemplateReport
    {
        public int TempNumber { set; get; }
        public DateTime? DateCreated { set; get; }
        public string AccountID { set; get; }       
        public string CONTACT_NAME { set; get; }
        public string DEL_NAME { set; get; }
        public string Frequency { set; get; }
        public DateTime? FirstInvoiceDate { set; get; }
        public DateTime? LastInvoiceDate { set; get; }
        public DateTime? FinalInvoiceDate { set; get; }
        /// <summary>
        /// The invoice counters are stored independently, and nothing here keeps NoOfInvPosted plus
        /// NoOfInvRemaining equal to NoOfInv, so each counter must be filled in by whatever
        /// produces the row.
        /// </summary>
        public int? NoOfInv { set; get; }
        public int? NoOfInvPosted { set; get; }
        public int? NoOfInvRemaining { set; get; }
        public bool Completed { set; get; }
        public bool Held { set; get; }

        public string INVOICE_TYPE { set; get; }
        public string NAME { set; get; }
        /// <summary>
        /// Money and quantity members are double? rather than decimal, so totals built from them
        /// are subject to binary floating-point rounding.
        /// </summary>
        public double? INVOICE_NET { set; get; }
        public string PAYMENT_REF { set; get; }
        public short? PAYMENT_TYPE { set; get; }
        public double? AMOUNT_PREPAID { set; get; }
        public short? CURRENCY { set; get; }
        public double? INVOICE_TAX { set; get; }
        public double? INVOICE_GROSS { set; get; }

        public string STOCK_CODE { set; get; }
        public string NOMINAL_CODE { set; get; }
        public short? DEPT_NUMBER { set; get; }
     
        public string DESCRIPTION { set; get; }
        public double? QUANTITY { set; get; }
        public double? UNIT_PRICE { set; get; }
        public double? NET_AMOUNT { set; get; }

        /// <summary>
        /// ItemNumber and MinItemNumber are Int16, so they cannot hold values above 32767.
        /// Assigning an int needs an explicit cast, which wraps the value in an unchecked context.
        /// </summary>
        public Int16 ItemNumber { set; get; }
        public Int16 MinItemNumber { set; get; }
        public int? NoOfInvPending { set; get; }
        public int? NoOfInvHeld { set; get; }

        public double MstInvoiceNet { set; get; }
        public int Year { set; get; }
        /// <summary>
        /// In this type the PO dates are DateTime? while LicencePODate is a string; in
        /// DeferredIncomeReport LicencePODate is DateTime? as well.
        /// </summary>
        public bool PO_REQUIRED { set; get; }
        public DateTime? PO_RECEIVED_DATE { set; get; }
        public DateTime? PO_START_DATE { set; get; }
        public DateTime? PO_END_DATE { set; get; }
        public string PO_NO { set; get; }
        public string LicencePOref { set; get; }
        public string LicencePODate { set; get; }
        /// <summary>
        /// Only this row type has Terminated; POReport and DeferredIncomeReport have no such
        /// member.
        /// </summary>
        public bool Terminated { set; get; }
        
    }
    /// <summary>
    /// Follows TemplateReport's layout with three differences: it adds tempname and DEPT_NAME, it
    /// drops Terminated, and it holds the three PO date members as strings. Copying from a
    /// TemplateReport therefore needs a DateTime?-to-string conversion for those dates, and whoever
    /// formats them decides the text form.
    /// </summary>
    public class POReport
    {
        public int TempNumber { set; get; }
        public string tempname { set; get; }
        public DateTime? DateCreated { set; get; }
        public string AccountID { set; get; }
        public string CONTACT_NAME { set; get; }
        public string DEL_NAME { set; get; }
        public string Frequency { set; get; }
        public DateTime? FirstInvoiceDate { set; get; }
        public DateTime? LastInvoiceDate { set; get; }
        public DateTime? FinalInvoiceDate { set; get; }
        public int? NoOfInv { set; get; }
        public int? NoOfInvPosted { set; get; }
        public int? NoOfInvRemaining { set; get; }
        public bool Completed { set; get; }
        public bool Held { set; get; }

        public string INVOICE_TYPE { set; get; }
        public string NAME { set; get; }
        public double? INVOICE_NET { set; get; }
        public string PAYMENT_REF { set; get; }
        public short? PAYMENT_TYPE { set; get; }
        public double? AMOUNT_PREPAID { set; get; }
        public short? CURRENCY { set; get; }
        public double? INVOICE_TAX { set; get; }
        public double? INVOICE_GROSS { set; get; }

        public string STOCK_CODE { set; get; }
        public string NOMINAL_CODE { set; get; }
        public short? DEPT_NUMBER { set; get; }
        public string DEPT_NAME { set; get; }
        public string DESCRIPTION { set; get; }
        public double? QUANTITY { set; get; }
        public double? UNIT_PRICE { set; get; }
        public double? NET_AMOUNT { set; get; }

        public Int16 ItemNumber { set; get; }
        public Int16 MinItemNumber { set; get; }
        public int? NoOfInvPending { set; get; }
        public int? NoOfInvHeld { set; get; }

        public double MstInvoiceNet { set; get; }
        public int Year { set; get; }
        public bool PO_REQUIRED { set; get; }
        /// <summary>
        /// Because these dates are strings, they compare and sort as text rather than as dates, and
        /// null and empty text are different values.
        /// </summary>
        public string PO_RECEIVED_DATE { set; get; }
        public string PO_START_DATE { set; get; }
        public string PO_END_DATE { set; get; }
        public string PO_NO { set; get; }

        public string LicencePOref { set; get; }
        public string LicencePODate { set; get; }
    }
    /// <summary>
    /// The widest row type. It adds invoice and credit references, text dates, a MODULE value and
    /// fixed per-period columns. TempNumber is int? here but int in the other two types, so only
    /// this type can show a missing template number as null.
    /// </summary>
    public class DeferredIncomeReport
    {
        public int? TempNumber { set; get; }
        public string tempname { set; get; }
        public DateTime? DateCreated { set; get; }
        public string AccountID { set; get; }
        public string CONTACT_NAME { set; get; }
        public string DEL_NAME { set; get; }
        /// <summary>
        /// InvoiceNo, CreditNo and the invoice and credit date members are strings, while
        /// FirstInvoiceDate, LastInvoiceDate and FinalInvoiceDate stay DateTime?, so the two groups
        /// need different handling when they are filtered or sorted.
        /// </summary>
        public string InvoiceNo { set; get; }
        public string CreditNo { set; get; }
        public string Frequency { set; get; }
        public string MODULE { set; get; }
        public DateTime? FirstInvoiceDate { set; get; }
        public DateTime? LastInvoiceDate { set; get; }
        public DateTime? FinalInvoiceDate { set; get; }
        public string InvoiceDate { set; get; }
        public string CreditDate { set; get; }
        public string InvoiceFromDate { set; get; }
        public string InvoiceToDate { set; get; }
        public string CreditFromDate { set; get; }
        public string CreditToDate { set; get; }
        public int? NoOfInv { set; get; }
        public int? NoOfInvPosted { set; get; }
        public int? NoOfInvRemaining { set; get; }
        public bool Completed { set; get; }
        public bool Held { set; get; }

        public string INVOICE_TYPE { set; get; }
        public string NAME { set; get; }
        public double? INVOICE_NET { set; get; }
        public string PAYMENT_REF { set; get; }
        public short? PAYMENT_TYPE { set; get; }
        public double? AMOUNT_PREPAID { set; get; }
        public short? CURRENCY { set; get; }
        public double? INVOICE_TAX { set; get; }
        public double? INVOICE_GROSS { set; get; }

        public string STOCK_CODE { set; get; }
        public string NOMINAL_CODE { set; get; }
        public short? DEPT_NUMBER { set; get; }
        public string DESCRIPTION { set; get; }
        public double? QUANTITY { set; get; }
        public double? UNIT_PRICE { set; get; }
        public double? NET_AMOUNT { set; get; }

        public Int16 ItemNumber { set; get; }
        public Int16 MinItemNumber { set; get; }
        public int? NoOfInvPending { set; get; }
        public int? NoOfInvHeld { set; get; }

        public double MstInvoiceNet { set; get; }
        public int Year { set; get; }
        public bool PO_REQUIRED { set; get; }
        public DateTime? PO_RECEIVED_DATE { set; get; }
        public DateTime? PO_START_DATE { set; get; }
        public DateTime? PO_END_DATE { set; get; }
        public string PO_NO { set; get; }
        public string LicencePOref { set; get; }
        public DateTime? LicencePODate { set; get; }
        /// <summary>
        /// Each of the twelve period slots pairs a MonthN string label with an InvoiceValueN and a
        /// CreditValueN double. The values default to 0, so a slot that was never filled reads as
        /// zero rather than as missing.
        /// </summary>
        public string Month1 { set; get; }
        public double InvoiceValue1 { set; get; }
        public double CreditValue1 { set; get; }
        public string Month2 { set; get; }
        public double InvoiceValue2 { set; get; }
        public double CreditValue2 { set; get; }
        public string Month3 { set; get; }
        public double CreditValue3 { set; get; }
        public double InvoiceValue3 { set; get; }
        public string Month4 { set; get; }
        public double CreditValue4 { set; get; }
        public double InvoiceValue4 { set; get; }
        public string Month5 { set; get; }
        public double CreditValue5 { set; get; }
        public double InvoiceValue5 { set; get; }
        public string Month6 { set; get; }
        public double CreditValue6 { set; get; }
        public double InvoiceValue6 { set; get; }
        public string Month7 { set; get; }
        public double CreditValue7 { set; get; }
        public double InvoiceValue7 { set; get; }
        public string Month8 { set; get; }
        public double CreditValue8 { set; get; }
        public double InvoiceValue8 { set; get; }
        public string Month9 { set; get; }
        public double CreditValue9 { set; get; }
        public double InvoiceValue9 { set; get; }

        public string Month10 { set; get; }
        public double CreditValue10 { set; get; }
        public double InvoiceValue10 { set; get; }
        public string Month11 { set; get; }
        public double CreditValue11 { set; get; }
        public double InvoiceValue11 { set; get; }
        public string Month12 { set; get; }
        public double InvoiceValue12 { set; get; }
        public double CreditValue12 { set; get; }
        /// <summary>
        /// Slots 13 to 24 declare their values here and their MonthN labels further down, giving 24
        /// slots in all. Each slot is a separate member, so code that walks through the periods has
        /// to name each one, either explicitly or through reflection.
        /// </summary>
        public double InvoiceValue13 { set; get; }
        public double CreditValue13 { set; get; }
        public double InvoiceValue14 { set; get; }
        public double CreditValue14 { set; get; }
        public double InvoiceValue15 { set; get; }
        public double CreditValue15 { set; get; }
        public double InvoiceValue16 { set; get; }
        public double CreditValue16 { set; get; }
        public double InvoiceValue17 { set; get; }
        public double CreditValue17 { set; get; }
        public double InvoiceValue18 { set; get; }
        public double CreditValue18 { set; get; }
        public double InvoiceValue19 { set; get; }
        public double CreditValue19 { set; get; }
        public double InvoiceValue20 { set; get; }
        public double CreditValue20 { set; get; }
        public double InvoiceValue21 { set; get; }
        public double CreditValue21 { set; get; }
        public double InvoiceValue22 { set; get; }
        public double CreditValue22 { set; get; }
        public double InvoiceValue23 { set; get; }
        public double CreditValue23 { set; get; }
        public double InvoiceValue24 { set; get; }
        public double CreditValue24 { set; get; }
        public string Month13 { set; get; }
        public string Month14 { set; get; }
        public string Month15 { set; get; }
        public string Month16 { set; get; }
        public string Month17 { set; get; }
        public string Month18 { set; get; }
        public string Month19 { set; get; }
        public string Month20 { set; get; }
        public string Month21 { set; get; }
        public string Month22 { set; get; }
        public string Month23 { set; get; }
        public string Month24 { set; get; }
        /// <summary>
        /// The CF and BF members sit outside the numbered slots, and MonthCF is the only label
        /// among them. InvoiceValueTotal and CreditValueTotal are stored rather than computed, so
        /// they match the slot values only if the producer sums them.
        /// </summary>
        public string MonthCF { set; get; }
        public double InvoiceValueCF { set; get; }
        public double CreditValueCF { set; get; }
        public double InvoiceValueBF { set; get; }
        public double CreditValueBF { set; get; }
        public double InvoiceValueTotal { set; get; }
        public double CreditValueTotal { set; get; }

        /// <summary>
        /// MonthlyValue is a non-nullable double that defaults to 0; StartingMonth and
        /// TransactionType are free text with no checks here.
        /// </summary>
        public double MonthlyValue { set; get; }
        public string StartingMonth { set; get; }
        public string TransactionType { set; get; }

    }
}
