/*
 * Describes a limit close order: a price, a volume, an OCAGroup label, its own Id and an optional
 * ParentId. The constructors differ only in which of these fields they accept, and each one that
 * takes a price sets OCAGroup to a non-null string.
 */
namespace DordeRo.Domain.Data
{
    public class LimitClose
    {
        public object Id { get; set; }
        public string OCAGroup { get; set; }
        public double? ClosePrice { get; set; }
        public double CloseVolume { get; set; }
        /// <summary>
        /// No constructor sets ParentId, so it stays null until a caller assigns it.
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// Leaves Id and OCAGroup null, ClosePrice null and CloseVolume 0.
        /// </summary>
        public LimitClose()
        {

        }

        /// <summary>
        /// With no id given, Id holds the boxed int -1, and OCAGroup is an empty string rather than
        /// null.
        /// </summary>
        public LimitClose(double? closePrice, double closeVolume)
        {
            Id = -1;
            ClosePrice = closePrice;
            CloseVolume = closeVolume;
            OCAGroup = string.Empty;
        }

        /// <summary>
        /// This constructor takes a non-nullable price, which is widened to double? when stored.
        /// </summary>
        public LimitClose(object id, double closePrice, double closeVolume)
        {
            Id = id;
            ClosePrice = closePrice;
            CloseVolume = closeVolume;
            OCAGroup = string.Empty;
        }

        public LimitClose(double? closePrice, double closeVolume, string ocaGroup)
        {
            Id = -1;
            ClosePrice = closePrice;
            CloseVolume = closeVolume;
            OCAGroup = ocaGroup;
        }

        public LimitClose(object id, double closePrice, double closeVolume, string ocaGroup)
        {
            Id = id;
            ClosePrice = closePrice;
            CloseVolume = closeVolume;
            OCAGroup = ocaGroup;
        }
    }
}
