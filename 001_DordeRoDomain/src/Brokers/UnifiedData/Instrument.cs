namespace DordeRo.Domain.Brokers.UnifiedData
{

}
