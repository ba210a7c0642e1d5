/*
 * Internal record of nine strings, including processor, IDs, options, a date-time and a
 * workstation. Everything is kept as text, with no parsing or change events.
 */
namespace Common.Data.Models.Misc
{
    class ModelConfigFile
    {
        public string Processor { get; set; }
        public string Id1 { get; set; }
        public string Id2 { get; set; }
        public string Id3 { get; set; }
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public string Option3 { get; set; }
        public string DateTime { get; set; }
        public string Workstation { get; set; }
    }
}
