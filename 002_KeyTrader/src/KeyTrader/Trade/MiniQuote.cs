/*
 * Holds one instrument's quote snapshot for display: exchange, trading, limit, bid, ask,
 * reference, high, low and opening prices as strings, bid and ask volumes as ints, and five int
 * colour codes. Prices are kept as text, so no parsing or rounding happens here. Each setter
 * compares the new value with its backing field, returns early when they are equal, and otherwise
 * stores it and calls Notify with the property's own name. Bound views therefore refresh only on
 * real changes. No property is computed from another; the code that fills the object decides
 * formats and colours.
 */
using System.ComponentModel;

namespace KeyTrader.Trade
{
    /// <summary>
    /// Plain change-notifying holder with no validation, so any string, including null or empty,
    /// and any int, including negatives, is accepted as given.
    /// </summary>
    public class MiniQuoteData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for subscribers first, because invoking a null event delegate throws; with no
        /// listener attached the call does nothing. The sender passed is always this object.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// String fields start as null. Because string == compares contents, assigning text equal
        /// to the current value raises nothing, and assigning null to a never-set field raises
        /// nothing either.
        /// </summary>
        string _Exchange;
        string _TradingPrice;
        string _UpperLimitPrice;
        string _LowerLimitPrice;
        string _Bid;
        string _Ask;
        string _ReferencePrice;
        /// <summary>
        /// Volumes start at 0, so a first assignment of 0 is treated as no change and raises no
        /// event.
        /// </summary>
        int _BidVolume;
        int _AskVolume;
        string _HighPrice;
        string _LowPrice;
        string _OpeningPrice;
        /// <summary>
        /// Colour codes are plain ints with no meaning assigned in this class; they start at 0, and
        /// any int is stored unchecked.
        /// </summary>
        int _ColorTrade, _ColorUpper, _ColorLower, _ColorBid, _ColorAsk;

        /// <summary>
        /// Leaves every field at its default: strings null, ints 0.
        /// </summary>
        public MiniQuoteData()
        {

        }

        public string Exchange
        {
            get
            {
                return this._Exchange;
            }
            set
            {
                // Example: setting TradingPrice to "101.5" twice raises one "TradingPrice" event;
                // a later "101.6" raises another.
                if (this._Exchange == value)
                {
                    return;
                }
                this._Exchange = value;
                // The name passed to Notify must match the property name exactly, or bound views
                // will not refresh; renaming a property means renaming this literal too.
                this.Notify("Exchange");
            }
        }

        public string TradingPrice
        {
            get
            {
                return this._TradingPrice;
            }
            set
            {
                if (this._TradingPrice == value)
                {
                    return;
                }
                this._TradingPrice= value;
                this.Notify("TradingPrice");
            }
        }

        public string UpperLimitPrice
        {
            get
            {
                return this._UpperLimitPrice;
            }
            set
            {
                if (this._UpperLimitPrice == value)
                {
                    return;
                }
                this._UpperLimitPrice = value;
                this.Notify("UpperLimitPrice");
            }
        }

       public string LowerLimitPrice
        {
            get
            {
                return this._LowerLimitPrice;
            }
            set
            {
                if (this._LowerLimitPrice == value)
                {
                    return;
                }
                this._LowerLimitPrice = value;
                this.Notify("LowerLimitPrice");
            }
        }

       public string Bid
        {
            get
            {
                return this._Bid;
            }
            set
            {
                if (this._Bid == value)
                {
                    return;
                }
                this._Bid = value;
                this.Notify("Bid");
            }
        }

       public string Ask
        {
            get
            {
                return this._Ask;
            }
            set
            {
                if (this._Ask == value)
                {
                    return;
                }
                this._Ask = value;
                this.Notify("Ask");
            }
        }

       public string ReferencePrice
        {
            get
            {
                return this._ReferencePrice;
            }
            set
            {
                if (this._ReferencePrice == value)
                {
                    return;
                }
                this._ReferencePrice = value;
                this.Notify("ReferencePrice");
            }
        }

       /// <summary>
       /// Int comparison, so the same volume assigned again, for example 300 then 300, raises
       /// nothing.
       /// </summary>
       public int BidVolume
        {
            get
            {
                return this._BidVolume;
            }
            set
            {
                if (this._BidVolume == value)
                {
                    return;
                }
                this._BidVolume = value;
                this.Notify("BidVolume");
            }
        }

       public int AskVolume
        {
            get
            {
                return this._AskVolume;
            }
            set
            {
                if (this._AskVolume == value)
                {
                    return;
                }
                this._AskVolume = value;
                this.Notify("AskVolume");
            }
        }

       public string HighPrice
        {
            get
            {
                return this._HighPrice;
            }
            set
            {
                if (this._HighPrice == value)
                {
                    return;
                }
                this._HighPrice = value;
                this.Notify("HighPrice");
            }
        }

       public string LowPrice
        {
            get
            {
                return this._LowPrice;
            }
            set
            {
                if (this._LowPrice == value)
                {
                    return;
                }
                this._LowPrice = value;
                this.Notify("LowPrice");
            }
        }

       public string OpeningPrice
       {
           get
           {
               return this._OpeningPrice;
           }
           set
           {
               if (this._OpeningPrice == value)
               {
                   return;
               }
               this._OpeningPrice = value;
               this.Notify("OpeningPrice");
           }
       }

       /// <summary>
       /// The colour properties use the same skip-if-equal pattern, notifying under their own
       /// names.
       /// </summary>
       public int ColorTrade
       {
           get
           {
               return this._ColorTrade;
           }
           set
           {
               if (this._ColorTrade == value)
               {
                   return;
               }
               this._ColorTrade = value;
               this.Notify("ColorTrade");
           }
       }
       public int ColorUpper
       {
           get
           {
               return this._ColorUpper;
           }
           set
           {
               if (this._ColorUpper == value)
               {
                   return;
               }
               this._ColorUpper = value;
               this.Notify("ColorUpper");
           }
       }
       public int ColorLower
       {
           get
           {
               return this._ColorLower;
           }
           set
           {
               if (this._ColorLower == value)
               {
                   return;
               }
               this._ColorLower = value;
               this.Notify("ColorLower");
           }
       }
       public int ColorBid
       {
           get
           {
               return this._ColorBid;
           }
           set
           {
               if (this._ColorBid == value)
               {
                   return;
               }
               this._ColorBid = value;
               this.Notify("ColorBid");
           }
       }
       public int ColorAsk
       {
           get
           {
               return this._ColorAsk;
           }
           set
           {
               if (this._ColorAsk == value)
               {
                   return;
               }
               this._ColorAsk = value;
               this.Notify("ColorAsk");
           }
       }

    }

}
