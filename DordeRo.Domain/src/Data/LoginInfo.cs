/*
 * Carries a username and a password together as two strings.
 */
namespace DordeRo.Domain.Data
{
    public class LoginInfo
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
