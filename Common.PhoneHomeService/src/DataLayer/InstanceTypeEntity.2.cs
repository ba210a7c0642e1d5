/*
 * Plain row shape for an instance type: its key, name and description.
 */
namespace Common.PhoneHomeService.DataLayer
{
    public class InstanceTypeEntity
    {
        public int Id { get; set; }
        public string InstanceType { get; set; }
        public string Description { get; set; }
    }
}
