/*
 * Integer type ids. The values are not in declaration order: OptimaSeizureDetection is 6, and
 * ArchiveOverdue is 1007.
 */
namespace Customers.Data
{
    public static class TariffTypes
    {
        public const int Import = 0;
        
        public const int Acquire = 1;
        
        public const int PersystSeizureDetection = 2;

        public const int OptimaSeizureDetection = 6;
        
        public const int HISInteraction = 3;

        public const int CloudArchive = 4;

        public const int SiglaReport = 5;

        public const int ReviewTrend = 7;

        public const int ArchiveOverdue = 1007;
    }
}
