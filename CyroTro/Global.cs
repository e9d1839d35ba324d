using FacebookLogin.Models;

namespace CyroTro
{
    /// <summary>
    /// The state shared by the pages: the signed-in user, its detail and the social profile that a
    /// sign-up starts from.
    /// </summary>
    public class Global
    {
        public static Global Instance { get; } = new Global();

        public User currentUser { get; set; }
        public UserDetail currentUserDetail { get; set; }
        public FacebookProfile facebookProfile { get; set; }
    }
}
