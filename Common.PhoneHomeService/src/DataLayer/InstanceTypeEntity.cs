/*
 * Entity row for a kind of product instance: a required integer key and name, plus an optional
 * description.
 */
namespace Common.PhoneHomeService.DataLayer
{
    using System.ComponentModel.DataAnnotations;

    public class InstanceTypeEntity

    {

        #region public Auto-Properties



        [Required]

        [Key]

        public int Id { get; set; }



        [Required]

        public string InstanceType { get; set; }



        public string Description { get; set; }



        #endregion

    }

}
