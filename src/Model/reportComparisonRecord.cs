/*
 * Defines the row type filled by the comparison report query. Each instance covers one account,
 * template number and year, with twelve month slots each for a date, a gross total and two status
 * texts. Every property is a plain get/set over a private field, with no validation and no change
 * notification. Entity Framework's SqlQuery<T> creates instances through the implicit
 * parameterless constructor and assigns the properties whose names match the query's column
 * aliases. Property names therefore have to stay in step with those aliases, or a renamed property
 * is no longer filled by the query.
 */
using System;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Must keep a public parameterless constructor and public setters, because SqlQuery&lt;T&gt;
    /// builds each object first and then sets its properties from the matching columns.
    /// </summary>
    public class reportComparisonRecord
    {

        /// <summary>
        /// The comparison query selects no CustomerName column, so records it returns keep this
        /// null until some caller assigns it.
        /// </summary>
        string _CustomerName;
        public string CustomerName
        {
            get { return _CustomerName; }
            set{ _CustomerName = value;
            }
        }

        /// <summary>
        /// Filled from accountid. It is the first sort key of the query, so all records for one
        /// account arrive together.
        /// </summary>
        string _CustomerRef;
        public string CustomerRef
        {
            get { return _CustomerRef; }
            set
            {
                _CustomerRef = value;
            }
        }

        /// <summary>
        /// Filled from TempNumber, whose value must convert to int for materialization to succeed.
        /// A record built by hand has template 0.
        /// </summary>
        int _TemplateNo = 0;
        public int TemplateNo
        {
            get { return _TemplateNo; }
            set
            {
                _TemplateNo = value;
            }
        }

        /// <summary>
        /// The calendar year of the invoices summed into this record. Within one load, CustomerRef,
        /// TemplateNo and Year together never repeat, because they are the GROUP BY keys. For
        /// example, with two years requested, an account billed on two templates in both years
        /// yields four records.
        /// </summary>
        int _Year = 0;
        public int Year
        {
            get { return _Year; }
            set
            {
                _Year = value;
            }
        }

        /// <summary>
        /// First of twelve date properties, one per month, each holding the latest invoice date of
        /// that month in the group. The type is not nullable, so a NULL from the query could not be
        /// stored here. For a month without invoices it holds the database's conversion of the
        /// query's '' branch. A record created outside the query has DateTime.MinValue in every
        /// month.
        /// </summary>
        DateTime _BillingJanuaryDate;
        public DateTime BillingJanuaryDate
        {
            get { return _BillingJanuaryDate; }
            set
            {
                _BillingJanuaryDate = value;
            }
        }
        
        
        DateTime _BillingFebruaryDate;
        public DateTime BillingFebruaryDate
        {
            get { return _BillingFebruaryDate; }
            set
            {
                _BillingFebruaryDate = value;
            }
        }


        /// <summary>
        /// For example, March invoices in one group on the 5th and the 28th leave the 28th here.
        /// </summary>
        DateTime _BillingMarchDate;
        public DateTime BillingMarchDate
        {
            get { return _BillingMarchDate; }
            set
            {
                _BillingMarchDate = value;
            }
        }

        DateTime _BillingAprilDate;
        public DateTime BillingAprilDate
        {
            get { return _BillingAprilDate; }
            set
            {
                _BillingAprilDate = value;
            }
        }

        DateTime _BillingMayDate;
        public DateTime BillingMayDate
        {
            get { return _BillingMayDate; }
            set
            {
                _BillingMayDate = value;
            }
        }

        DateTime _BillingJuneDate;
        public DateTime BillingJuneDate
        {
            get { return _BillingJuneDate; }
            set
            {
                _BillingJuneDate = value;
            }
        }

        DateTime _BillingJulyDate;
        public DateTime BillingJulyDate
        {
            get { return _BillingJulyDate; }
            set
            {
                _BillingJulyDate = value;
            }
        }

        DateTime _BillingAugustDate;
        public DateTime BillingAugustDate
        {
            get { return _BillingAugustDate; }
            set
            {
                _BillingAugustDate = value;
            }
        }

        DateTime _BillingSeptemberDate;
        public DateTime BillingSeptemberDate
        {
            get { return _BillingSeptemberDate; }
            set
            {
                _BillingSeptemberDate = value;
            }
        }

        DateTime _BillingOctoberDate;
        public DateTime BillingOctoberDate
        {
            get { return _BillingOctoberDate; }
            set
            {
                _BillingOctoberDate = value;
            }
        }

        DateTime _BillingNovemberDate;
        public DateTime BillingNovemberDate
        {
            get { return _BillingNovemberDate; }
            set
            {
                _BillingNovemberDate = value;
            }
        }

        /// <summary>
        /// The last date slot. The twelve properties from January to December match month numbers 1
        /// to 12 in the query's MONTH tests.
        /// </summary>
        DateTime _BillingDecemberDate;
        public DateTime BillingDecemberDate
        {
            get { return _BillingDecemberDate; }
            set
            {
                _BillingDecemberDate = value;
            }
        }

        /// <summary>
        /// First of twelve monthly totals of INVOICE_GROSS. The value is 0 both for a month with no
        /// invoices and for a month whose invoices cancel out, such as 200 and -200, so the value
        /// alone does not tell these cases apart.
        /// </summary>
        double _BillingJanuaryValue = 0;
        public double BillingJanuaryValue
        {
            get { return _BillingJanuaryValue; }
            set
            {
                _BillingJanuaryValue = value;
            }
        }

        /// <summary>
        /// For example, February invoices of 80 and 45 for this account, template and year give
        /// 125.
        /// </summary>
        double _BillingFebruaryValue = 0;
        public double BillingFebruaryValue
        {
            get { return _BillingFebruaryValue; }
            set
            {
                _BillingFebruaryValue = value;
            }
        }

        double _BillingMarchValue = 0;
        public double BillingMarchValue
        {
            get { return _BillingMarchValue; }
            set
            {
                _BillingMarchValue = value;
            }
        }

        double _BillingAprilValue = 0;
        public double BillingAprilValue
        {
            get { return _BillingAprilValue; }
            set
            {
                _BillingAprilValue = value;
            }
        }

        double _BillingMayValue = 0;
        public double BillingMayValue
        {
            get { return _BillingMayValue; }
            set
            {
                _BillingMayValue = value;
            }
        }
                                    
        double _BillingJuneValue = 0;
        public double BillingJuneValue
        {
            get { return _BillingJuneValue; }
            set
            {
                _BillingJuneValue = value;
            }
        }
                                        
        double _BillingJulyValue = 0;
        public double BillingJulyValue
        {
            get { return _BillingJulyValue; }
            set
            {
                _BillingJulyValue = value;
            }
        }
                                            
        double _BillingAugustValue = 0;
        public double BillingAugustValue
        {
            get { return _BillingAugustValue; }
            set
            {
                _BillingAugustValue = value;
            }
        }

        double _BillingSeptemberValue = 0;
        public double BillingSeptemberValue
        {
            get { return _BillingSeptemberValue; }
            set
            {
                _BillingSeptemberValue = value;
            }
        }

        double _BillingOctoberValue = 0;
        public double BillingOctoberValue
        {
            get { return _BillingOctoberValue; }
            set
            {
                _BillingOctoberValue = value;
            }
        }

        double _BillingNovemberValue = 0;
        public double BillingNovemberValue
        {
            get { return _BillingNovemberValue; }
            set
            {
                _BillingNovemberValue = value;
            }
        }

        /// <summary>
        /// Adding all twelve value properties gives the group's gross for the year, because every
        /// invoice admitted by the year filter falls into exactly one month.
        /// </summary>
        double _BillingDecemberValue = 0;
        public double BillingDecemberValue
        {
            get { return _BillingDecemberValue; }
            set
            {
                _BillingDecemberValue = value;
            }
        }

             /// <summary>
             /// First of twelve pending texts. After a load each one holds "Pending Invoice" when
             /// at least one invoice of that month in the group has POSTED = 0, and the empty
             /// string otherwise, never null. A record built by hand has null here until it is set,
             /// so code that tests these values should handle both null and empty.
             /// </summary>
             string _BillingJanuaryPosted;
                public string BillingJanuaryPosted
                {
                    get { return _BillingJanuaryPosted; }
                    set
                    {
                        _BillingJanuaryPosted = value;
                    }
                }


                string _BillingFebruaryPosted;
                public string BillingFebruaryPosted
                {
                    get { return _BillingFebruaryPosted; }
                    set
                    {
                        _BillingFebruaryPosted = value;
                    }
                }


                string _BillingMarchPosted;
                public string BillingMarchPosted
                {
                    get { return _BillingMarchPosted; }
                    set
                    {
                        _BillingMarchPosted = value;
                    }
                }

                string _BillingAprilPosted;
                public string BillingAprilPosted
                {
                    get { return _BillingAprilPosted; }
                    set
                    {
                        _BillingAprilPosted = value;
                    }
                }

                string _BillingMayPosted;
                public string BillingMayPosted
                {
                    get { return _BillingMayPosted; }
                    set
                    {
                        _BillingMayPosted = value;
                    }
                }

                 string _BillingJunePosted;
                    public string BillingJunePosted
                    {
                        get { return _BillingJunePosted; }
                        set
                        {
                            _BillingJunePosted = value;
                        }
                    }

                string _BillingJulyPosted;
                public string BillingJulyPosted
                {
                    get { return _BillingJulyPosted; }
                    set
                    {
                        _BillingJulyPosted = value;
                    }
                }

                string _BillingAugustPosted;
                public string BillingAugustPosted
                {
                    get { return _BillingAugustPosted; }
                    set
                    {
                        _BillingAugustPosted = value;
                    }
                }

                string _BillingSeptemberPosted;
                public string BillingSeptemberPosted
                {
                    get { return _BillingSeptemberPosted; }
                    set
                    {
                        _BillingSeptemberPosted = value;
                    }
                }

                string _BillingOctoberPosted;
                public string BillingOctoberPosted
                {
                    get { return _BillingOctoberPosted; }
                    set
                    {
                        _BillingOctoberPosted = value;
                    }
                }

                string _BillingNovemberPosted;
                public string BillingNovemberPosted
                {
                    get { return _BillingNovemberPosted; }
                    set
                    {
                        _BillingNovemberPosted = value;
                    }
                }

                /// <summary>
                /// The last pending text. It is filled from the BillingDecemberPosted alias, which
                /// tests month 12.
                /// </summary>
                string _BillingDecemberPosted;
                public string BillingDecemberPosted
                {
                    get { return _BillingDecemberPosted; }
                    set
                    {
                        _BillingDecemberPosted = value;
                    }
                }


                /// <summary>
                /// First of twelve flagged texts, holding "Not Updated To Sage" when any invoice of
                /// that month in the group has Flaggedasposted = 1, and the empty string otherwise.
                /// It is worked out independently of the pending text for the same month, so
                /// January may show both texts, one of them or neither.
                /// </summary>
                string _BillingJanuaryFlaggedPosted;
                public string BillingJanuaryFlaggedPosted
                {
                    get { return _BillingJanuaryFlaggedPosted; }
                    set
                    {
                        _BillingJanuaryFlaggedPosted = value;
                    }
                }


                string _BillingFebruaryFlaggedPosted;
                public string BillingFebruaryFlaggedPosted
                {
                    get { return _BillingFebruaryFlaggedPosted; }
                    set
                    {
                        _BillingFebruaryFlaggedPosted = value;
                    }
                }


                string _BillingMarchFlaggedPosted;
                public string BillingMarchFlaggedPosted
                {
                    get { return _BillingMarchFlaggedPosted; }
                    set
                    {
                        _BillingMarchFlaggedPosted = value;
                    }
                }

                string _BillingAprilFlaggedPosted;
                public string BillingAprilFlaggedPosted
                {
                    get { return _BillingAprilFlaggedPosted; }
                    set
                    {
                        _BillingAprilFlaggedPosted = value;
                    }
                }

                string _BillingMayFlaggedPosted;
                public string BillingMayFlaggedPosted
                {
                    get { return _BillingMayFlaggedPosted; }
                    set
                    {
                        _BillingMayFlaggedPosted = value;
                    }
                }

                 string _BillingJuneFlaggedPosted;
                    public string BillingJuneFlaggedPosted
                    {
                        get { return _BillingJuneFlaggedPosted; }
                        set
                        {
                            _BillingJuneFlaggedPosted = value;
                        }
                    }

                string _BillingJulyFlaggedPosted;
                public string BillingJulyFlaggedPosted
                {
                    get { return _BillingJulyFlaggedPosted; }
                    set
                    {
                        _BillingJulyFlaggedPosted = value;
                    }
                }

                string _BillingAugustFlaggedPosted;
                public string BillingAugustFlaggedPosted
                {
                    get { return _BillingAugustFlaggedPosted; }
                    set
                    {
                        _BillingAugustFlaggedPosted = value;
                    }
                }

                string _BillingSeptemberFlaggedPosted;
                public string BillingSeptemberFlaggedPosted
                {
                    get { return _BillingSeptemberFlaggedPosted; }
                    set
                    {
                        _BillingSeptemberFlaggedPosted = value;
                    }
                }

                string _BillingOctoberFlaggedPosted;
                public string BillingOctoberFlaggedPosted
                {
                    get { return _BillingOctoberFlaggedPosted; }
                    set
                    {
                        _BillingOctoberFlaggedPosted = value;
                    }
                }

                string _BillingNovemberFlaggedPosted;
                public string BillingNovemberFlaggedPosted
                {
                    get { return _BillingNovemberFlaggedPosted; }
                    set
                    {
                        _BillingNovemberFlaggedPosted = value;
                    }
                }

                /// <summary>
                /// The last property of the record. Its alias is the final item in the query's
                /// select list.
                /// </summary>
                string _BillingDecemberFlaggedPosted;
                public string BillingDecemberFlaggedPosted
                {
                    get { return _BillingDecemberFlaggedPosted; }
                    set
                    {
                        _BillingDecemberFlaggedPosted = value;
                    }
                }
    }
}
