/*
 * Groups a Scenario with its DeviceButton and VirtualButton and a Key for each, in one plain
 * holder with no serialization attributes.
 */
namespace GarlaVia.Model
{
    public class ScenarioInfo
    {
        public Scenario Scenario { get; set; }
        public DeviceButton Button { get; set; }
        public Key ButtonKey { get; set; }
        public VirtualButton VirtualButton { get; set; }
        public Key VirtualButtonKey { get; set; }
    }
}
