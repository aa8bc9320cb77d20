/*
 * Pairs an extension name with its password and serves as the entry type stored in
 * UserInfoContainer.
 */
namespace ConciergePbx
{
    class UserInfo
    {
        public UserInfo(string extension, string password)
        {
            Extension = extension;
            Password = password;
        }

        public string CallerID { get; private set; }
        public string Extension { get; private set; }
        public string Password { get; private set; }
    }
}
