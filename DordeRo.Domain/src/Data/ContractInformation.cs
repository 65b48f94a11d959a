/*
 * Describes one tradable contract and is marked for ZeroFormatter serialization, where each Index
 * attribute fixes a property's slot in the binary layout, so renumbering or reusing an index
 * changes what stored data reads back as. The two Initialize overloads fill the core fields after
 * construction. The option, Name and Location properties are set only through their setters.
 */
using System;
using ZeroFormatter;

namespace DordeRo.Domain.Data
{
    [ZeroFormattable]
    public class ContractInformation
    {
        #region Properties
        /// <summary>
        /// Properties are virtual because ZeroFormatter builds deserialized objects by overriding
        /// them.
        /// </summary>
        [Index(0)]
        public virtual string Symbol { get; set; }
        [Index(1)]
        public virtual string Exchange { get; set; }
        [Index(2)]
        public virtual string Currency { get; set; }
        [Index(3)]
        public virtual string Type { get; set; }
        [Index(4)]
        public virtual double Capitalization { get; set; }
        [Index(5)]
        public virtual string SectorETF { get; set; }
        public virtual double OptionStrike { get; set; }
        public virtual int OptionExpirationDateRangeFrom { get; set; }
        public virtual int OptionExpirationDateRangeTo { get; set; }
        public virtual string OptionExpirationDate { get; set; }
        public virtual string OptionRight { get; set; }
        public virtual string Name { get; set; }
        public virtual string Location { get; set; }
        /// <summary>
        /// Slot 6 follows slot 5 even though untagged properties are declared between them, because
        /// the index, not the declaration order, places it.
        /// </summary>
        [Index(6)]
        public virtual string LocalSymbol { get; set; }
        #endregion
        #region Constructors
        public ContractInformation()
        {
        }
        /// <summary>
        /// This overload sets LocalSymbol to an empty string, so this path never leaves it null;
        /// neither overload touches the option, Name or Location properties.
        /// </summary>
        public void Initialize(string symbol, string exchange, string currency, string type, double cap, string etf)
        {
            this.Symbol = symbol;
            this.Exchange = exchange;
            this.Currency = currency;
            this.Type = type;
            this.Capitalization = cap;
            this.SectorETF = etf;
            this.LocalSymbol = string.Empty;
        }
        public void Initialize(string symbol, string localSymbol, string exchange, string currency, string type, double cap, string etf)
        {
            this.Symbol = symbol;
            this.Exchange = exchange;
            this.Currency = currency;
            this.Type = type;
            this.Capitalization = cap;
            this.SectorETF = etf;
            this.LocalSymbol = localSymbol;
        }
        #endregion
    }
}
