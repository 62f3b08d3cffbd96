using System.Collections.Generic;
using DeviceLayerInterface.FeatureProperties;

namespace Example
{
    /// <summary>
    /// A device's interfaces, as the configurator hands them to the plug-in.
    /// </summary>
    public class DeviceProperties : IPropertiesInterfaceSelection
    {
        public DeviceProperties(List<string> availableInterfaces, List<string> overrideInterfaces)
        {
            AvailableInterfaces = availableInterfaces;
            OverrideInterfaces = overrideInterfaces;
        }

        public List<string> AvailableInterfaces { get; }

        public List<string> OverrideInterfaces { get; }
    }
}
