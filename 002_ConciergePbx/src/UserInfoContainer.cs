/*
 * Stores allowed users in a dictionary keyed by extension. Adding a second entry with the same
 * extension throws InvalidOperationException. A failed lookup returns false with a null user.
 */
using System;
using System.Collections.Generic;

namespace ConciergePbx
{
    class UserInfoContainer
    {

        Dictionary<string, UserInfo> allowedUsers;

        public UserInfoContainer()
        {
            allowedUsers = new Dictionary<string, UserInfo>();
        }

        public void AddUserInfo(UserInfo userInfo)
        {
            if (allowedUsers.ContainsKey(userInfo.Extension))
            {
                throw new InvalidOperationException("User already configured");
            }

            allowedUsers.Add(userInfo.Extension, userInfo);
        }

        public bool TryGetUserInfo(string userName, out UserInfo userInfo)
        {
            // Because the key is the dictionary key, a null userName throws ArgumentNullException
            // and does not return false.
            return allowedUsers.TryGetValue(userName, out userInfo);
        }

    }
}
