/*
 * Holds user name, password and domain for signing in.
 */
namespace Telmevio.Common
{
    public class Credentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// True whenever UserName is null, empty or whitespace; Password is not checked.
        /// </summary>
        public bool IsWindowsAuthentication => string.IsNullOrWhiteSpace(UserName);
    }
}
