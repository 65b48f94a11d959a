/*
 * Pairs a volume with a price for one stop or target level.
 */
namespace DordeRo.Domain.Data
{
    public class StopTargetOrder
    {
        public double Volume { get; set; }
        public double Price { get; set; }
    }
}
