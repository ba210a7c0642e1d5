/*
 * Plain card-device record with an ID, a name and two flags. Its properties raise no change
 * events.
 */
namespace Common.Data.Models.Misc
{
    public class ModelCardDevice
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Encrypted { get; set; }
        public bool ShowConfigurationScreen { get; set; }
    }
}
