/*
 * Carries the memory figures that GetRamInformation computes; Usage is a load percentage.
 */
namespace Asgard3.Core {
    public class RamStatistics {
        public decimal Total { get; set; }
        public decimal Free { get; set; }
        public decimal Used { get; set; }
        public decimal Usage { get; set; }
    }
}
