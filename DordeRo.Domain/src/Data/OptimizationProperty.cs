/*
 * Identifies a property an optimization can vary by its holder class and property name, tagged
 * with a strategy id. DisplayName joins the holder class and property into one label. ToString
 * dumps every public property through reflection.
 */
using System.Text;

namespace DordeRo.Domain.Data
{
    public class OptimizationProperty
    {
        /// <summary>
        /// Holder class first, then a colon: holder Foo and property Period give Foo:Period.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return $"{PropertyHolderClass}:{PropertyName}";
            }
        }

        public string StrategyId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyHolderClass { get; set; }

        /// <summary>
        /// Without a strategy id, StrategyId defaults to the literal Vendor.
        /// </summary>
        public OptimizationProperty(string propertyName, string propertyHolderClass)
        {
            StrategyId = "Vendor";
            PropertyName = propertyName;
            PropertyHolderClass = propertyHolderClass;
        }

        public OptimizationProperty(string strategyid, string propertyName, string propertyHolderClass)
        {
            StrategyId = strategyid;
            PropertyName = propertyName;
            PropertyHolderClass = propertyHolderClass;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Reads the public instance properties at run time, including the computed DisplayName
            // and any added in subclasses. Their order is whatever GetProperties returns, which is
            // not guaranteed.
            var props = this.GetType().GetProperties();
            foreach (var prop in props)
            {
                var v = prop.GetValue(this, null);
                // Writes one line per property as name, colon, value; a null value leaves nothing
                // after the colon.
                sb.AppendLine(prop.Name + ": " + v?.ToString());
            }
            return sb.ToString();
        }
    }
}
