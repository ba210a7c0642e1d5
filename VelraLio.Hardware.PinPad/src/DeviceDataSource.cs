using VelraLio.Hardware.PinPad.Classes.DeviceSetup;

namespace VelraLio.Hardware.PinPad
{
    /// <summary>
    /// Lists the device names from the setup model, in the model's order, when the source is built;
    /// later changes are not picked up.
    /// </summary>
    public class DeviceDataSource : ComboBoxDataSource
    {
        public DeviceDataSource()
        {
            //  add our device names into this datasource
            foreach (var device in SetupModel.Devices)
            {
                Items.Add(device.Key);
            }
        }
    }

    /// <summary>
    /// Lists comm port names from the setup model once, at construction.
    /// </summary>
    public class CommPortsDataSource : ComboBoxDataSource
    {
        public CommPortsDataSource()
        {
            //  add our comm port names into this datasource
            foreach (var cp in SetupModel.CommPorts)
            {
                Items.Add(cp.Key);
            }
        }
    }

    /// <summary>
    /// Lists comm type names from the setup model once, at construction.
    /// </summary>
    public class CommTypesDataSource : ComboBoxDataSource
    {
        public CommTypesDataSource()
        {
          //  add our comm type names into this datasource
          foreach (var commType in SetupModel.CommTypes)
          {
            Items.Add(commType.Key);
          }
        }
    }
}
