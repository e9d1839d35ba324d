/*
 * Describes a device by its operating system string alone.
 */
namespace FacebookLogin.Models
{
    public class Device
    {
        public string Os { get; set; }
    }
}
